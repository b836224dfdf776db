using System;
using UnityEngine;

/// <summary>
/// Holds the tuning the server sent with the last save response and tells its users each time new
/// tuning arrives. Tuning that arrives before this component wakes is parked in _data and picked
/// up in Awake.
/// </summary>
public class TuningDataManager : MonoBehaviour
{
	/// <summary>
	/// Tuning is asked for again with a save once this many seconds have passed since the last ask.
	/// </summary>
	public const float CHECK_INTERVAL = 15f * 60f;

	public static TuningDataManager instance;
	public static TuningData _data;

	private static float _nextCheckTime;

	public bool _tuningDataDownloaded;

	private event Action<TuningData> _onGotTuningData;

	private void Awake()
	{
		instance = this;
		if (_data != null)
		{
			GotTuningData(_data);
		}
	}

	/// <summary>
	/// Tuning is wanted when forced, when none has been downloaded since the last reset, or when the
	/// check interval has passed; each yes starts a new interval.
	/// </summary>
	public static bool ShouldDownloadTuningData(bool force)
	{
		if (force
			|| instance == null
			|| !instance._tuningDataDownloaded
			|| Time.realtimeSinceStartup >= _nextCheckTime)
		{
			_nextCheckTime = Time.realtimeSinceStartup + CHECK_INTERVAL;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Makes the next save ask for tuning again.
	/// </summary>
	public static void ResetCheckTime()
	{
		_nextCheckTime = 0f;
	}

	public void GotTuningData(TuningData data)
	{
		_data = data;
		_tuningDataDownloaded = true;

		if (_onGotTuningData != null)
		{
			_onGotTuningData(data);
		}
	}

	/// <summary>
	/// Each callback is registered once; it runs on every tuning that arrives, and at once when
	/// tuning is already held.
	/// </summary>
	public void AddOnGotTuningDataCallback(Action<TuningData> cb)
	{
		_onGotTuningData -= cb;
		_onGotTuningData += cb;

		if (_data != null)
		{
			cb(_data);
		}
	}

	public void RemoveOnGotTuningDataCallback(Action<TuningData> cb)
	{
		_onGotTuningData -= cb;
	}
}
