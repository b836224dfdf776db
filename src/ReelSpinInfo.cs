using System.Collections.Generic;

/// <summary>
/// One stretch of a reel's spin, built from a block of the spin sequence: how long it lasts, how
/// fast the reel turns, the sounds it plays and the effects it shows. The reel fills in
/// _started, _elapsedTime and _reelPos (the strip position when the stretch began) as it runs.
/// </summary>
public class ReelSpinInfo
{
	/// <summary>
	/// The clips of every reel spin sound, set up by the audio assistant.
	/// </summary>
	public static Dictionary<ReelSpinSFX, List<FCSoundClip>> sfxDict;

	public float _totalTime;
	public float _symbolsPerSecond = ReelController.DEFAULT_SYMBOLS_PER_SECOND;
	public ReelSpinMovement _movement = ReelSpinMovement.Normal;
	public List<ReelSpinSFX> _sfx = new List<ReelSpinSFX>();
	public float _sfxTime;
	public List<ReelSpinVFXConfiguration> _vfx = new List<ReelSpinVFXConfiguration>();
	public bool _cut;

	/// <summary>
	/// Where the reel jumps when the stretch is a cut.
	/// </summary>
	public int _cutPosition;

	public bool _started;
	public float _elapsedTime;
	public int _reelPos;

	public bool ContainsSFX(ReelSpinSFX sfx)
	{
		return _sfx != null && _sfx.Contains(sfx);
	}
}
