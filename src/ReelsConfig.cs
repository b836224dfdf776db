using System;
using UnityEngine;

/// <summary>
/// The layout of a machine's reels: how many reels, how many symbols each shows, the symbol size
/// and spacing, and the prefabs the reels are built from.
/// </summary>
[Serializable]
public class ReelsConfig
{
	/// <summary>
	/// The layouts themes choose from: rows by reels.
	/// </summary>
	public enum ReelsConfiguration
	{
		Reels3x5,
		Reels4x5,
		Reels3x3,
		Reels5x5,
		Reels3x6,
		Reels4x6,
	}

	[Serializable]
	public class Reel
	{
		public int _NumSymbolsVisible = 3;
	}

	/// <summary>
	/// Objects instantiated with every machine that uses the layout (its UI among them).
	/// </summary>
	[Serializable]
	public class SlotMachineExtras
	{
		public GameObject[] _objects = new GameObject[0];
	}

	public ReelsConfiguration _configuration;
	public Reel[] _Reels = new Reel[0];
	public float _SymbolWidth = 1f;
	public float _SymbolHeight = 1f;
	public float _ReelPadding;

	/// <summary>
	/// The ways counted by ways-to-pay layouts; 0 means the product of the visible rows.
	/// </summary>
	public int _WaysToPayLineCount;

	public ReelController _ReelPrefab;
	public ReelSymbol _SymbolPrefab;
	public SlotMachineExtras _SlotMachineExtras = new SlotMachineExtras();

	[NonSerialized]
	private ReelSymbol _overrideSymbolPrefab;

	public int _NumReels
	{
		get { return _Reels == null ? 0 : _Reels.Length; }
	}

	public int _MaxSymbolsPerReel { get; private set; }

	/// <summary>
	/// The symbol prefab the reels use: the override when one is set.
	/// </summary>
	public ReelSymbol _ActiveSymbolPrefab
	{
		get { return _overrideSymbolPrefab != null ? _overrideSymbolPrefab : _SymbolPrefab; }
	}

	/// <summary>
	/// Works out the values that follow from the reels: the tallest reel and, when not given, the
	/// ways count.
	/// </summary>
	public void Init()
	{
		int max = 0;
		int ways = 1;
		for (int i = 0; i < _NumReels; i++)
		{
			max = Mathf.Max(max, _Reels[i]._NumSymbolsVisible);
			ways *= Mathf.Max(1, _Reels[i]._NumSymbolsVisible);
		}
		_MaxSymbolsPerReel = max;
		if (_WaysToPayLineCount <= 0 && _NumReels > 0)
		{
			_WaysToPayLineCount = ways;
		}
	}

	public void SetOverrideSymbolPrefab(ReelSymbol prefab)
	{
		_overrideSymbolPrefab = prefab;
	}
}
