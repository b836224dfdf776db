using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps instances of symbol animation prefabs for reuse: GetFromPool hands out an active copy of
/// the prefab (a pooled one when there is one), ReturnToPool deactivates it and keeps it for the
/// next request of the same prefab. Every instance remembers its prefab through _poolIndex.
/// </summary>
public class SymbolPoolManager : MonoBehaviour
{
	private static SymbolPoolManager _instance;
	private static List<SymbolAnimation> _prefabs = new List<SymbolAnimation>();
	private static List<Stack<SymbolAnimation>> _pools = new List<Stack<SymbolAnimation>>();

	private static SymbolPoolManager GetInstance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject("SymbolPool");
			go.SetActive(false);
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<SymbolPoolManager>();
		}
		return _instance;
	}

	public static SymbolAnimation GetFromPool(SymbolAnimation prefab)
	{
		if (prefab == null)
		{
			return null;
		}

		int index = _prefabs.IndexOf(prefab);
		if (index < 0)
		{
			index = _prefabs.Count;
			_prefabs.Add(prefab);
			_pools.Add(new Stack<SymbolAnimation>());
		}

		Stack<SymbolAnimation> pool = _pools[index];
		while (pool.Count > 0)
		{
			SymbolAnimation pooled = pool.Pop();
			if (pooled != null)
			{
				pooled.transform.SetParent(null, false);
				pooled.gameObject.SetActive(true);
				return pooled;
			}
		}

		SymbolAnimation created = Instantiate(prefab);
		created._poolIndex = index;
		created.gameObject.SetActive(true);
		return created;
	}

	public static void ReturnToPool(SymbolAnimation animation)
	{
		if (animation == null)
		{
			return;
		}
		int index = animation._poolIndex;
		if (index < 0 || index >= _pools.Count)
		{
			Destroy(animation.gameObject);
			return;
		}
		animation.Pause();
		animation.gameObject.SetActive(false);
		animation.transform.SetParent(GetInstance().transform, false);
		_pools[index].Push(animation);
	}

	/// <summary>
	/// Destroys every pooled instance; instances that are out of the pool stay.
	/// </summary>
	public static void DestroyPools()
	{
		for (int i = 0; i < _pools.Count; i++)
		{
			foreach (SymbolAnimation pooled in _pools[i])
			{
				if (pooled != null)
				{
					Destroy(pooled.gameObject);
				}
			}
			_pools[i].Clear();
		}
	}
}
