using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lock-and-respin: when at least _minSymbolsToTrigger of _symbol land, one of them on
/// _startReel, those cells lock and the machine respins (special spins). Every respin that lands
/// new symbols locks them too and resets the count to _numRespins; the round ends when the count
/// runs out or every cell is locked.
/// </summary>
public class CustomRespins : CustomMechanics
{
	public SymbolValue _symbol = SymbolValue.Hi_Special1;

	/// <summary>
	/// Art shown on locked cells while their lock animation plays on top.
	/// </summary>
	public Symbol _replacementSymbol;

	public int _startReel;
	public int _minSymbolsToTrigger = 3;
	public int _numRespins = 3;

	public bool _active { get; private set; }
	public bool _activeLastSpin { get; private set; }
	public bool _startedRespins { get; private set; }
	public bool _endedRespins { get; private set; }

	public List<SymbolPosition> _lockedPositions { get; private set; }

	private int _respinsLeft;

	protected override void Init()
	{
		_lockedPositions = new List<SymbolPosition>();
		_model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration += OnAfterBoardGeneration;
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
		_model._symbolCollectionManagerModel.OnAfterBoardGeneration -= OnAfterBoardGeneration;
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	public void SetSymbol(SymbolValue symbol)
	{
		_symbol = symbol;
	}

	public bool ContainsLockedPosition(SymbolPosition position)
	{
		return _lockedPositions.Contains(position);
	}

	private void OnBeforeFinalBoardGeneration()
	{
		_activeLastSpin = _active;
		_triggered = false;
		if (_endedRespins)
		{
			_active = false;
			_endedRespins = false;
			_startedRespins = false;
			_lockedPositions.Clear();
		}
		else if (_active)
		{
			_startedRespins = true;
		}
	}

	private void OnAfterBoardGeneration(SlotMachineModel.SpinType spinType, SymbolSpriteData[][] board, BoardGenerationPhase phase)
	{
		if (!_active)
		{
			return;
		}
		// Locked cells keep their symbol through the respins.
		for (int i = 0; i < _lockedPositions.Count; i++)
		{
			SymbolPosition pos = _lockedPositions[i];
			if (pos._reel < board.Length && pos._position < board[pos._reel].Length)
			{
				board[pos._reel][pos._position] = _model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_symbol);
			}
		}
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		List<SymbolPosition> positions = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board);

		if (!_active)
		{
			bool onStartReel = positions.Exists(p => p._reel == _startReel);
			if (positions.Count >= _minSymbolsToTrigger && onStartReel)
			{
				_active = true;
				_triggered = true;
				_startedRespins = false;
				_endedRespins = false;
				_lockedPositions.Clear();
				_lockedPositions.AddRange(positions);
				_respinsLeft = _numRespins;
				summary._specialSpins = 1;
			}
			return;
		}

		bool landed = false;
		for (int i = 0; i < positions.Count; i++)
		{
			if (!ContainsLockedPosition(positions[i]))
			{
				_lockedPositions.Add(positions[i]);
				landed = true;
			}
		}
		_respinsLeft = landed ? _numRespins : _respinsLeft - 1;

		int cells = 0;
		for (int reel = 0; reel < board.Length; reel++)
		{
			cells += board[reel].Length;
		}

		if (_respinsLeft > 0 && _lockedPositions.Count < cells)
		{
			summary._specialSpins = 1;
		}
		else
		{
			_endedRespins = true;
		}
	}
}
