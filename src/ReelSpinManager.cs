/*
 * Sets up the reels of each loaded machine, then builds, runs and stops each spin. SetUpForMachine
 * must run first: it sizes the per-reel arrays and subscribes to every reel's block-start event.
 * SetupSpin then builds one timeline of ReelSpinInfo blocks per reel and records random cuts and
 * spin times in the container. Spin hands each ReelController its timeline, its final position and
 * OnReelStopped. Block starts come back through OnSpinInfoStarted to play sounds and spawn
 * effects. The last stop updates the spins-since-scatter counters that CheckScatterSpins reads
 * when later conditions are checked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the presentation of a spin. SetupSpin picks how the reels spin (a forced sequence, the
/// server's, the first spin-doctor entry whose conditions the spin meets, or the default) and
/// builds every reel's timeline; Spin starts the reels, each landing on the model's final board
/// (moved by OffsetFinalReelCut when a nudge follows) and reporting its stop to the slot machine.
/// It also holds the theme's reel spin list with the big win ratios.
/// </summary>
public class ReelSpinManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened manager is the one other code reaches.
	/// </summary>
	public static ReelSpinManager instance;

	/// <summary>
	/// Used when the theme has no reel spin list of its own.
	/// </summary>
	public ReelSpinList _defaultReelSpinList;

	/// <summary>
	/// Spin time of the first reel and how much later every next reel stops, for spins without a
	/// sequence.
	/// </summary>
	public float _baseSpinTime = 1f;
	/// <summary>
	/// In the fallback timeline built by BuildInfos, the defaults give reel 0 a 1 s spin and reel 2
	/// a spin of 1 + 2 × 0.25 = 1.5 s.
	/// </summary>
	public float _reelStopDelay = 0.25f;

	public int _dynamicTuningManagerSimRuns = 1000;
	public int _dynamicTuningManagerSimMin = 1;
	public int _dynamicTuningManagerSimMax = 10;

	/// <summary>
	/// Awake makes sure this is set, creating an empty list when no default is assigned;
	/// SetUpForMachine replaces it with the theme's list or the default.
	/// </summary>
	public ReelSpinList _reelSpinList;

	/// <summary>
	/// Used by the next spin instead of the chosen sequence, then cleared.
	/// </summary>
	public ReelSpinSequence _forcedReelSpinSequence;

	/// <summary>
	/// Indexed by reel; SetupSpin replaces _reelSpinInfos with one timeline per reel, and Spin
	/// hands each reel its entry.
	/// </summary>
	public List<ReelController> _reels = new List<ReelController>();
	public List<ReelSpinInfo>[] _reelSpinInfos = new List<ReelSpinInfo>[0];

	/// <summary>
	/// Taken from the same GameObject and may be null; every use checks it first.
	/// </summary>
	public ReelSpinAudioAssistant _audio { get; private set; }

	/// <summary>
	/// Raised by QuickStop before the reels are forced to their final positions, and only while a
	/// reel is spinning.
	/// </summary>
	public event Action OnQuickStop;
	public event Action OnReelSpinManagerSetUpForMachine;

	/// <summary>
	/// Raised with the reel and its spin time when a spin turns one reel only.
	/// </summary>
	public event Action<int, float> PlaySingleReelRespinAnimation;

	/// <summary>
	/// Holds the per-spin cut list, reel spin times and mid-spin outcomes; SetupSpin resets it at
	/// the start of every spin.
	/// </summary>
	private ReelSpinInfoContainer _container;
	/// <summary>
	/// Nudge offsets per reel that FinalPosition adds to the model's final board positions; zeroed
	/// only when SetupSpin is called with newSpin.
	/// </summary>
	private int[] _finalOffsets = new int[0];
	/// <summary>
	/// Reels that have not yet reported a stop; _isSpinning is true while it is above zero.
	/// </summary>
	private int _reelsSpinning;
	private FullSpinData _spinData;
	/// <summary>
	/// Spins since free spins were last awarded, counted separately outside and during free spins;
	/// updated after the last reel stops and read by CheckScatterSpins.
	/// </summary>
	private int _spinsSinceScatter;
	private int _freeSpinsSinceScatter;
	/// <summary>
	/// Effects spawned per reel by OnSpinInfoStarted; ClearVfx destroys them when the reel starts
	/// spinning and again when it stops.
	/// </summary>
	private List<GameObject>[] _reelVfx = new List<GameObject>[0];

	void Awake()
	{
		instance = this;
		_audio = GetComponent<ReelSpinAudioAssistant>();
		if (_reelSpinList == null)
		{
			_reelSpinList = _defaultReelSpinList != null ? _defaultReelSpinList : ScriptableObject.CreateInstance<ReelSpinList>();
		}
	}

	public bool _isSpinning
	{
		get { return _reelsSpinning > 0; }
	}

	/// <summary>
	/// Takes the reels of a newly loaded machine and its theme's reel spin list.
	/// </summary>
	public void SetUpForMachine(List<ReelController> reels, SlotMachineThemeConfig themeConfig)
	{
		// Unsubscribes from the previous machine's reels so they no longer call OnSpinInfoStarted;
		// reels that are null or already destroyed are skipped.
		for (int i = 0; i < _reels.Count; i++)
		{
			if (_reels[i] != null)
			{
				_reels[i]._onSpinInfoStarted -= OnSpinInfoStarted;
			}
		}

		_reels = reels;
		// Every per-reel array is sized here, and OffsetFinalReelCut and ClearVfx use these
		// lengths as bounds, so this must run before a spin is set up.
		_finalOffsets = new int[reels.Count];
		_reelSpinInfos = new List<ReelSpinInfo>[reels.Count];
		_reelVfx = new List<GameObject>[reels.Count];
		for (int i = 0; i < reels.Count; i++)
		{
			_reelSpinInfos[i] = new List<ReelSpinInfo>();
			_reelVfx[i] = new List<GameObject>();
			reels[i]._onSpinInfoStarted += OnSpinInfoStarted;
		}
		_container = new ReelSpinInfoContainer(reels.Count);

		// The theme's list wins, then the default; when neither is set, the list already held is
		// kept.
		if (themeConfig != null && themeConfig._reelSpinList != null)
		{
			_reelSpinList = themeConfig._reelSpinList;
		}
		else if (_defaultReelSpinList != null)
		{
			_reelSpinList = _defaultReelSpinList;
		}

		// The sound dictionary is built only once the global audio is loaded.
		if (_audio != null && AudioPlayer.instance != null && AudioPlayer.instance._globalAudio != null)
		{
			_audio.SetupSoundDict();
		}

		if (OnReelSpinManagerSetUpForMachine != null)
		{
			OnReelSpinManagerSetUpForMachine();
		}
	}

	public bool HasSpinWithName(string name)
	{
		return _reelSpinList != null && _reelSpinList._spinDoctorList.Exists(e => e != null && e._name == name);
	}

	/// <summary>
	/// A random value from 0 up to 100.
	/// </summary>
	public float GetRandomPercent()
	{
		return UnityEngine.Random.Range(0f, 100f);
	}

	public bool CanQuickStop()
	{
		return _isSpinning;
	}

	/// <summary>
	/// The reel will stop offset strip positions away from its final position (a nudge then
	/// carries it there).
	/// </summary>
	public void OffsetFinalReelCut(int reel, int offset)
	{
		// A reel outside the arrays is ignored without error.
		if (reel < 0 || reel >= _finalOffsets.Length)
		{
			return;
		}
		_finalOffsets[reel] = offset;
		// While the reels turn, the new target goes to the reel at once; otherwise Spin or
		// QuickStop pick it up through FinalPosition.
		if (_isSpinning)
		{
			_reels[reel].SetFinalPosition(FinalPosition(reel));
		}
	}

	private int FinalPosition(int reel)
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		// Reels beyond the model's array start from 0. Example: a last final position of 12 with
		// an offset of -2 makes the reel stop at 10.
		int position = reel < scmm._lastFinalBoardPositions.Length ? scmm._lastFinalBoardPositions[reel] : 0;
		return position + _finalOffsets[reel];
	}

	#region Setup

	/// <summary>
	/// Chooses the sequence of the spin and builds the timeline of every reel. newSpin clears the
	/// offsets left from the previous spin.
	/// </summary>
	public void SetupSpin(bool newSpin, FullSpinData data)
	{
		_spinData = data;
		int numReels = _reels.Count;
		// When newSpin is false, offsets already set by OffsetFinalReelCut survive the rebuild.
		if (newSpin)
		{
			for (int i = 0; i < _finalOffsets.Length; i++)
			{
				_finalOffsets[i] = 0;
			}
		}

		if (_container == null)
		{
			_container = new ReelSpinInfoContainer(numReels);
		}
		_container.Reset(numReels);
		// The cut list is replaced with a fresh one for each spin.
		_container._randomCutInfos = new List<RandomCutInfo>();

		// PickSequence clears the forced sequence as it reads it, so calling SetupSpin again falls
		// back to the normal choice.
		ReelSpinSequence sequence = PickSequence(data);
		if (data != null && sequence != null)
		{
			data._reelSpinType = sequence._type;
		}

		OrderedReels strips = SlotMachine.instance._model._symbolCollectionManagerModel.GetReelsConfig();
		// Mid-spin outcome indexes are taken only when server spins are in use and a current spin
		// exists.
		int[] mid = ServerSpinsManager.UseServerSpins && ServerSpinsManager.GetCurrentSpin() != null ? ServerSpinsManager.GetMidSpinOutcomeIndexes() : null;

		_reelSpinInfos = new List<ReelSpinInfo>[numReels];
		for (int reel = 0; reel < numReels; reel++)
		{
			List<ReelSpinInfo> infos = BuildInfos(sequence, reel, data);
			float time = 0f;
			// Block durations add up to the reel's spin time, and each cut is recorded at the
			// start time of its block. Example: blocks of 0.5 s, 0.8 s (cut) and 0.4 s put the cut
			// at 0.5 s and give the reel 1.7 s.
			for (int i = 0; i < infos.Count; i++)
			{
				if (infos[i]._cut)
				{
					// Without strips, or for a reel beyond them, the length is 1, so the cut is 0;
					// the integer Random.Range excludes its maximum, so a cut falls between 0 and
					// length − 1.
					int length = strips == null || reel >= strips._NumReels ? 1 : Mathf.Max(1, strips.GetStripLength(reel));
					infos[i]._cutPosition = UnityEngine.Random.Range(0, length);
					_container._randomCutInfos.Add(new RandomCutInfo(reel, time, infos[i]._cutPosition));
					_container.AddTimeToCheck(time);
				}
				time += infos[i]._totalTime;
			}
			// Sounds may be extended only after the timeline and its cuts are final.
			if (_audio != null && ReelSpinInfo.sfxDict != null)
			{
				_audio.PotentiallyExtendSounds(infos);
			}
			_container._fullInfoLists[reel] = infos;
			// Guards keep writes inside the container's arrays even when they are shorter than the
			// reel count.
			if (reel < _container._reelSpinTimes.Length)
			{
				_container._reelSpinTimes[reel] = time;
			}
			if (mid != null && reel < mid.Length && reel < _container._midSpinOutcomesSet.Length)
			{
				_container._midSpinOutcomesSet[reel] = mid[reel];
			}
			_reelSpinInfos[reel] = infos;
		}
	}

	private ReelSpinSequence PickSequence(FullSpinData data)
	{
		if (_forcedReelSpinSequence != null)
		{
			ReelSpinSequence forced = _forcedReelSpinSequence;
			_forcedReelSpinSequence = null;
			return forced;
		}

		if (_reelSpinList == null)
		{
			return null;
		}

		// With server spins, the spin-doctor conditions are never evaluated: the server's sequence
		// is used when its index falls inside the list, and the default is used otherwise.
		if (ServerSpinsManager.UseServerSpins)
		{
			ServerSpin spin = ServerSpinsManager.GetCurrentSpin();
			if (spin != null && spin._rsmSpinIndex >= 0 && spin._rsmSpinIndex < _reelSpinList._spinDoctorList.Count)
			{
				return ServerSpinsManager.GetSpinSequence(_reelSpinList);
			}
		}
		else if (data != null)
		{
			// The first entry in list order whose condition blocks all pass wins. Entries with no
			// conditions are skipped, so they are never chosen here.
			for (int i = 0; i < _reelSpinList._spinDoctorList.Count; i++)
			{
				ReelSpinList.SpinDoctorEntry entry = _reelSpinList._spinDoctorList[i];
				if (entry == null || entry._sequence == null || entry._conditions == null || entry._conditions.Length == 0)
				{
					continue;
				}
				bool pass = true;
				for (int c = 0; c < entry._conditions.Length && pass; c++)
				{
					pass = CheckSingleConditionBlock(entry._conditions[c], data);
				}
				if (pass)
				{
					return entry._sequence;
				}
			}
		}

		// Also reached when data is null outside server spins.
		return _reelSpinList._defaultSequence;
	}

	private List<ReelSpinInfo> BuildInfos(ReelSpinSequence sequence, int reel, FullSpinData data)
	{
		List<ReelSpinInfo> infos = new List<ReelSpinInfo>();
		if (sequence != null && sequence._reels != null && sequence._reels.Length > 0)
		{
			// Reels beyond the sequence's last entry reuse that entry and stop later. Example:
			// with 3 entries, reel 4 uses index 2, and 2 × the sequence's _reelStopDelay is added
			// to its first applied block only.
			int index = Mathf.Min(reel, sequence._reels.Length - 1);
			float extra = (reel - index) * sequence._reelStopDelay;
			ReelSpinBlock[] blocks = sequence._reels[index] == null ? null : sequence._reels[index]._blocks;
			for (int b = 0; blocks != null && b < blocks.Length; b++)
			{
				ReelSpinBlock block = blocks[b];
				if (block == null || !BlockApplies(block, data, reel))
				{
					continue;
				}
				// The theme override is used only when it is flagged and set.
				ReelSpinMovementConfiguration movement = block._useThemeSpecificOverride && block._configOverride != null ? block._configOverride : block._movementConfig;
				ReelSpinInfo info = new ReelSpinInfo();
				// Negative block times are clamped to zero.
				info._totalTime = Mathf.Max(0f, block._time + (infos.Count == 0 ? extra : 0f));
				if (movement != null)
				{
					info._movement = movement._movement;
					// A block with movement None moves at zero symbols per second.
					info._symbolsPerSecond = movement._movement == ReelSpinMovement.None ? 0f : movement._symbolsPerSecond;
				}
				if (block._sfx != null)
				{
					info._sfx.AddRange(block._sfx);
					// The sound time is the block's own time, without the extra delay added for
					// reused reels.
					info._sfxTime = block._time;
				}
				if (block._vfxConfigs != null)
				{
					info._vfx.AddRange(block._vfxConfigs);
				}
				info._cut = block.HasCut();
				infos.Add(info);
			}
		}

		// When no sequence is set or no block applies, the reel gets one plain block of
		// _baseSpinTime + reel × _reelStopDelay.
		if (infos.Count == 0)
		{
			infos.Add(new ReelSpinInfo() { _totalTime = _baseSpinTime + reel * _reelStopDelay });
		}
		return infos;
	}

	private bool BlockApplies(ReelSpinBlock block, FullSpinData data, int reel)
	{
		// A block with no conditions, or a setup with no spin data, always applies. Otherwise its
		// conditions are checked against the full board with this reel as reelId, so per-reel
		// conditions look at this reel.
		if (block._conditions == null || data == null)
		{
			return true;
		}
		for (int i = 0; i < block._conditions.Length; i++)
		{
			if (block._conditions[i] != null && !CheckSingleConditionBlock(block._conditions[i], data, null, reel))
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Spinning

	/// <summary>
	/// Starts every reel on its timeline; locked reels stop at once where they are.
	/// </summary>
	public void Spin()
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		// Counts every reel, locked ones included; _isSpinning stays true until each one has
		// reported through OnReelStopped.
		_reelsSpinning = _reels.Count;

		int spinningReel = -1;
		int spinningCount = 0;
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			ClearVfx(reel);
			bool locked = scmm.IsReelLocked(reel);
			// Locked reels, and reels without a built timeline, get an empty timeline.
			List<ReelSpinInfo> infos = locked || reel >= _reelSpinInfos.Length ? new List<ReelSpinInfo>() : _reelSpinInfos[reel];
			if (!locked)
			{
				spinningReel = reel;
				spinningCount++;
			}
			_reels[reel].StartSpin(infos, FinalPosition(reel), OnReelStopped);
		}

		// The single-reel animation fires only when exactly one of several reels turns, and it
		// gets that reel's total time from the container.
		if (spinningCount == 1 && _reels.Count > 1 && PlaySingleReelRespinAnimation != null)
		{
			PlaySingleReelRespinAnimation(spinningReel, _container != null && spinningReel < _container._reelSpinTimes.Length ? _container._reelSpinTimes[spinningReel] : 0f);
		}
	}

	/// <summary>
	/// Stops every reel now on its final position; true when a reel was still spinning.
	/// </summary>
	public bool QuickStop(FullSpinData data)
	{
		if (!_isSpinning)
		{
			return false;
		}

		if (OnQuickStop != null)
		{
			OnQuickStop();
		}

		bool stopped = false;
		for (int reel = 0; reel < _reels.Count; reel++)
		{
			// The final position is refreshed first so that current nudge offsets apply; the
			// non-short-circuit |= makes sure every reel is stopped.
			_reels[reel].SetFinalPosition(FinalPosition(reel));
			stopped |= _reels[reel].QuickStop();
		}
		return stopped;
	}

	private void OnReelStopped(int reel)
	{
		ClearVfx(reel);
		if (_audio != null && _audio._sfxDict != null)
		{
			List<FCSoundClip> clips;
			// Only the first clip is checked for validity before a random clip from the list is
			// played.
			if (_audio._sfxDict.TryGetValue(ReelSpinSFX.NormalReelStop, out clips) && clips != null && clips.Count > 0 && FCSoundClip.IsValid(clips[0]))
			{
				AudioPlayer.instance.PlaySoundEffect(clips[UnityEngine.Random.Range(0, clips.Count)]);
			}
		}

		// The scatter counters are updated before the slot machine hears of the last stop.
		_reelsSpinning--;
		if (_reelsSpinning == 0)
		{
			CountScatterSpins();
		}
		SlotMachine.instance.ReelHasStopped(reel);
	}

	/// <summary>
	/// Called by a reel when one of its timeline blocks starts; each sound id plays one random clip
	/// from its list.
	/// </summary>
	private void OnSpinInfoStarted(int reel, ReelSpinInfo info)
	{
		if (info._sfx != null && ReelSpinInfo.sfxDict != null && AudioPlayer.instance != null)
		{
			for (int i = 0; i < info._sfx.Count; i++)
			{
				List<FCSoundClip> clips;
				if (ReelSpinInfo.sfxDict.TryGetValue(info._sfx[i], out clips) && clips != null && clips.Count > 0)
				{
					FCSoundClip clip = clips[UnityEngine.Random.Range(0, clips.Count)];
					if (FCSoundClip.IsValid(clip))
					{
						AudioPlayer.instance.PlaySoundEffect(clip);
					}
				}
			}
		}

		for (int i = 0; info._vfx != null && i < info._vfx.Count; i++)
		{
			ReelSpinVFXConfiguration vfx = info._vfx[i];
			if (vfx == null || vfx._prefab == null)
			{
				continue;
			}
			GameObject go = Instantiate(vfx._prefab, _reels[reel].transform);
			// Effects with no positive duration stay until ClearVfx removes them.
			if (vfx._duration > 0f)
			{
				Destroy(go, vfx._duration);
			}
			_reelVfx[reel].Add(go);
		}
	}

	private void ClearVfx(int reel)
	{
		// Guards against reels beyond the arrays, for example before SetUpForMachine has run.
		if (reel >= _reelVfx.Length)
		{
			return;
		}
		for (int i = 0; i < _reelVfx[reel].Count; i++)
		{
			if (_reelVfx[reel][i] != null)
			{
				Destroy(_reelVfx[reel][i]);
			}
		}
		// Effects whose timed Destroy has already run are null and are skipped above.
		_reelVfx[reel].Clear();
	}

	private void CountScatterSpins()
	{
		SlotMachineModel model = SlotMachine.instance._model;
		// A spin counts as a scatter when it awarded free spins.
		bool scatter = _spinData != null && _spinData._summary != null && _spinData._summary._freeSpins > 0;
		// Only the counter for the current mode moves. Example: three normal spins without free
		// spins leave _spinsSinceScatter at 3, and a spin that awards free spins resets it to 0.
		if (model._isFreeSpinningOrWonFreeSpins)
		{
			_freeSpinsSinceScatter = scatter ? 0 : _freeSpinsSinceScatter + 1;
		}
		else
		{
			_spinsSinceScatter = scatter ? 0 : _spinsSinceScatter + 1;
		}
	}

	#endregion

	#region Conditions

	/// <summary>
	/// Whether the spin meets the block: all its conditions, combined with its nested blocks (any
	/// of them when _or is set, all of them otherwise), negated when _negate is set. board limits
	/// the symbols looked at (the reels stopped so far); reelId is the reel being decided, -1 for
	/// the whole spin.
	/// </summary>
	public bool CheckSingleConditionBlock(ReelSpinConditionBlock block, FullSpinData data, SymbolSpriteData[][] board = null, int reelId = -1)
	{
		if (block == null)
		{
			return true;
		}

		bool result = true;
		// Conditions are combined with AND, and the loop stops at the first one that fails;
		// without a board argument the spin's full board is used.
		for (int i = 0; block._conditions != null && i < block._conditions.Length && result; i++)
		{
			result = CheckCondition(block._conditions[i], data, board ?? data._board, reelId);
		}

		if (block._nestedConditions != null && block._nestedConditions.Length > 0)
		{
			// With _or set, the block passes when its own conditions pass or any nested block
			// passes. Nested blocks are still evaluated until one passes, so their random rolls
			// still happen.
			if (block._or)
			{
				bool any = false;
				for (int i = 0; i < block._nestedConditions.Length && !any; i++)
				{
					any = CheckSingleConditionBlock(block._nestedConditions[i], data, board, reelId);
				}
				result = result || any;
			}
			else
			{
				// Without _or, nested blocks are evaluated only while everything so far has
				// passed.
				for (int i = 0; i < block._nestedConditions.Length && result; i++)
				{
					result = CheckSingleConditionBlock(block._nestedConditions[i], data, board, reelId);
				}
			}
		}

		return block._negate ? !result : result;
	}

	private bool CheckCondition(ReelSpinConditionBlock.ReelSpinCondition condition, FullSpinData data, SymbolSpriteData[][] board, int reelId)
	{
		if (condition == null)
		{
			return true;
		}
		// Short-circuited, so later checks are skipped once one fails.
		bool result = CheckSymbols(condition, board, reelId)
			&& CheckFreeSpins(condition, data)
			&& CheckWin(condition, data)
			&& CheckScatterSpins(condition);

		// The roll happens only for spins that pass everything else. Example: a chance of 25
		// passes when the roll is below 25, about a quarter of qualifying spins; a chance of 0 or
		// less means no roll.
		if (result && condition._percentChance > 0f)
		{
			result = GetRandomPercent() < condition._percentChance;
		}
		if (result && !string.IsNullOrEmpty(condition._triggeredMechanic))
		{
			result = condition.MechanicTriggered();
		}
		// The negation applies after everything, the roll and the mechanic check included.
		return condition._negate ? !result : result;
	}

	private bool CheckSymbols(ReelSpinConditionBlock.ReelSpinCondition condition, SymbolSpriteData[][] board, int reelId)
	{
		bool hasValues = condition._values != null && condition._values.Length > 0;
		if (!hasValues || board == null)
		{
			return true;
		}
		// Conditions on the initial board pass for every reel after the first, so symbols are
		// checked only for reel 0 or for the whole spin.
		if (condition._checkInitialBoard && reelId > 0)
		{
			return true;
		}
		// A big-symbol match condition never passes here.
		if (condition._bigSymbolMatch)
		{
			return false;
		}

		List<int> reels = new List<int>();
		// The reel being decided comes first, then the listed reel ids, then every reel of the
		// board.
		if ((condition._thisReel || condition._matchesReelId) && reelId >= 0)
		{
			reels.Add(reelId);
		}
		else if (condition._reelIds != null && condition._reelIds.Length > 0)
		{
			reels.AddRange(condition._reelIds);
		}
		else
		{
			for (int r = 0; r < board.Length; r++)
			{
				reels.Add(r);
			}
		}

		int total = 0;
		bool anyReelMatches = false;
		bool allMatch = true;
		for (int i = 0; i < reels.Count; i++)
		{
			int r = reels[i];
			if (r < 0 || r >= board.Length)
			{
				continue;
			}
			int count = 0;
			for (int row = 0; row < board[r].Length; row++)
			{
				SymbolSpriteData cell = board[r][row];
				// A cell matches when its symbol is in _values and, for tall-symbol conditions,
				// its height is above 1.
				bool match = cell != null && Array.IndexOf(condition._values, cell._symbolValue) >= 0 && (!condition._tallSymbol || cell._tallSymbolHeight > 1);
				if (match)
				{
					count++;
				}
				else
				{
					// A single non-matching cell in any selected reel fails _allSymbolsMatch.
					allMatch = false;
				}
			}
			total += count;
			anyReelMatches |= InRange(count, condition);
		}

		// _none requires no matching cell anywhere in the selected reels and ignores min and max.
		if (condition._none)
		{
			return total == 0;
		}
		if (condition._allSymbolsMatch && !allMatch)
		{
			return false;
		}
		// Example: values {7}, min 2, no max, and three reels holding 1, 0 and 1 matches. The
		// total of 2 passes, but with _anyReel no single reel reaches 2, so the condition fails.
		return condition._anyReel ? anyReelMatches : InRange(total, condition);
	}

	private static bool InRange(int count, ReelSpinConditionBlock.ReelSpinCondition condition)
	{
		// A min below 1 becomes 1, so a count of zero is never in range; a max of 0 or less sets
		// no upper bound.
		int min = Mathf.Max(1, condition._min);
		return count >= min && (condition._max <= 0 || count <= condition._max);
	}

	private bool CheckFreeSpins(ReelSpinConditionBlock.ReelSpinCondition condition, FullSpinData data)
	{
		SlotMachine sm = SlotMachine.instance;
		SpinResultSummary summary = data == null ? null : data._summary;
		switch (condition._freeSpinLogic)
		{
			case ReelSpinFreeSpinEnum.FreeSpinning:
				return sm._model._isFreeSpinningOrWonFreeSpins;
			case ReelSpinFreeSpinEnum.NotFreeSpinning:
				return !sm._model._isFreeSpinningOrWonFreeSpins;
			case ReelSpinFreeSpinEnum.WonFreeSpins:
				// A spin "won" free spins when it awards them outside free spins, and "won more"
				// when it awards them during free spins; any other setting passes.
				return summary != null && summary._freeSpins > 0 && !sm._model._isFreeSpinningOrWonFreeSpins;
			case ReelSpinFreeSpinEnum.WonMoreFreeSpins:
				return summary != null && summary._freeSpins > 0 && sm._model._isFreeSpinningOrWonFreeSpins;
		}
		return true;
	}

	private bool CheckWin(ReelSpinConditionBlock.ReelSpinCondition condition, FullSpinData data)
	{
		if (condition._winType == ReelSpinWinTypeEnum.DontCare)
		{
			return true;
		}
		// Once a win type is set, the condition fails when there is no summary.
		if (data == null || data._summary == null)
		{
			return false;
		}
		SpinResultSummary summary = data._summary;
		switch (condition._winType)
		{
			case ReelSpinWinTypeEnum.Win:
				return summary._totalPayout > 0;
			case ReelSpinWinTypeEnum.DontWin:
				return summary._totalPayout <= 0;
			case ReelSpinWinTypeEnum.TwoOfAKind:
				return data.WonXInARow(2, true);
			case ReelSpinWinTypeEnum.ThreeOfAKind:
				return data.WonXInARow(3, true);
			case ReelSpinWinTypeEnum.FourOfAKind:
				return data.WonXInARow(4, true);
			case ReelSpinWinTypeEnum.FiveOfAKind:
				return data.WonXInARow(5, true);
			case ReelSpinWinTypeEnum.WinWithSymbol:
				// Only the first value is used as the symbol.
				return condition._values != null && condition._values.Length > 0 && data.WonWithSymbol(condition._values[0]);
			case ReelSpinWinTypeEnum.WonBonusGame:
				return summary._minigamePlays > 0;
			case ReelSpinWinTypeEnum.WonFeature:
				return summary.WonAnyFeature();
			case ReelSpinWinTypeEnum.BigWin:
				SlotMachineModel model = SlotMachine.instance._model;
				double bet = model._lastBetAmount;
				// Compares payout divided by the last bet with the theme's big win amount for
				// index 0, and a zero bet fails. Example: a bet of 2 and a payout of 50 give 25,
				// which passes when that amount is at most 25.
				return bet > 0 && summary._totalPayout / bet >= model._themeConfig.GetBigWinAmount(0);
		}
		return true;
	}

	private bool CheckScatterSpins(ReelSpinConditionBlock.ReelSpinCondition condition)
	{
		bool freeSpinning = SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins;
		// The threshold follows the current mode, and 0 or less disables it. Example: with a
		// threshold of 10, 9 spins since the last scatter fail and 10 pass.
		int needed = freeSpinning ? condition._numSpinsTriggerScatterDuringFreeSpins : condition._numSpinsTriggerScatter;
		if (needed <= 0)
		{
			return true;
		}
		return (freeSpinning ? _freeSpinsSinceScatter : _spinsSinceScatter) >= needed;
	}

	#endregion
}
