/*
 * Plain data classes for saved heroes, extras chest progress, the free chest timer and supply run
 * slots, with copy constructors for the first two. FreeChestModel and SupplyRunModel compare their
 * stored times with server time, and Init fills in default times only once.
 */
using System;
using UnityEngine;

public class HeroModel
{
	public int _id;
	public float _exp;
	public int _level;

	public HeroModel()
	{
	}

	public HeroModel(int id)
	{
		_id = id;
	}

	public HeroModel(int id, float exp, int level)
	{
		_id = id;
		_exp = exp;
		_level = level;
	}

	public HeroModel(HeroModel model)
	{
		_id = model._id;
		_exp = model._exp;
		_level = model._level;
	}

	public override string ToString()
	{
		return string.Format("{0} {1} {2}", _id, _exp, _level);
	}
}
public class ExtrasChestModel
{
	public int _seasonId;
	public int _numCollected;
	public float _xpEarned;
	public int _readyToRedeem;

	public ExtrasChestModel() { }

	public ExtrasChestModel(ExtrasChestModel model)
	{
		_seasonId = model._seasonId;
		_numCollected = model._numCollected;
		_xpEarned = model._xpEarned;
		_readyToRedeem = model._readyToRedeem;
	}
}
public class FreeChestModel
{
	public DateTime _timeLastCollected;
	public DateTime _timeNextAvailable;
	public TimeSpan _timeUntilAvailable;
	public TimeSpan _timeBetweenCollects;
	public bool _isFreeChestAvailable;

	public FreeChestModel() { }

	public bool _initialized { get; private set; }

	public bool IsFreeChestAvailable()
	{
		// Also caches the result in _isFreeChestAvailable, so the field is current only as of the
		// last call.
		_isFreeChestAvailable = ServerTimeManager.instance.GetServerTimeUtcNow() >= _timeNextAvailable;
		return _isFreeChestAvailable;
	}

	public void Init()
	{
		if (!_initialized)
		{
			// A never-collected chest gets both times set to now, making it available at once.
			// Otherwise the next time is last collect plus the interval, for example 10:00 plus 4h
			// gives 14:00.
			if (_timeLastCollected == DateTime.MinValue && _timeNextAvailable == DateTime.MinValue) //make sure these values are default, initialize to current server time if so
			{
				_timeLastCollected = _timeNextAvailable = ServerTimeManager.instance.GetServerTimeUtcNow();
			}
			else
			{
				_timeNextAvailable = _timeLastCollected + _timeBetweenCollects;
			}
			_initialized = true;
		}
	}
}
public class SupplyRunData
{
	public int _curFuel;
	public DateTime _timeRunEnd;
	public bool _activeSupplyRun;
	public int _activeRunType;
	public int _heroId;

	public SupplyRunData() { }
}
public class SupplyRunModel
{
	public SupplyRunData _data;
	public DateTime _timeRunStarted;

	public SupplyRunModel(SupplyRunData runModelData)
	{
		// Stores the reference, so changes made through the model change the caller's
		// SupplyRunData.
		_data = runModelData;
	}

	public bool _initialized { get; private set; }

	public bool SupplyRunComplete()
	{
		// A run is complete only while active and once its end time has passed.
		return _data._timeRunEnd <= ServerTimeManager.instance.GetServerTimeUtcNow() && _data._activeSupplyRun;
	}

	public void Init()
	{
		if (!_initialized)
		{
			if (_data._timeRunEnd == DateTime.MinValue && _timeRunStarted == DateTime.MinValue) //make sure these values are default, initialize to current server time if so
			{
				_data._timeRunEnd = _timeRunStarted = ServerTimeManager.instance.GetServerTimeUtcNow();
			}
			if (!_data._activeSupplyRun)
			{
				// An inactive slot is marked with hero id -1.
				_data._heroId = -1;
			}
			_initialized = true;
		}
	}
}
