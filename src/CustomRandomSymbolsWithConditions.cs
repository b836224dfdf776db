/*
 * Decides whether every configured trigger symbol fills at least one whole reel, using a separate
 * symbol list during free spins, and then scatters a random number of copies of the random symbol
 * over other visible positions. Covered reel indices collect in _fullReels, which InitResults and
 * FindTriggeringSymbols reset to an empty list and CheckIfTriggered appends to. Each placement is
 * recorded in _changedSymbols with the original and the new value, and that record also stops a
 * position from being replaced twice.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Places random symbols in positions of other symbols when the required symbols cover whole reels
/// </summary>
public class CustomRandomSymbolsWithConditions : CustomRandomSymbols
{
    [SerializeField]
	private IntRange _randomSymbolCount = new IntRange(4, 7);
	[SerializeField] private TriggeringSymbols _triggerSymbols;
	[SerializeField] private TriggeringSymbols _triggerSymbolsFS;

	public List<int> _fullReels { get; private set; }

	protected override void Init()
	{
		base.Init();

		
	}

	public override void Unload()
	{
		base.Unload();
		
	}

	/// <summary>
	/// Returns true only if each symbol in the active list covers some reel, and an empty list
	/// gives true. Unlike FindTriggeringSymbols it appends every covered reel. For symbols [A, B],
	/// where A covers reels 1 and 3 and B covers none, it adds 1 and 3 and then returns false.
	/// </summary>
	protected override bool CheckIfTriggered(SymbolSpriteData[][] board)
	{
		var reelSymbols = _model._isFreeSpinningOrWonFreeSpins ? _triggerSymbolsFS : _triggerSymbols;

		bool result = true;

		foreach (SymbolValue symbolValue in reelSymbols._symbols)
		{
			bool newResult = false;
		
			for (int reel = 0; reel < _model._reelsConfig._NumReels; reel++)
			{
				if (SymbolCollectionManagerModel.BoardReelIsCoveredWithSymbol(board, reel, symbolValue))
				{
					newResult = true;
					_fullReels.Add(reel);
				}
			}

			if (!newResult)
			{
				result = false;
				break;
			}
		}

		return result;
	}

	/// <summary>
	/// Get reels with required symbols on whole reel
	/// </summary>
	protected override void FindTriggeringSymbols(SymbolSpriteData[][] board)
	{
		_fullReels = new List<int>();

		var reelSymbols = _model._isFreeSpinningOrWonFreeSpins ? _triggerSymbolsFS : _triggerSymbols;

		foreach (SymbolValue symbolValue in reelSymbols._symbols)
		{
			for (int reel = 0; reel < _model._reelsConfig._NumReels; reel++)
			{
				if (SymbolCollectionManagerModel.BoardReelIsCoveredWithSymbol(board, reel, symbolValue))
				{
					_fullReels.Add(reel);
					break;
				}
			}
		}
	}

	protected override void InitResults()
	{
		base.InitResults();

		_fullReels = new List<int>();
	}


    protected override void PlaceRandomSymbols(SymbolSpriteData[][] board)
    {
		// The count is drawn once when the loop starts. Each symbol then gets up to 100 rejected
		// positions before it is skipped, so fewer symbols than drawn may land.
		for (int x = _randomSymbolCount.GetRandomValue(true), i = 0; i < x; i++)
		{
			bool success = false;
			int tries = 0;
			while (!success)
			{
				int randomReel = NextRandomInRange(0, _model._reelsConfig._NumReels);
				int randomReelSymbol = NextRandomInRange(0, _model._reelsConfig._Reels[randomReel]._NumSymbolsVisible);

				var sd = board[randomReel][randomReelSymbol];
				var origSym = sd._symbolValue;

				if (SymbolCanBeReplaced(origSym, randomReel, randomReelSymbol))
				{
					_changedSymbols[randomReel][randomReelSymbol] = new ChangedSymbol(origSym, _randomSymbol);
					sd._symbolValue = _randomSymbol;
					sd._useCustomAnimationForSprite = false;
					success = true;
				}
				else
				{
					tries++;
					if (tries >= 100)
					{
						if (!SlotMachine.instance._simulatorRunning)
						{
							ZENLANIX.Debug.LogError("Couldn't find good position to place random symbol.");
						}
						break;
					}
				}
			}
		}
    }
	
    private bool SymbolCanBeReplaced(SymbolValue sv, int reel, int pos)
    {
	    return sv != _randomSymbol
	           && sv != SymbolValue.Hi_Scatter
	           && sv != SymbolValue.Hi_Wild
	           && sv != SymbolValue.Low1
	           && sv != SymbolValue.Low2
	           && _changedSymbols[reel][pos] == null;
    }

	[Serializable]
	public class TriggeringSymbols
	{
		public List<SymbolValue> _symbols = new List<SymbolValue>();
	}
}
