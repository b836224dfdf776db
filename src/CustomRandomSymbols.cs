using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts a random symbol on cells of the board after it is generated. Subclasses decide when it
/// triggers and where the symbols go; by default it triggers with _triggerChance and places
/// between _minSymbols and _maxSymbols on cells that hold other symbols. With server spins the
/// server's changed cells are used instead. Every replaced cell is kept in _changedSymbols
/// ([reel][row], null when unchanged) for the views.
/// </summary>
public class CustomRandomSymbols : CustomMechanics
{
	public SymbolValue _randomSymbol = SymbolValue.Hi_Wild;

	[Range(0f, 1f)]
	public float _triggerChance = 0.1f;

	public int _minSymbols = 1;
	public int _maxSymbols = 3;

	public ChangedSymbol[][] _changedSymbols { get; private set; }

	protected override void Init()
	{
		InitResults();
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
	}

	public override void Unload()
	{
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
	}

	/// <summary>
	/// Clears the results of the previous spin.
	/// </summary>
	protected virtual void InitResults()
	{
		_triggered = false;
		ReelsConfig reels = _model._reelsConfig;
		int numReels = reels == null ? 0 : reels._NumReels;
		_changedSymbols = new ChangedSymbol[numReels][];
		for (int reel = 0; reel < numReels; reel++)
		{
			_changedSymbols[reel] = new ChangedSymbol[reels._Reels[reel]._NumSymbolsVisible];
		}
	}

	private void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
	{
		if (phase != BoardGenerationPhase.Final)
		{
			return;
		}

		InitResults();

		if (ServerSpinsManager.UseServerSpins)
		{
			ServerSpin spin = ServerSpinsManager.GetCurrentSpin();
			if (spin != null && spin._changedSymbols != null && spin._changedSymbols.Length > 0)
			{
				for (int i = 0; i < spin._changedSymbols.Length; i++)
				{
					SymbolPosition pos = spin._changedSymbols[i];
					ChangeSymbol(board, pos._reel, pos._position);
				}
				_triggered = true;
			}
			return;
		}

		if (CheckIfTriggered(board))
		{
			_triggered = true;
			FindTriggeringSymbols(board);
			PlaceRandomSymbols(board);
		}
	}

	protected virtual bool CheckIfTriggered(SymbolSpriteData[][] board)
	{
		return Random.value < _triggerChance;
	}

	/// <summary>
	/// Finds what made the mechanic trigger, for the subclasses that need it.
	/// </summary>
	protected virtual void FindTriggeringSymbols(SymbolSpriteData[][] board)
	{
	}

	protected virtual void PlaceRandomSymbols(SymbolSpriteData[][] board)
	{
		List<SymbolPosition> candidates = new List<SymbolPosition>();
		for (int reel = 0; reel < board.Length; reel++)
		{
			for (int row = 0; row < board[reel].Length; row++)
			{
				SymbolValue value = board[reel][row]._symbolValue;
				if (value != _randomSymbol && value != SymbolValue.Hi_Scatter && value != SymbolValue.Hi_Bonus)
				{
					candidates.Add(new SymbolPosition(reel, row));
				}
			}
		}

		int count = Mathf.Min(candidates.Count, NextRandomInRange(_minSymbols, _maxSymbols + 1));
		for (int i = 0; i < count; i++)
		{
			int pick = NextRandomInRange(i, candidates.Count);
			SymbolPosition pos = candidates[pick];
			candidates[pick] = candidates[i];
			candidates[i] = pos;
			ChangeSymbol(board, pos._reel, pos._position);
		}
	}

	private void ChangeSymbol(SymbolSpriteData[][] board, int reel, int row)
	{
		if (reel < 0 || reel >= board.Length || row < 0 || row >= board[reel].Length)
		{
			return;
		}
		SymbolSpriteData cell = board[reel][row];
		_changedSymbols[reel][row] = new ChangedSymbol(cell._symbolValue, _randomSymbol);
		cell._symbolValue = _randomSymbol;
		cell._useCustomAnimationForSprite = false;
	}

	/// <summary>
	/// A random number from min up to but not including max.
	/// </summary>
	protected int NextRandomInRange(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		return Random.Range(min, max);
	}
}
