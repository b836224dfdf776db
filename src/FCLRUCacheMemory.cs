/*
 * Keeps up to maxSize objects keyed by string, using a fixed array of slots plus a dictionary for
 * lookup. _cacheIdx is the next slot to overwrite, and Add evicts the live entry sitting there.
 * When the index reaches the end, the array is sorted newest access first, and the index jumps to
 * maxSize - purgeAmount, so the oldest purgeAmount entries are overwritten next. Get moves a hit
 * at or after the index out of the way. The usage events are only raised on request and play no
 * part in eviction.
 */
using System;
using System.Collections.Generic;

public class FCCacheMemory<T> where T : class
{
	public event Action<string> _usageStarted;
	public event Action<string> _usageEnded;

    /// <summary>
    /// With maxSize 10 and purgeAmount 3, the tenth step sorts the array, rewrites each _idx to its
    /// new position, and sets _cacheIdx to 7, so slots 7 to 9, the three least recently accessed,
    /// are reused next.
    /// </summary>
    private void IncrementCacheIndex()
    {
        _cacheIdx++;
        if (_cacheIdx >= _maxSize)
        {
            // purge oldest "_purgeAmount" items
            Array.Sort(_cache, FCLRUCacheObject<T>.Sort);
            _cacheIdx = _maxSize - _purgeAmount;
            // reset indexes
            for (int i = 0; i < _maxSize; i++)
            {
                _cache[i]._idx = i;
            }
        }
    }

	public FCCacheMemory(int maxSize, int purgeAmount, Action<T> objectRemovedCallback = null)
	{
		if (purgeAmount <= 0)
		{
			throw new InvalidOperationException("purgeAmount must be greater than 0");
		}
		if (maxSize <= 0)
		{
			throw new InvalidOperationException("maxSize must be greater than 0");
		}
		_cache = new FCLRUCacheObject<T>[maxSize];
		_cacheDict = new Dictionary<string, FCLRUCacheObject<T>>(maxSize);
		_maxSize = maxSize;
		_purgeAmount = purgeAmount;
		_objectRemovedCallback = objectRemovedCallback;
	}

	/// <summary>
	/// The key must not already be present, because Dictionary.Add throws on a duplicate. The
	/// slot's previous entry, if still live for its key, is evicted and passed to the removal
	/// callback first.
	/// </summary>
	public void Add(string key, T obj, string debug = null)
	{
		FCLRUCacheObject<T> fclruCacheObject = _cache[_cacheIdx];
		FCLRUCacheObject<T> liveCacheObject;
		// The identity check skips a slot whose key was deleted or re-added with a newer object,
		// so a newer live entry is never removed here.
		if (fclruCacheObject != null && _cacheDict.TryGetValue(fclruCacheObject._key, out liveCacheObject) && liveCacheObject == fclruCacheObject)
		{
			_cacheDict.Remove(fclruCacheObject._key);
			if (_objectRemovedCallback != null)
			{
				_objectRemovedCallback(fclruCacheObject._obj);
			}
		}
		var itm = new FCLRUCacheObject<T>(key, obj, _cacheIdx);
		_cache[_cacheIdx] = itm;
		itm._idx = _cacheIdx;
		IncrementCacheIndex();
		_cacheDict.Add(key, itm);
	}

	public bool Access(string key)
	{
		T t = Get(key);
		return t != null;
	}

	/// <summary>
	/// A hit refreshes its access time. If it sits at or after _cacheIdx it would soon be
	/// overwritten, so it is swapped into the current slot and the index steps past it; with the
	/// index at 2 and a hit at 5, slot 2's entry moves to 5, the hit to 2, and the index to 3.
	/// </summary>
	public T Get(string key)
	{
		FCLRUCacheObject<T> generalMemCacheObject;
		if (_cacheDict.TryGetValue(key, out generalMemCacheObject))
		{
			generalMemCacheObject.Access();
			if (generalMemCacheObject._idx > _cacheIdx)
			{
				// if it is later in the list, swap so the one that should be removed gets a better chance to be removed
				FCLRUCacheObject<T> removeMe = _cache[_cacheIdx];
				_cache[generalMemCacheObject._idx] = removeMe;
				removeMe._idx = generalMemCacheObject._idx;
				_cache[_cacheIdx] = generalMemCacheObject;
				generalMemCacheObject._idx = _cacheIdx;
				IncrementCacheIndex();
			}
			else if (generalMemCacheObject._idx == _cacheIdx)
			{
				// increment cacheIdx to protect this guy
				IncrementCacheIndex();
			}
			return generalMemCacheObject._obj;
		}
		return null;
	}

	/// <summary>
	/// Removes only the dictionary entry. The array slot keeps the object until Add reuses it, and
	/// Add's identity check then skips the callback.
	/// </summary>
	public void Delete(string key)
	{
		FCLRUCacheObject<T> fclruCacheObject;
		if (_cacheDict.TryGetValue(key, out fclruCacheObject))
		{
			_cacheDict.Remove(key);
			if (_objectRemovedCallback != null)
			{
				_objectRemovedCallback(fclruCacheObject._obj);
			}
		}
	}

	public void UsageStarted(string usingName)
	{
		if (_usageStarted != null)
		{
			_usageStarted(usingName);
		}
	}
	public void UsageEnded(string usingName)
	{
		if (_usageEnded != null)
		{
			_usageEnded(usingName);
		}
	}

	private int _maxSize;
	private int _purgeAmount;
	private FCLRUCacheObject<T>[] _cache;
	private Dictionary<string, FCLRUCacheObject<T>> _cacheDict;
	private int _cacheIdx = 0;
	private Action<T> _objectRemovedCallback;
}


public class FCLRUCacheObject<T> where T : class
{
	public string _key;
	public DateTime _lastAccess;
	public T _obj;
	public int _idx;

	public FCLRUCacheObject(string key, T obj, int idx)
	{
		_key = key;
		_obj = obj;
		_lastAccess = DateTime.UtcNow;
		_idx = idx;
	}

	public void Access()
	{
		_lastAccess = DateTime.UtcNow;
	}

	/// <summary>
	/// Nulls sort first and the rest by newest access first, so after a sort the least recently
	/// used entries fill the end of the array.
	/// </summary>
	public static int Sort(FCLRUCacheObject<T> a, FCLRUCacheObject<T> b)
	{
		if (a == null && b == null)
		{
			return 0;
		}
		if (a == null && b != null)
		{
			return -1;
		}
		if (b == null && a != null)
		{
			return 1;
		}
		// sort new to old
		return b._lastAccess.CompareTo(a._lastAccess);
	}
}
