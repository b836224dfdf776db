using UnityEngine;

/// <summary>
/// Object for holding reel spin list details. Blocks contain cohesive vents that have to do with a single effect (like Reel
/// movement or vfx or sfx) as well as conditions that must be met in order for them to play (e.g. riser before
/// triggering a big reel movement move)
/// </summary>
[System.Serializable]
	public class ReelSpinBlock : MonoBehaviour
	{
		public float _time;
		public ReelSpinMovementConfiguration _movementConfig;                         //REEL SPIN CONFIG
		public ReelSpinVFXConfiguration[] _vfxConfigs;            //VFX CONFIG
		public ReelSpinSFX[] _sfx;                              //SFX CONFIG
		public ReelSpinConditionBlock[] _conditions;            //CONDITIONS
		public bool _cut;
		public float _cutTime;
		public bool _useThemeSpecificOverride;					//overriden inside reelspinmanager loop
		public ReelSpinMovementConfiguration _configOverride;		//overriden inside reelspinmanager loop
		
		public bool HasCut()
		{
			// A block counts as cut when the flag is set or a positive cut time is given, even
			// without the flag.
			return _cut || _cutTime > 0;
		}
	}
