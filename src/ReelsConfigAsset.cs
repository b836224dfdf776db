using UnityEngine;

/// <summary>
/// A reels layout kept as an asset of its own, for reels built by a mechanic (respin cells).
/// </summary>
public class ReelsConfigAsset : ScriptableObject
{
	public ReelsConfig _reelsConfig = new ReelsConfig();
}
