using UnityEngine;

/// <summary>
/// Condition blocks contain information about when blocks should be run. Conditions inside of them are checked against
/// game state (list of symbols currently on reels, results of spin, etc), some of which are flags that are preserved even
/// as the reels are wiped and the reel spin list is being built, then checked against conditions stored here to determine
/// whether a particular situation should result in the output of this block.
/// </summary>
[System.Serializable]
public class ReelSpinConditionBlock : MonoBehaviour
{
	[System.Serializable]
	/// <summary>
	/// Should be combined with a logic method - can be set to OR mutiple conditions, and within a condition can set
	/// negation of the condition to check for a non-event
	/// </summary>
	public class ReelSpinCondition
	{
		/// <summary>
		/// Leaves _none, the symbol-shape flags, the mechanic fields, _globalFlags and the cancel
		/// and anticipate flags untouched.
		/// </summary>
		public void Reset()
		{
			_values = null;
			_min = 0;
			_max = 0;
			_anyReel = false;
			_thisReel = false;
			_reelIds = null;
			_matchesReelId = false;
			_negate = false;
			_freeSpinLogic = ReelSpinFreeSpinEnum.DontCare;
			_winType = ReelSpinWinTypeEnum.DontCare;
			_percentChance = 0f;
			_numSpinsTriggerScatter = 0;
			_numSpinsTriggerScatterDuringFreeSpins = 0;
		}
		
		[Header("Symbols required")]
		public SymbolValue[] _values;			//SYMBOLS
		public int _min;
		public int _max;
		public bool _none;
		public bool _checkInitialBoard;         //will make the condition auto-pass after reel 1.
		public bool _tallSymbol;
		public bool _bigSymbolMatch;
		public bool _allSymbolsMatch;
		
		[Header("Reel Options")]
		public bool _anyReel;
		public bool _thisReel;
		public int[] _reelIds;
		public bool _matchesReelId;         //e.g. for reelDuel - need to be on appropriate reels

		[Header("Logic options")]
		public bool _negate;		//there's a better options for this

		[Header("Misc")] 
		public ReelSpinFreeSpinEnum _freeSpinLogic;
		public ReelSpinWinTypeEnum _winType;
		public bool _willFeatureAnticipate;
		public float _percentChance;
		public int _numSpinsTriggerScatter;
		public int _numSpinsTriggerScatterDuringFreeSpins;
		public bool _cancelSpinBasedOnMidSpinOutcomes;
		public bool _cancelSpinHardcore;
		public string _triggeredMechanic;
		public int _mechanicArg;
		[HideInInspector] public int[] _globalFlags = new int[5];

		public bool MechanicTriggered()
		{
			CustomMechanics customMechanics = null;
			bool mechanicTriggered = false;
			switch(_triggeredMechanic)
			{
				// WildDuel reports the mechanic's own triggered flag; the other cases compute the
				// result from counts.
				case "WildDuel":
					customMechanics = SlotMachine.instance._model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
					break;
				case "BuffaloWildReel":
					CustomBuffaloWilds buffaloWilds = SlotMachine.instance._model.GetCustomMechanics<CustomBuffaloWilds>();
					if (buffaloWilds != null)
					{
						var numWildReels = buffaloWilds.NumWildReels();
						// A non-negative argument asks for an exact count, e.g. 2 means exactly
						// two wild reels; a negative argument asks for at least one.
						if (_mechanicArg >= 0 && numWildReels == _mechanicArg || (_mechanicArg < 0 && numWildReels > 0))
						{
							mechanicTriggered = true;
						}
					}
					break;
				case "BuffaloExtraWild":
					CustomBuffaloWilds buffaloWildsEW = SlotMachine.instance._model.GetCustomMechanics<CustomBuffaloWilds>();
					if (buffaloWildsEW != null)
					{
						var numExtraWilds = buffaloWildsEW.NumExtraWilds();
						if (_mechanicArg >= 0 && numExtraWilds == _mechanicArg || (_mechanicArg < 0 && numExtraWilds > 0))
						{
							mechanicTriggered = true;
						}
					}
					break;
				default:
					// An unknown name, including a null or empty string, logs an error and counts
					// as not triggered.
					Debug.LogError("ReelSpinConditionBlock: Mechanic not found: " + _triggeredMechanic);
					return false;
			}
			
			return customMechanics != null ? customMechanics._triggered : mechanicTriggered;
		}
	}
		
	/// <summary>
	/// Conditions we want to check with (we want all of these to pass - so in the context of itself it is an AND condition)
	/// </summary>
	public ReelSpinCondition[] _conditions;

	/// <summary>
	/// Nested conditions, used for the OR container situation
	/// </summary>
	public ReelSpinConditionBlock[] _nestedConditions;

	[Header("Logic options")]
	public bool _negate;

	/// <summary>
	/// If we want to check a list of conditions as an OR - we can add other blocks that are AND'd together, and set the oR
	/// flag to true to combine them in the result. Should probably just be using containers for this.
	/// </summary>
	public bool _or;
}
