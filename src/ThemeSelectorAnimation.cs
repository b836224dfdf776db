/*
 * Base for lobby-to-machine transition animations with empty virtual hooks. PlayAnimation clears
 * _loaded; OnMachineAfterDoneLoading sets it and clears _runningInstance. The loading-time helpers
 * persist the last measured time separately for downloaded and built-in machines.
 */
using System;
using UnityEngine;

public class ThemeSelectorAnimation : MonoBehaviour
{
	public static ThemeSelectorAnimation _runningInstance;

	public bool _loaded;

	public Action OnAnimationFinished;

	public virtual void Fill(SlotMachineLobbyConfig config)
	{
	}

	public virtual void PlayAnimation(Transform newCard, SlotMachineLobbyConfig config)
	{
		_loaded = false;
	}

	public virtual void StopAnimation()
	{
	}

	public virtual void OnMachineLoad(Action unloadLobbyCb)
	{
	}

	public virtual void OnMachineAfterDoneLoading(Action onDoneCb)
	{
		_loaded = true;
		_runningInstance = null;
	}

	public float GetLoadingTime(SlotMachineLobbyConfig config)
	{
		bool dlSlot = config._DlSlot;
		// Picks the stored time by _DlSlot. Zero means nothing stored and falls back to 2s for
		// built-in or 4s for download; a first download load returns 4.
		float num = ((!dlSlot) ? DataPersister.instance._log.lltsmr : DataPersister.instance._log.lltsmab);
		if (num == 0f)
		{
			num = ((!dlSlot) ? 2 : 4);
		}
		FC.Debug.Log("GetLoadingTime: loadFromAb=" + dlSlot + ", time=" + num.ToString("N2"));
		return num;
	}

	/// <summary>
	/// The download flag picks which persisted field GetLoadingTime will later read.
	/// </summary>
	public void StoreLoadingTime(bool download, float loadingTime)
	{
		FC.Debug.Log("StoreLoadingTime: download=" + download + ", time=" + loadingTime.ToString("N2"));
		if (download)
		{
			DataPersister.instance._log.lltsmab = loadingTime;
		}
		else
		{
			DataPersister.instance._log.lltsmr = loadingTime;
		}
	}
}
