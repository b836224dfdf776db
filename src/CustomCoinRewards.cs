using System.Collections.Generic;

/// <summary>
/// Coin rewards: every _symbol on the board pays _coinsPerSymbol times the bet. The cells are
/// kept in _symbolPositions and the total in _winAmount for the view.
/// </summary>
public class CustomCoinRewards : CustomMechanics
{
	/// <summary>
	/// A board cell by column and row.
	/// </summary>
	public class SymbolPosition
	{
		public int _col;
		public int _row;
	}

	public SymbolValue _symbol = SymbolValue.Hi_Special1;
	public double _coinsPerSymbol = 1;

	public List<SymbolPosition> _symbolPositions { get; private set; }
	public double _winAmount { get; private set; }

	protected override void Init()
	{
		_symbolPositions = new List<SymbolPosition>();
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		_symbolPositions.Clear();
		_winAmount = 0;
		_triggered = false;
		for (int reel = 0; reel < board.Length; reel++)
		{
			for (int row = 0; row < board[reel].Length; row++)
			{
				if (board[reel][row]._symbolValue == _symbol)
				{
					_symbolPositions.Add(new SymbolPosition() { _col = reel, _row = row });
				}
			}
		}
		if (_symbolPositions.Count == 0)
		{
			return;
		}
		_triggered = true;
		_winAmount = _symbolPositions.Count * _coinsPerSymbol * _model._lastBetAmount;
		summary._totalPayout += _winAmount;
	}
}
