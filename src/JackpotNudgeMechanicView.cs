/*
 * Decides before the reels spin how many jackpot symbols to hide, then reveals them afterwards by
 * nudging reels. It counts jackpots on the final board, draws from a weight table how many show at
 * first, and shifts reel stops to hide the rest. RunView then plays one single-step nudge at a
 * time. _totalJackpots and _remainingNudges are public so listeners of OnDidNudge can compute the
 * count now on screen.
 */
using UnityEngine;
using System.Collections;
using System;

public class JackpotNudgeMechanicView : CustomMechanicsView
{
	[TextArea]
	public string _weightTableText;
	public AnimationCurve _nudgeCurve;
	public float _nudgeAnimTime;
	public float _nudgeInterval;
	public FCSoundClip _nudgeSfx;
	public float _finalDelay;
	public int _minToTrigger = 6;
	public int _minInitialShow = 5;

	SlotMachine _slotMachine;
	WeightedItems<int>[] _nudgeWeights;

	int[] _nudgesPerReel = new int[5];
	int[] _nudgeDir = new int[5];

	bool _needsNudge;

	public int _totalJackpots { get; private set; }
	public int _remainingNudges { get; private set; }


	public event Action OnBeforeNudge;
	public event Action OnDidNudge;

	protected override void Init()
	{
		base.Init();
		_slotMachine = SlotMachine.instance;
		ParseTable();
		_slotMachine.OnBeforeSpinReels += OnBeforeSpinReels;
		ReelSpinManager.instance.OnQuickStop += OnQuickStop;
		_totalJackpots = 0;
		_remainingNudges = 0;
	}

	protected override void Unload()
	{
		base.Unload();
		_slotMachine.OnBeforeSpinReels -= OnBeforeSpinReels;
		ReelSpinManager.instance.OnQuickStop -= OnQuickStop;
	}

	private void ParseTable()
	{
		// Each non-empty line is the row for a final count equal to its index plus _minToTrigger.
		// Its tab-separated weights map to initial counts from _minInitialShow up. With the
		// defaults, row 0 covers 6 jackpots and its first weight is for showing 5.
		var segmentSplit = _weightTableText.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		_nudgeWeights = new WeightedItems<int>[segmentSplit.Length];
		for (int i = 0; i < segmentSplit.Length; i++)
		{
			var itemSplit = segmentSplit[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);

			_nudgeWeights[i] = new WeightedItems<int>("Final Value " + (i + _minToTrigger));

			for (int j = 0; j < itemSplit.Length; j++)
			{
				_nudgeWeights[i].Add(j + _minInitialShow, float.Parse(itemSplit[j]));
			}
		}
	}

	public override bool ShouldRun()
	{
		return _needsNudge;
	}

	private void OnBeforeSpinReels()
	{
		_needsNudge = false;
		_nudgesPerReel = new int[5];
		_nudgeDir = new int[] { 1, 1, 1, 1, 1 };

		_totalJackpots = 0;
		int[] jackpotsOnReel = new int[5];

		var thisBoard = _slotMachine._model._symbolCollectionManagerModel._finalBoard;

		for (int r = 0; r < _slotMachine._model._reelsConfig._NumReels; r++)
		{
			for (int s = 0; s < thisBoard[r].Length; s++)
			{
				if (thisBoard[r][s]._symbolValue == SymbolValue.Jackpot_Symbol)
				{
					_totalJackpots++;
					jackpotsOnReel[r]++;

					// A jackpot at row index 2 makes that reel nudge in the negative direction; a
					// reel with three jackpots gets a random direction below.
					if (s == 2)
					{
						_nudgeDir[r] = -1;
					}
				}
			}
		}

		//don't nudge if we don't have JP's or JP's can't be upgraded
		FC.Debug.Log($"JackpotNudgeMechanic found {_totalJackpots} Jackpots");

		if (_totalJackpots < _minToTrigger)
		{
			return;
		}

		for (int i = 0; i < jackpotsOnReel.Length; i++)
		{
			if (jackpotsOnReel[i] == 3) //randomize offsets otherwise 
			{
				_nudgeDir[i] = UnityEngine.Random.value > 0.5f ? 1 : -1;
			}
		}

		// The table needs a row for every total that can occur from _minToTrigger up.
		int tableIndex = _totalJackpots - _minToTrigger;

		int selection = _nudgeWeights[tableIndex].GetRandomItem();
		if (selection == _totalJackpots) //from view, total Jps - remaining nudges = shown number. no nudging needed if they're equal
		{
			return;
		}

		// Example: 8 jackpots with a draw of 6 give 2 nudges, spread over random reels. Each reel
		// takes at most as many nudges as it has jackpots, so the loop can only finish while the
		// nudge count stays within the jackpots found.
		int numNudges = _totalJackpots - selection;
		_remainingNudges = numNudges;
		while (numNudges > 0)
		{
			int reel = UnityEngine.Random.Range(0, 5);
			if (jackpotsOnReel[reel] - _nudgesPerReel[reel] > 0) //if we can add another nudge for this reel, do it
			{
				_nudgesPerReel[reel]++;
				numNudges--;
			}
		}

		for (int i = 0; i < _nudgesPerReel.Length; i++)
		{
			if (_nudgesPerReel[i] > 0)
			{
				// Shifts each reel's final stop by its nudge count in its direction before the
				// reels stop.
				ReelSpinManager.instance.OffsetFinalReelCut(i, _nudgesPerReel[i] * _nudgeDir[i]);
			}
		}

		_needsNudge = true;
	}

	public override IEnumerator RunView()
	{
		// Keeps drawing random reels until one still has nudges pending, so each pass plays
		// exactly one step on one reel.
		while (_remainingNudges > 0)
		{
			int randReel = UnityEngine.Random.Range(0, 5);
			if (_nudgesPerReel[randReel] > 0)
			{
				if (FCSoundClip.IsValid(_nudgeSfx))
				{
					AudioPlayer.instance.PlaySoundEffect(_nudgeSfx);
				}

				if (OnBeforeNudge != null)
				{
					OnBeforeNudge();
				}

				yield return ReelManagerView.instance.NudgeReel(randReel, _nudgeDir[randReel], _nudgeCurve, _nudgeAnimTime);
				// The counters drop before OnDidNudge fires, so listeners read the updated
				// remaining count.
				_remainingNudges--;
				_nudgesPerReel[randReel]--;

				if (OnDidNudge != null)
				{
					OnDidNudge();
				}

				yield return new WaitForSeconds(_nudgeInterval);
			}
		}

		yield return new WaitForSeconds(_finalDelay);
	}

	private void OnQuickStop()
	{
		// After a quick stop, the offsets are applied again using the nudge counts still pending.
		if (_needsNudge)
		{
			for (int i = 0; i < _nudgesPerReel.Length; i++)
			{
				if (_nudgesPerReel[i] > 0)
				{
					ReelSpinManager.instance.OffsetFinalReelCut(i, _nudgesPerReel[i] * _nudgeDir[i]);
				}
			}
		}
	}
}
