using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A card of the old hourly-bonus collection. Copies won go first to a pending count and join
/// the owned count on ApplyPendingCards; the owned count sets the card's level against the
/// rarity's unlock table, and the level sets the coins the card pays when picked. Saved in
/// PersistedData.cardData as {id, owned, pending}. Parsed from a tab-separated tuning row: id,
/// rarity, resource name, starter flag (1 for cards every player starts with).
/// </summary>
public class CollectableCardOLD
{
	public enum Rarity
	{
		Common = 0,
		Rare = 1,
		Epic = 2,
		Legendary = 3,
	}

	private const string FRONT_FOLDER = "cards/";

	public int _id;
	public Rarity _rarity;
	public string _resourceName;
	public bool _isStarter;

	private Sprite _frontSprite;

	private CollectableCardOLD() {}

	public static CollectableCardOLD Parse(string line)
	{
		try
		{
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			var card = new CollectableCardOLD
			{
				_id = int.Parse(tokens[0]),
				_rarity = (Rarity)Enum.Parse(typeof(Rarity), tokens[1], true),
				_resourceName = tokens[2],
				_isStarter = tokens.Length > 3 && tokens[3].Trim() == "1",
			};
			return card;
		}
		catch (Exception e)
		{
			FC.Debug.LogError("CollectableCardOLD.Parse error: " + e.Message + ", data: " + line);
			return null;
		}
	}

	#region Save

	private int[] GetSaveEntry(bool create)
	{
		var cardData = DataPersister.instance._data.cardData;
		for (int i = 0; i < cardData.Count; i++)
		{
			if (cardData[i] != null && cardData[i].Length >= 3 && cardData[i][0] == _id)
			{
				return cardData[i];
			}
		}
		if (!create)
		{
			return null;
		}
		var entry = new[] { _id, 0, 0 };
		cardData.Add(entry);
		return entry;
	}

	public int GetCount()
	{
		var entry = GetSaveEntry(false);
		return entry != null ? entry[1] : 0;
	}

	public void AddPendingCards(int count)
	{
		GetSaveEntry(true)[2] += count;
	}

	/// <summary>
	/// Moves the copies won since the last call into the owned count.
	/// </summary>
	public void ApplyPendingCards()
	{
		var entry = GetSaveEntry(false);
		if (entry != null && entry[2] > 0)
		{
			entry[1] += entry[2];
			entry[2] = 0;
		}
	}

	#endregion

	/// <summary>
	/// How many thresholds of the rarity's unlock table the owned count reaches. Starter cards are
	/// at least level 1; a level of 0 means the card is not available yet.
	/// </summary>
	public int GetLevel()
	{
		int count = GetCount();
		int level = 0;
		var unlockLevels = CardManagerOLD.instance != null ? CardManagerOLD.instance._unlockLevels : null;
		if (unlockLevels != null && (int)_rarity < unlockLevels.Length)
		{
			var thresholds = unlockLevels[(int)_rarity];
			for (int i = 0; i < thresholds.Length; i++)
			{
				if (count >= thresholds[i])
				{
					level = i + 1;
				}
			}
		}
		if (_isStarter && level == 0)
		{
			level = 1;
		}
		return level;
	}

	/// <summary>
	/// Coins paid when this card is picked: the rarity's amount for the card's level.
	/// </summary>
	public double GetWinnings()
	{
		var coinAmounts = CardManagerOLD.instance._coinAmounts;
		if (coinAmounts == null || (int)_rarity >= coinAmounts.Length || coinAmounts[(int)_rarity].Length == 0)
		{
			return 0;
		}
		var amounts = coinAmounts[(int)_rarity];
		int index = Mathf.Clamp(GetLevel() - 1, 0, amounts.Length - 1);
		return amounts[index];
	}

	public CardView CreateInstance(Transform parent, bool faceUp)
	{
		var view = CardManagerOLD.instance.CreateInstance();
		view.transform.SetParent(parent, false);
		view.Init(this, faceUp);
		return view;
	}

	#region Art

	private string GetFrontFilename()
	{
		return FRONT_FOLDER + _resourceName + ".png";
	}

	/// <summary>
	/// Starter cards ship with the game; the others are downloaded.
	/// </summary>
	public bool IsCardDownloaded()
	{
		return _isStarter || DownloadManager.instance.IsFileDownloaded(GetFrontFilename());
	}

	/// <summary>
	/// Hands the front picture to onLoaded (which may be null, to only fetch it), loading or
	/// downloading it the first time.
	/// </summary>
	public void RequestFrontSprite(Action<Sprite> onLoaded)
	{
		if (_frontSprite == null && _isStarter)
		{
			_frontSprite = Resources.Load<Sprite>("Cards/" + _resourceName);
		}
		if (_frontSprite != null)
		{
			if (onLoaded != null)
			{
				onLoaded(_frontSprite);
			}
			return;
		}

		var callbacks = new DownloadRequestCallbackGroup();
		callbacks._successCb = request =>
		{
			if (request._texture != null)
			{
				var texture = request._texture;
				_frontSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
			if (onLoaded != null)
			{
				onLoaded(_frontSprite);
			}
			return true;
		};
		DownloadManager.instance.DownloadFile(GetFrontFilename(), DownloadRequestSource.CollectibleCards, callbacks,
			DownloadFlags.Texture | DownloadFlags.CacheToDisk);
	}

	#endregion

	public override string ToString()
	{
		return string.Format("card {0} ({1}, {2}) level {3}", _id, _rarity, _resourceName, GetLevel());
	}
}
