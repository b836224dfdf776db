/*
 * Serializable sound options: win-sound toggles, reel and music volume values that default to 1,
 * and ranged win-sound tables.
 */
using UnityEngine;
using System;

[Serializable]
public class SoundSettings
{
	public bool _smallWinTunesPlayedRandomly;
	public bool _noCoinExplosionSounds;

	public bool _pitchTransitionToSuspenseSound = true;

	public float _reelStartVolume = 1;
	public float _reelStopVolume = 1;
	public float _musicVolume = 1;

	[Header("Small/Big Wins")]
	public bool _useBigWinScriptableObjects;
	/// <summary>
	/// The arrays default to empty rather than null, so looping over them before the inspector
	/// assigns values does nothing.
	/// </summary>
	public RangedWinVariable[] _smallWins = new RangedWinVariable[0];
	public RangedWinVariable[] _fsSmallWins = new RangedWinVariable[0];
	public RangedWinVariable[] _bigWins = new RangedWinVariable[0];
	public RangedWinVariable _congratulations;
}
