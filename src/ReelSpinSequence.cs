using System;
using UnityEngine;

/// <summary>
/// A scripted way for the reels to spin: for every reel a list of blocks (timed stretches with
/// their movement, sounds, effects and conditions). Reels past the end of _reels use the last
/// reel's blocks, each stopping _reelStopDelay later than the reel before.
/// </summary>
[Serializable]
public class ReelSpinSequence
{
	public enum ReelSpinSequenceType
	{
		Normal,
		Anticipation,
		Respin,
		Nudge,
		Quick,
	}

	[Serializable]
	public class ReelBlocks
	{
		public ReelSpinBlock[] _blocks = new ReelSpinBlock[0];
	}

	public ReelSpinSequenceType _type;
	public ReelBlocks[] _reels = new ReelBlocks[0];
	public float _reelStopDelay = 0.25f;
}
