/*
 * Does the same jackpot hiding as the other nudge view, but counts jackpots on the reel view's
 * symbols and uses fixed table offsets: rows start at 5 final jackpots and weights at 4 shown. It
 * keeps no public counters or events. RunView plays each reel's full nudge in a single call.
 */
using UnityEngine;
using System.Collections;
using System;

public class JackpotWheelNudgeMechanicView : CustomMechanicsView
{
	[TextArea]
	public string _weightTableText;
	public AnimationCurve _nudgeCurve;
	public float _nudgeAnimTime;
	public float _nudgeInterval;

	/// <summary>
	/// Row i of the table covers i + 5 final jackpots, and weight j covers j + 4 shown at first.
	/// </summary>
	const int _finalsStart = 5;
	const int _initialsStart = 4;

	SlotMachine _slotMachine;
	WeightedItems<int>[] _nudgeWeights;

	int[] _nudgesPerReel = new int[5];
	int[] _nudgeDir = new int[5];

	bool _needsNudge;

	protected override void Init()
	{
		base.Init();
		_slotMachine = SlotMachine.instance;
		ParseTable();
		_slotMachine.OnBeforeSpinReels += OnBeforeSpinReels;
	}

	protected override void Unload()
	{
		base.Unload();
		_slotMachine.OnBeforeSpinReels -= OnBeforeSpinReels;
	}

	private void ParseTable()
	{
		var segmentSplit = _weightTableText.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		_nudgeWeights = new WeightedItems<int>[segmentSplit.Length];
		for (int i = 0; i < segmentSplit.Length; i++)
		{
			var itemSplit = segmentSplit[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);

			_nudgeWeights[i] = new WeightedItems<int>("Final Value " + (i + _finalsStart));

			for (int j = 0; j < itemSplit.Length; j++)
			{
				_nudgeWeights[i].Add(j + _initialsStart, float.Parse(itemSplit[j]));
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
		_nudgeDir = new int[] {1,1,1,1,1};

		int totalJackpots = 0;
		int[] jackpotsOnReel = new int[5];

		ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
		{
			if (symbol._SymbolValue == SymbolValue.Jackpot_Symbol)
			{
				jackpotsOnReel[reelId]++;
				totalJackpots++;
				if (s == 2)
				{
					_nudgeDir[reelId] = -1;
				}
			}
		});

		//don't nudge if we don't have JP's or JP's can't be upgraded
		if (totalJackpots < _finalsStart)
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

		int tableIndex = totalJackpots - _finalsStart;

		// Example: 7 jackpots use row 2; a draw of 5 gives 2 nudges, spread over reels that still
		// have jackpots to spare.
		int selection = _nudgeWeights[tableIndex].GetRandomItem();
		if (selection == totalJackpots) //from view, total Jps - remaining nudges = shown number. no nudging needed if they're equal
		{
			return;
		}

		int numNudges = totalJackpots - selection;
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
				ReelSpinManager.instance.OffsetFinalReelCut(i, _nudgesPerReel[i]*_nudgeDir[i]);
			}
		}

		_needsNudge = true;
	}

	public override IEnumerator RunView()
	{
		for (int i = 0; i < _nudgesPerReel.Length; i++)
		{
			// Every reel is visited in order, including reels with zero nudges, and each visit is
			// followed by the interval wait.
			yield return ReelManagerView.instance.NudgeReel(i, _nudgesPerReel[i]*_nudgeDir[i], _nudgeCurve, _nudgeAnimTime);
			yield return new WaitForSeconds(_nudgeInterval);
		}
	}
}
