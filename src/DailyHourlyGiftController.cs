/*
 * Updates the hourly Bonus and the DailyGiftController each frame once tuning data is downloaded,
 * skipping either one while it is mid-collection. It also exposes button handlers that open the
 * daily wheel or the daily bonus window, or collect the hourly bonus. The open and collect
 * handlers check that the gift or bonus is due and return without acting when it is not.
 */
using System;
using UnityEngine;

public class DailyHourlyGiftController : MonoBehaviour {

	public static DailyHourlyGiftController _instance;

	[SerializeField]
	Bonus _bonus;

	[SerializeField]
	DailyGiftController _dailyGiftController;

	// Use this for initialization
	void Start () 
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded) return;

		if (_bonus != null)
		{
			// The hourly bonus keeps updating while its result is shown, even mid-collection.
			if (!_bonus._CollectingBonus || _bonus._showingBonus)
			{
				_bonus.BUpdate();
			}
		}

		if (_dailyGiftController != null)
		{
			if (!_dailyGiftController._CollectingGift)
			{
				_dailyGiftController.BUpdate();
			}
		}
	}

	public void CollectBonuses()
	{
		if (AudioPlayer.instance != null)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		}

		if (_bonus != null && _bonus._IsBonusReady)
		{
			_bonus.GetBonus(transform, CoinSpewType.Normal);
		}
	}

	public void OpenDailyWheel()
	{
		if (_dailyGiftController == null || !_dailyGiftController._IsGiftReady || !TuningDataManager.instance._tuningDataDownloaded)
		{
			return;
		}

		// The prize is drawn, granted and saved before the wheel window is created, so the result
		// exists before its Init runs.
		_dailyGiftController.SetUpWheelDataAndGrantPrize();

		GameObject wheelObj = Instantiate(Resources.Load(GameSettings.instance._footprint.dailyBonus)) as GameObject;
		if (wheelObj != null)
		{
			DailyWheelWindow diaLogRef = wheelObj.GetComponent<DailyWheelWindow>();
			diaLogRef.transform.localScale = Vector3.one;
			diaLogRef.Init();
		}
	}

	/// <summary>
	/// Loads the same dailyBonus resource as the wheel and passes the amounts to it only if it
	/// carries a DailyHourlyWindow.
	/// </summary>
	public void SpawnBonusWindow(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
	{
		GameObject wheelObj = Instantiate(Resources.Load(GameSettings.instance._footprint.dailyBonus)) as GameObject;
		wheelObj.transform.localScale = Vector3.one;

		DailyHourlyWindow diaLogRef = wheelObj.GetComponent<DailyHourlyWindow>();
		if (diaLogRef != null)
		{
			diaLogRef.SetValues(baseAmt, bonusAmt, returnAmt, isHourly);
		}
	}

	public void OpenDailyBonus()
	{
		if (_dailyGiftController == null || !_dailyGiftController._IsGiftReady)
		{
			return;
		}
		if (!TuningDataManager.instance._tuningDataDownloaded)
		{
			FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
			return;
		}

		// R is the return bonus when lastDayPlayed was yesterday, and Rmult is the VIP extra over
		// B plus R. For example, B 1000, returning multiplier 1.5 and VIP multiplier 2 give R 500
		// and Rmult 3000 - 1500 = 1500.
		float B = TuningDataManager._data.dailyBase;
		float R = 0;
		DateTime date = ServerTimeManager.instance.GetServerTimeLocal().Date;
		if (DataPersister.instance._data.lastDayPlayed.Date == date.AddDays(-1).Date)
		{
			R = B * (TuningDataManager._data.dailyReturningMultiplier - 1.0f);
		}
		float Rmult = 0;
		if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			Rmult = (B + R) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
			Rmult -= B;
			Rmult -= R;
		}

		SpawnBonusWindow(B, Rmult, R, false);
	}

	public void OpenHourlyBonus()
	{
		if (_bonus == null || !_bonus._IsBonusReady)
		{
			return;
		}
		if (!TuningDataManager.instance._tuningDataDownloaded)
		{
			FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
			return;
		}

		float B = TuningDataManager._data.hourlyBase;
		float R = 0;
		// Any positive streak counts as returning for the hourly bonus.
		if (DataPersister.instance._data.daysPlayedInARow > 0)
		{
			R = B * (TuningDataManager._data.hourlyReturningMultiplier - 1.0f);
		}

		if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			float Rmult = 0;
			Rmult = (B + R) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
			Rmult -= B;
			Rmult -= R;
		}

		_bonus.GetBonus(transform, CoinSpewType.Normal);
	}
}
