using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JsonFx.Json;

/// <summary>
/// One promotion as the server sends it with a save. It runs between _startDateUTC and
/// _endDateUTC; once shown it stays active for _activeMinutes (or to its end date when that is 0),
/// and a trigger shows it again only after _cooldownMinutes and while it has been shown fewer than
/// _maxShows times (0 = no limit). Promos sharing a _displayGroup are blocked together after a
/// purchase. Times of activation, shows and sightings are kept in the player's log.
/// </summary>
public class PromoInfo
{
	public enum PromoType
	{
		None = 0,
		CoinStore = 1,
		GemStore = 2,
		VipData = 3,
		Sale = 4,
		Event = 5,
		DailyTrophyCard = 6,
		Subscription = 7,
		Tile = 8,
		Gift = 9,
	}

	public enum TriggerType
	{
		Auto = 0,
		Active = 1,
		OocNoTourney = 2,
		OocTourney = 3,
		VipCollect = 4,
		Manual = 5,
	}

	public enum SaleType
	{
		Default = 0,
		Sale = 1,
		MegaSale = 2,
	}

	public enum Tag
	{
		None = 0,
		BestValue = 1,
		Hot = 2,
	}

	/// <summary>
	/// One purchasable (or free, with no sku) package of a promo and the actions it triggers.
	/// </summary>
	public class ComboInfo
	{
		public string _sku;
		public double _coinAmount;
		public double _gemAmount;
		public int _keyAmount;
		public double _expAmount;
		public float _vipPoints;
		public int _stamps;
		public float _bonusPercent;
		public float _gemBonusPercent;
		public bool _ignoreBonusPercent;
		public int _numCards;
		public KeyValuePair<int, string>[] _cardData;
		public int _diceGameRolls;
		public int _fuel;
		public string _strikeThrough;
		public Tag _tag;
		public PromoAction[] _promoActions;

		[JsonIgnore]
		public PromoInfo _promoInfo;

		[JsonIgnore]
		public int _index;

		public string promoId
		{
			get { return _promoInfo != null ? _promoInfo._id : string.Empty; }
		}

		public string GetFullSku()
		{
			return _sku ?? string.Empty;
		}

		public string GetFullStrikeThrough()
		{
			return _strikeThrough ?? string.Empty;
		}

		public IapPackageData GetIAPPackageData()
		{
			var data = new IapPackageData(this);
			data._promoInfo = _promoInfo;
			return data;
		}

		/// <summary>
		/// Minutes of passive buff of the gift type this combo starts.
		/// </summary>
		public double GetBuffMinutes(PromoAction.GiftType giftType)
		{
			double minutes = 0;
			if (_promoActions == null)
			{
				return minutes;
			}
			for (int i = 0; i < _promoActions.Length; i++)
			{
				var action = _promoActions[i];
				if (action != null && action._type == (int)PromoAction.ActionType.PassiveBuff && action._giftType == (int)giftType)
				{
					minutes += action._intData;
				}
			}
			return minutes;
		}

		private string GetGiftId()
		{
			return string.Format("promo:{0}:{1}", promoId, _index);
		}

		/// <summary>
		/// Marks a free combo as claimed, so the same promo cannot hand it out twice.
		/// </summary>
		public void ClaimGift()
		{
			var pd = DataPersister.instance._data;
			if (pd.claimedGifts == null)
			{
				pd.claimedGifts = new HashSet<string>();
			}
			pd.claimedGifts.Add(GetGiftId());
		}

		/// <summary>
		/// Runs the combo's actions: gifts are given, passive buffs started, and the navigation
		/// actions run once the promo window (when there is one) has closed.
		/// </summary>
		public void TriggerActions(PromoV2 promo, PromoInfo info, bool invisible)
		{
			if (_promoActions == null)
			{
				return;
			}
			for (int i = 0; i < _promoActions.Length; i++)
			{
				var action = _promoActions[i];
				if (action == null)
				{
					continue;
				}
				switch ((PromoAction.ActionType)action._type)
				{
					case PromoAction.ActionType.Gift:
						GiveGift(action);
						break;
					case PromoAction.ActionType.PassiveBuff:
						action.StartPassive();
						break;
					case PromoAction.ActionType.TryEnterMachine:
						if (!invisible)
						{
							var themes = string.IsNullOrEmpty(action._data) ? new string[0] : action._data.Split(',');
							if (themes.Length > 0)
							{
								RunAfterHide(promo, () => EnterMachine(themes[0].Trim()));
							}
						}
						break;
					case PromoAction.ActionType.OpenPromoId:
						if (!invisible && info != null && action._data != info._id)
						{
							var promoToOpen = action._data;
							RunAfterHide(promo, () => PromoManager.DownloadAndShowPromo(promoToOpen));
						}
						break;
					case PromoAction.ActionType.OpenTournamentSlider:
						if (!invisible)
						{
							RunAfterHide(promo, () =>
							{
								if (TournamentLobbySideBar.instance != null)
								{
									TournamentLobbySideBar.instance.ShowExpanded(true);
								}
								else
								{
									UiManager.instance.ShowTournamentLobbyWindow();
								}
							});
						}
						break;
				}
			}
		}

		private static void RunAfterHide(PromoV2 promo, Action action)
		{
			if (promo != null)
			{
				promo.AddOnHideCallback(w => action());
			}
			else
			{
				action();
			}
		}

		private static void EnterMachine(string themeId)
		{
			if (string.IsNullOrEmpty(themeId) || UILobby.instance == null)
			{
				return;
			}
			UILobby.instance.SetNextThemeToPlay(themeId, true, false);
			if (UiManager.instance.InSlotMachine)
			{
				UiManager.instance.ShowLobby();
			}
		}

		private static void GiveGift(PromoAction action)
		{
			if (action._amount <= 0)
			{
				return;
			}
			switch ((PromoAction.GiftType)action._giftType)
			{
				case PromoAction.GiftType.Coins:
					Brain.instance._credits.AddCredits(action._amount, true, CreditBalanceModel.Giver.Other);
					break;
				case PromoAction.GiftType.Gems:
					Brain.instance._gems.AddCredits(action._amount, true, CreditBalanceModel.Giver.Other);
					break;
				case PromoAction.GiftType.Keys:
					Brain.instance._keyManager.AddKeys((int)action._amount);
					break;
				case PromoAction.GiftType.Exp:
					Brain.instance._xp.AddExperienceRaw(action._amount);
					break;
				case PromoAction.GiftType.VipPoints:
					Brain.instance._vipManagerModel.AddPointsNoMult((float)action._amount, TrackingEventSub2.gift, ServerTimeManager.instance.GetServerTimeUtcNow(false));
					break;
			}
		}
	}

	public string _id;
	public string _url;
	public string _tileUrl;
	public PromoType _promoType;
	public TriggerType _triggerType;
	public SaleType _saleType;
	public int _priority;
	public int _priority2;
	public string _segmentName;
	public string _tokenName;
	public string _tokenState;
	public string _tokenName2;
	public string _tokenState2;
	public string _coinStoreName;
	public string _displayGroup;
	public DateTime _startDateUTC;
	public DateTime _endDateUTC;
	public int _eventVersion;
	public int _activeMinutes;
	public int _cooldownMinutes;
	public int _maxShows;
	public int _minLevel;
	public ComboInfo[] _comboInfo;

	/// <summary>
	/// For store promos, the packages built from the combos when the promo was validated.
	/// </summary>
	[JsonIgnore]
	public IapPackageData[] _iapPackageData;

	public PromoInfo() {}

	/// <summary>
	/// The type name, as tracking reports it.
	/// </summary>
	public string _type
	{
		get { return _promoType.ToString(); }
	}

	public int NumCombos
	{
		get { return _comboInfo != null ? _comboInfo.Length : 0; }
	}

	private string GetGroup()
	{
		return string.IsNullOrEmpty(_displayGroup) ? _id : _displayGroup;
	}

	private static DateTime Now()
	{
		return ServerTimeManager.instance.GetServerTimeUtcNow();
	}

	/// <summary>
	/// The dates are UTC; one read without a zone is taken as UTC, not as local time.
	/// </summary>
	private static DateTime ToUtc(DateTime time)
	{
		return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
	}

	/// <summary>
	/// Links the combos to this promo and checks the data: an id, an end after the start, and for
	/// store promos a sku on every combo. Store promos get their packages built here.
	/// </summary>
	public bool InitAndValidate()
	{
		if (string.IsNullOrEmpty(_id))
		{
			FC.Debug.LogError("PromoInfo.InitAndValidate: promo without id");
			return false;
		}
		if (_endDateUTC <= _startDateUTC)
		{
			FC.Debug.LogError("PromoInfo.InitAndValidate: promo " + _id + " ends before it starts");
			return false;
		}
		if (_comboInfo == null)
		{
			_comboInfo = new ComboInfo[0];
		}
		for (int i = 0; i < _comboInfo.Length; i++)
		{
			if (_comboInfo[i] == null)
			{
				FC.Debug.LogError("PromoInfo.InitAndValidate: promo " + _id + " has an empty combo " + i);
				return false;
			}
			_comboInfo[i]._promoInfo = this;
			_comboInfo[i]._index = i;
		}

		if (IsCoinStorePromo() || IsSubscriptionData())
		{
			for (int i = 0; i < _comboInfo.Length; i++)
			{
				if (string.IsNullOrEmpty(_comboInfo[i]._sku))
				{
					FC.Debug.LogError("PromoInfo.InitAndValidate: store promo " + _id + " has a combo without sku");
					return false;
				}
			}
		}

		if (IsCoinStorePromo())
		{
			_iapPackageData = new IapPackageData[_comboInfo.Length];
			for (int i = 0; i < _comboInfo.Length; i++)
			{
				_iapPackageData[i] = GetIAPPackageData(i);
			}
			if (_promoType == PromoType.CoinStore)
			{
				// The price tiers IapManager works VIP points out from, dearest first as the store shows them.
				IapManager.instance._packageData = _iapPackageData.OrderByDescending(p => p.dollarPrice).ToArray();
			}
		}

		if (IsPromoTileOnly() && !PromoTile.ValidateActions(this))
		{
			return false;
		}
		return true;
	}

	public bool CheckType(PromoType promoType)
	{
		return promoType == PromoType.None || _promoType == promoType;
	}

	public bool IsCoinStorePromo()
	{
		return _promoType == PromoType.CoinStore || _promoType == PromoType.GemStore || _promoType == PromoType.VipData;
	}

	public bool IsSubscriptionData()
	{
		return _promoType == PromoType.Subscription;
	}

	public bool IsPromoTileOnly()
	{
		return _promoType == PromoType.Tile;
	}

	public bool HasAssetBundle()
	{
		return !string.IsNullOrEmpty(_url);
	}

	public bool HasSubscriptionSku()
	{
		for (int i = 0; i < NumCombos; i++)
		{
			if (_comboInfo[i] != null && !string.IsNullOrEmpty(_comboInfo[i]._sku) && _comboInfo[i]._sku.StartsWith("sub"))
			{
				return true;
			}
		}
		return false;
	}

	public ComboInfo GetCombo(int index)
	{
		if (_comboInfo == null || index < 0 || index >= _comboInfo.Length)
		{
			return null;
		}
		return _comboInfo[index];
	}

	public IapPackageData GetIAPPackageData(int index)
	{
		var combo = GetCombo(index);
		return combo != null ? combo.GetIAPPackageData() : null;
	}

	public List<PromoAction> GetActionsOfType(PromoAction.ActionType actionType)
	{
		var actions = new List<PromoAction>();
		for (int i = 0; i < NumCombos; i++)
		{
			var combo = _comboInfo[i];
			if (combo == null || combo._promoActions == null)
			{
				continue;
			}
			for (int j = 0; j < combo._promoActions.Length; j++)
			{
				var action = combo._promoActions[j];
				if (action != null && action._type == (int)actionType)
				{
					actions.Add(action);
				}
			}
		}
		return actions;
	}

	public PromoAction GetActionOfType(PromoAction.ActionType actionType)
	{
		var actions = GetActionsOfType(actionType);
		return actions.Count > 0 ? actions[0] : null;
	}

	public bool HasActionType(PromoAction.ActionType actionType)
	{
		return GetActionOfType(actionType) != null;
	}

	public string GetViewId()
	{
		return _id;
	}

	public DateTime GetLastSeenTime()
	{
		var log = PersistedDataLog.GetLog();
		DateTime seen;
		if (log != null && log.promoSeenTimes != null && log.promoSeenTimes.TryGetValue(GetViewId(), out seen))
		{
			return seen;
		}
		return DateTime.MinValue;
	}

	/// <summary>
	/// Inside the promo's own start and end dates.
	/// </summary>
	public bool InActiveTime()
	{
		var now = Now();
		return ToUtc(_startDateUTC) <= now && now < ToUtc(_endDateUTC);
	}

	private DateTime GetActivateTime()
	{
		var log = PersistedDataLog.GetLog();
		DateTime activated;
		if (log != null && log.promoActivateTimes != null && log.promoActivateTimes.TryGetValue(_id, out activated))
		{
			return activated;
		}
		return DateTime.MinValue;
	}

	/// <summary>
	/// When the current show window ends: _activeMinutes after activation, never after the end
	/// date. Store promos and promos without _activeMinutes run to their end date.
	/// </summary>
	public DateTime GetShowEndTime()
	{
		var end = ToUtc(_endDateUTC);
		if (_activeMinutes <= 0 || IsCoinStorePromo())
		{
			return end;
		}
		var activated = GetActivateTime();
		if (activated == DateTime.MinValue)
		{
			return DateTime.MinValue;
		}
		var showEnd = activated.AddMinutes(_activeMinutes);
		return showEnd < end ? showEnd : end;
	}

	/// <summary>
	/// Inside its dates and, for a promo with a show window, activated and still inside it.
	/// </summary>
	public bool IsActive()
	{
		if (!InActiveTime())
		{
			return false;
		}
		if (IsCoinStorePromo() || IsSubscriptionData() || _activeMinutes <= 0)
		{
			return true;
		}
		return GetActivateTime() != DateTime.MinValue && Now() < GetShowEndTime();
	}

	private int GetShowCount()
	{
		var log = PersistedDataLog.GetLog();
		int count;
		if (log != null && log.shownPromoLog != null && log.shownPromoLog.TryGetValue(_id, out count))
		{
			return count;
		}
		return 0;
	}

	private bool IsGroupBlocked()
	{
		var log = PersistedDataLog.GetLog();
		double blockedUntil;
		if (log != null && log.promoDisplayGroupBlockTimes != null && log.promoDisplayGroupBlockTimes.TryGetValue(GetGroup(), out blockedUntil))
		{
			return (Now() - DateTime.UnixEpoch).TotalSeconds < blockedUntil;
		}
		return false;
	}

	private bool LevelAllows()
	{
		return _minLevel <= 0 || DataPersister.instance == null || DataPersister.instance._data == null
		       || (int)DataPersister.instance._data.xpLevel >= _minLevel;
	}

	/// <summary>
	/// Can be shown now: inside its dates, for the player's level, not blocked by a purchase in
	/// its group and not over its show limit.
	/// </summary>
	public bool IsCurrentlyValidPromo()
	{
		if (!InActiveTime() || !LevelAllows())
		{
			return false;
		}
		if (IsCoinStorePromo())
		{
			return true;
		}
		if (IsGroupBlocked())
		{
			return false;
		}
		return _maxShows <= 0 || GetShowCount() < _maxShows || IsActive();
	}

	/// <summary>
	/// Not active yet, but a trigger may start it.
	/// </summary>
	public bool ReadyToActivate()
	{
		return !IsActive() && IsCurrentlyValidPromo();
	}

	/// <summary>
	/// Shown within the last _cooldownMinutes. The Active trigger only lists what already runs,
	/// so it has no cooldown.
	/// </summary>
	public bool OnCooldown(TriggerType triggerType)
	{
		if (_cooldownMinutes <= 0 || triggerType == TriggerType.Active)
		{
			return false;
		}
		var log = PersistedDataLog.GetLog();
		DateTime[] shows;
		if (log == null || log.promoShowTimes == null || !log.promoShowTimes.TryGetValue(_id, out shows) || shows == null || shows.Length == 0)
		{
			return false;
		}
		var lastShow = shows[shows.Length - 1];
		return Now() < lastShow.AddMinutes(_cooldownMinutes);
	}

	/// <summary>
	/// Records a show. A promo that is not running yet starts its show window now, as does its
	/// display group.
	/// </summary>
	public void SetPromoActiveTimes()
	{
		var log = PersistedDataLog.GetLog();
		if (log == null)
		{
			return;
		}
		var now = Now();
		if (!IsActive())
		{
			log.promoActivateTimes[_id] = now;
			log.promoDisplayGroupActivateTimes[GetGroup()] = now;
		}

		int count;
		log.shownPromoLog.TryGetValue(_id, out count);
		log.shownPromoLog[_id] = count + 1;

		DateTime[] shows;
		log.promoShowTimes.TryGetValue(_id, out shows);
		var list = shows != null ? new List<DateTime>(shows) : new List<DateTime>();
		list.Add(now);
		log.promoShowTimes[_id] = list.ToArray();
	}

	/// <summary>
	/// After a purchase the promo's display group is blocked until the promo ends. Store promos
	/// stay open.
	/// </summary>
	public void HandlePurchased()
	{
		if (IsCoinStorePromo() || IsSubscriptionData())
		{
			return;
		}
		var log = PersistedDataLog.GetLog();
		if (log == null)
		{
			return;
		}
		log.promoDisplayGroupBlockTimes[GetGroup()] = (ToUtc(_endDateUTC) - DateTime.UnixEpoch).TotalSeconds;
	}

	public void PrintDebugInfo()
	{
		var sb = new StringBuilder();
		sb.AppendFormat("id: {0}, type: {1}, trigger: {2}, sale: {3}, ab: {4}, tile: {5}\n", _id, _promoType, _triggerType, _saleType, _url, _tileUrl);
		sb.AppendFormat("dates: {0} - {1}, priority: {2}/{3}, group: {4}\n", _startDateUTC, _endDateUTC, _priority, _priority2, GetGroup());
		sb.AppendFormat("inActiveTime: {0}, active: {1}, valid: {2}, showEnd: {3}, shows: {4}/{5}, lastSeen: {6}\n",
			InActiveTime(), IsActive(), IsCurrentlyValidPromo(), GetShowEndTime(), GetShowCount(), _maxShows, GetLastSeenTime());
		for (int i = 0; i < NumCombos; i++)
		{
			var combo = _comboInfo[i];
			sb.AppendFormat("combo {0}: sku({1}) coins({2:N0}) gems({3:N0}) bonus({4}%) actions({5})\n", i, combo._sku, combo._coinAmount, combo._gemAmount, combo._bonusPercent,
				combo._promoActions == null ? 0 : combo._promoActions.Length);
		}
		FC.Debug.Log(sb.ToString());
	}

	public override string ToString()
	{
		return string.Format("PromoInfo({0}, {1}, {2})", _id, _promoType, _triggerType);
	}
}
