using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The trophy showcase: one tile per trophy of the current season, and the number of recycle
/// stars the player's spare cards are worth.
/// </summary>
public class CollectableCardTrophyWindow : WindowV2
{
	public static CollectableCardTrophyWindow instance;

	public TrophyPrefab _trophyPrefab;
	public Transform _trophyRoot;
	public TextBoxProxy _starText;
	public string _starTextPrefix = "<sprite=0>";

	private readonly List<TrophyPrefab> _trophies = new List<TrophyPrefab>();

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow();
		instance = this;

		var allTrophies = CardManagerModel.AllTrophies;
		var seasonTrophies = CardManagerModel.GetTrophiesForSeason();
		for (int i = 0; i < seasonTrophies.Count; i++)
		{
			var trophy = allTrophies[seasonTrophies[i]];
			var tile = Instantiate(_trophyPrefab, _trophyRoot, false);
			tile.SetTrophy(trophy, CardManagerModel.IsTrophyCompleted(trophy._number), CardManagerModel.GetTrophyProgress(trophy), i);
			_trophies.Add(tile);
		}
		UpdateStarText();
	}

	/// <summary>
	/// Stars waiting in spare copies (every copy past the first, times the card's stars) plus the
	/// stars already put towards the next chest.
	/// </summary>
	public void UpdateStarText()
	{
		var data = DataPersister.instance._data;
		int stars = data._recycleStarCount;
		foreach (var kv in data._collectedCards)
		{
			int number;
			CollectableCard card;
			if (kv.Value > 1 && int.TryParse(kv.Key, out number) && CardManagerModel.AllCards.TryGetValue(number, out card))
			{
				stars += (kv.Value - 1) * card._stars;
			}
		}
		TextBoxProxy.SafeSetText(_starText, _starTextPrefix + stars);
	}

	public void UpdateTrophyStatus()
	{
		for (int i = 0; i < _trophies.Count; i++)
		{
			if (_trophies[i] != null)
			{
				_trophies[i].UpdateCollectedStatus();
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (instance == this)
		{
			instance = null;
		}
	}
}
