using System;
using System.Collections.Generic;

/// <summary>
/// One action of a promo combo, as the server sends it: _type is an ActionType, _giftType a
/// GiftType for gifts and buffs, _amount the gift amount or buff multiplier, _intData the buff
/// minutes or a custom index, _data a promo id, event id or comma separated theme list.
/// A passive buff is copied into the player's save with _endTimeUtc set when it starts.
/// </summary>
public class PromoAction
{
	public enum ActionType
	{
		None = 0,
		Gift = 1,
		PassiveBuff = 2,
		Invisible = 3,
		DontActivate = 4,
		IgnoreShowLimit = 5,
		DontAddShowLimit = 6,
		EventTimer = 7,
		TryEnterMachine = 8,
		OpenTournamentSlider = 9,
		OpenPromoId = 10,
		CustomIndex = 11,
		EventId = 12,
		Unlock = 13,
	}

	public enum GiftType
	{
		None = 0,
		Coins = 1,
		Gems = 2,
		Keys = 3,
		Exp = 4,
		VipPoints = 5,
		QuestExp = 6,
	}

	public int _type;
	public int _giftType;
	public double _amount;
	public int _intData;
	public string _data;
	public DateTime _endTimeUtc;

	/// <summary>
	/// Raised whenever a passive buff starts or runs out.
	/// </summary>
	public static event Action OnPassiveActionsUpdated;

	public PromoAction() {}

	public bool ContainsTheme(string themeId)
	{
		if (string.IsNullOrEmpty(_data) || string.IsNullOrEmpty(themeId))
		{
			return false;
		}
		foreach (var theme in _data.Split(','))
		{
			if (theme.Trim() == themeId)
			{
				return true;
			}
		}
		return false;
	}

	public TimeSpan GetTimeLeft()
	{
		return _endTimeUtc - ServerTimeManager.instance.GetServerTimeUtcNow();
	}

	private bool IsRunning(DateTime now)
	{
		return _endTimeUtc > now;
	}

	/// <summary>
	/// Starts a copy of this buff for _intData minutes. A running buff of the same gift type has
	/// its time extended instead.
	/// </summary>
	public void StartPassive()
	{
		var passives = GetPassives();
		if (passives == null || _intData <= 0)
		{
			return;
		}
		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		var running = GetPassiveBuff((GiftType)_giftType);
		if (running != null)
		{
			running._endTimeUtc = running._endTimeUtc.AddMinutes(_intData);
		}
		else
		{
			passives.Add(new PromoAction
			{
				_type = _type,
				_giftType = _giftType,
				_amount = _amount,
				_intData = _intData,
				_data = _data,
				_endTimeUtc = now.AddMinutes(_intData),
			});
		}
		if (OnPassiveActionsUpdated != null)
		{
			OnPassiveActionsUpdated();
		}
	}

	private static List<PromoAction> GetPassives()
	{
		if (DataPersister.instance == null || DataPersister.instance._data == null)
		{
			return null;
		}
		return DataPersister.instance._data.passivePromoActions;
	}

	/// <summary>
	/// The running buff for a gift type, or null.
	/// </summary>
	public static PromoAction GetPassiveBuff(GiftType giftType)
	{
		var passives = GetPassives();
		if (passives == null)
		{
			return null;
		}
		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		for (int i = 0; i < passives.Count; i++)
		{
			var action = passives[i];
			if (action != null && action._giftType == (int)giftType && action.IsRunning(now))
			{
				return action;
			}
		}
		return null;
	}

	/// <summary>
	/// The multiplier a running buff gives, 1 when none runs. A double-xp buff gives 2.
	/// </summary>
	public static float GetPassiveBuffMod(GiftType giftType)
	{
		var buff = GetPassiveBuff(giftType);
		if (buff == null || buff._amount <= 0)
		{
			return 1f;
		}
		return (float)buff._amount;
	}

	/// <summary>
	/// Drops buffs that have run out, and tells listeners when any did.
	/// </summary>
	public static void VerifyPassives()
	{
		var passives = GetPassives();
		if (passives == null)
		{
			return;
		}
		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		int removed = passives.RemoveAll(action => action == null || !action.IsRunning(now));
		if (removed > 0 && OnPassiveActionsUpdated != null)
		{
			OnPassiveActionsUpdated();
		}
	}

	public override string ToString()
	{
		return string.Format("{0} gift({1}) amount({2}) int({3}) data({4})", (ActionType)_type, (GiftType)_giftType, _amount, _intData, _data);
	}
}
