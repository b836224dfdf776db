using System;
using UnityEngine;

/// <summary>
/// The hourly bonus of the lobby: it is ready hourlyCollectTime seconds (of the server's clock)
/// after the last collection, pays the tuned hourly amount (more for returning players) with a coin
/// spew from the given origin, shows the pinata, and shows the time left until the next one.
/// </summary>
public class Bonus : MonoBehaviour
{
	public static Bonus instance;

	/// <summary>
	/// Where the bonus coins come from on screen.
	/// </summary>
	public Transform _coinSource;

	public TextBoxProxy _timerText;

	/// <summary>
	/// The pinata art of the bonus, dropped when a slot machine loads.
	/// </summary>
	public GameObject _pinataPrefab;

	/// <summary>
	/// Seconds the coin spew of a collection lasts.
	/// </summary>
	public float _collectTime = 2f;

	public bool _CollectingBonus { get; private set; }

	/// <summary>
	/// True while a collection's pinata window is shown to the player.
	/// </summary>
	public bool _showingBonus { get; private set; }

	private float _prevUpdateSec;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private DateTime _nextCollectionTime
	{
		get
		{
			DateTime start = HelperMethods.ConvertFromUnixTimestamp(DataPersister.instance._data.cardCollectStartTime);
			return start.AddSeconds(TuningDataManager._data.hourlyCollectTime);
		}
	}

	public bool _IsBonusReady
	{
		get
		{
			if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
			{
				return false;
			}
			if (DataPersister.instance == null || DataPersister.instance._data == null)
			{
				return false;
			}
			return !_CollectingBonus && ServerTimeManager.instance.GetServerTimeUtcNow() >= _nextCollectionTime;
		}
	}

	/// <summary>
	/// Refreshes the countdown, at most once per second.
	/// </summary>
	public void BUpdate()
	{
		if (_prevUpdateSec >= (uint)Time.unscaledTime)
		{
			return;
		}
		_prevUpdateSec = (uint)Time.unscaledTime;

		if (_timerText == null || TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
		{
			return;
		}
		if (_IsBonusReady)
		{
			_timerText.text = "COLLECT!";
			return;
		}
		TimeSpan left = _nextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow();
		if (left < TimeSpan.Zero)
		{
			left = TimeSpan.Zero;
		}
		_timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds);
	}

	/// <summary>
	/// Pays the bonus when it is ready, restarts the timer and saves; the coins spew from origin,
	/// and the pinata window (the footprint's hourly bonus window) is shown until it hides.
	/// </summary>
	public void GetBonus(Transform origin, CoinSpewType spewType)
	{
		if (!_IsBonusReady)
		{
			return;
		}

		_CollectingBonus = true;
		_showingBonus = true;

		PersistedData pd = DataPersister.instance._data;
		double amount = TuningDataManager._data.hourlyBase;
		if (pd.daysPlayedInARow > 0)
		{
			amount *= TuningDataManager._data.hourlyReturningMultiplier;
		}

		pd.cardCollectStartTime = HelperMethods.ConvertToUnixTimestamp(ServerTimeManager.instance.GetServerTimeUtcNow());
		Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.SlotMachineWin);
		DataPersister.instance.SaveData(true);

		Transform from = origin != null ? origin : _coinSource;
		SpewManager.instance.SpewFakeCoins(amount, 0.1f, from, Vector3.zero, CreditBalance.instanceTotalCredits, 1f, true, null, spewType);
		HelperMethods.CallAfterDelay(() => _CollectingBonus = false, _collectTime, false);
		WindowManager.instance.TryShowWindow(GameSettings.instance._footprint.hourlyBonusWindow, window => window.AddOnHideCallback(w => _showingBonus = false), BusyBehaviour.Queue, 0);
	}

	public void UnloadPinataAssets()
	{
		if (_pinataPrefab == null)
		{
			return;
		}
		_pinataPrefab = null;
		Resources.UnloadUnusedAssets();
	}
}
