using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Insta-pay respins: when at least _triggerCount of _symbol land (one fewer is enough at bets
/// from _respinAssistBetThreshold, the missing one is added), every other cell respins on its
/// own. The whole round is drawn when it triggers: _respinResults holds how many cells land the
/// symbol on each respin, _respinPositions the cells in landing order, and _jackpotResults /
/// _jackpotPositions the jackpots among them, which pay their multiplier times the bet at once.
/// A respin that lands nothing uses up one of _numRespins; a landing resets the count.
/// </summary>
public class CustomInstaPayRespins : CustomMechanics
{
	public enum InstaPayJackpotTypes
	{
		Mini,
		Minor,
		Major,
		Grand,
	}

	[Serializable]
	public class JackpotInfo
	{
		public InstaPayJackpotTypes _type;
		public double _multiplier;
		public double _weight = 1;
	}

	/// <summary>
	/// The column that always expands into a full-reel symbol when respins start.
	/// </summary>
	public readonly int FULL_REEL_INDEX = 0;

	public SymbolValue _symbol = SymbolValue.Hi_Special1;
	public int _triggerCount = 6;
	public int _numRespins = 3;

	[Range(0f, 1f)]
	public float _landChance = 0.15f;

	[Range(0f, 1f)]
	public float _jackpotChance = 0.1f;

	public double _respinAssistBetThreshold;

	public JackpotInfo[] _jackpots = new JackpotInfo[0];

	public List<int> _respinResults { get; private set; }
	public List<List<InstaPayJackpotTypes>> _jackpotResults { get; private set; }
	public List<SymbolPosition> _respinPositions { get; private set; }
	public List<SymbolPosition> _jackpotPositions { get; private set; }

	/// <summary>
	/// The cell that was one short of triggering and is turned into the symbol; null when the
	/// round needed no help.
	/// </summary>
	public SymbolPosition _nonRespinSymbol { get; private set; }

	protected override void Init()
	{
		Clear();
		_model.OnBeforeFinalBoardGeneration += Clear;
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= Clear;
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	private void Clear()
	{
		_triggered = false;
		_respinResults = new List<int>();
		_jackpotResults = new List<List<InstaPayJackpotTypes>>();
		_respinPositions = new List<SymbolPosition>();
		_jackpotPositions = new List<SymbolPosition>();
		_nonRespinSymbol = null;
	}

	public double GetJackpotSymbolValue(InstaPayJackpotTypes type)
	{
		for (int i = 0; i < _jackpots.Length; i++)
		{
			if (_jackpots[i]._type == type)
			{
				return _jackpots[i]._multiplier;
			}
		}
		return 0;
	}

	/// <summary>
	/// A jackpot type drawn by weight, shown on symbols that carry no jackpot this spin.
	/// </summary>
	public InstaPayJackpotTypes GetShowJackpotSymbol()
	{
		return DrawJackpot();
	}

	private InstaPayJackpotTypes DrawJackpot()
	{
		double total = 0;
		for (int i = 0; i < _jackpots.Length; i++)
		{
			total += Math.Max(0, _jackpots[i]._weight);
		}
		if (total <= 0)
		{
			return InstaPayJackpotTypes.Mini;
		}
		double pick = UnityEngine.Random.value * total;
		for (int i = 0; i < _jackpots.Length; i++)
		{
			pick -= Math.Max(0, _jackpots[i]._weight);
			if (pick < 0)
			{
				return _jackpots[i]._type;
			}
		}
		return _jackpots[_jackpots.Length - 1]._type;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		List<SymbolPosition> landed = SlotMachineSpinResolverModel.GetSymbolPositions(_symbol, board);
		List<SymbolPosition> open = new List<SymbolPosition>();
		for (int reel = 0; reel < board.Length; reel++)
		{
			for (int row = 0; row < board[reel].Length; row++)
			{
				if (board[reel][row]._symbolValue != _symbol)
				{
					open.Add(new SymbolPosition(reel, row));
				}
			}
		}

		int count = landed.Count;
		bool assist = count == _triggerCount - 1 && _respinAssistBetThreshold > 0 && _model._lastBetAmount >= _respinAssistBetThreshold && open.Count > 0;
		if (count < _triggerCount && !assist)
		{
			return;
		}
		// A server spin's round is drawn from the seed it carries (field 8), as the server drew it.
		if (ServerSpinsManager.UseServerSpins && ServerSpinsManager.GetCurrentSpin() != null)
		{
			UnityEngine.Random.InitState(ServerSpinsManager.GetCurrentSpin()._newlyLockedReel);
		}
		if (count < _triggerCount)
		{
			int pick = UnityEngine.Random.Range(0, open.Count);
			_nonRespinSymbol = open[pick];
			open.RemoveAt(pick);
		}

		_triggered = true;

		// The landing order is a shuffle of the open cells; each respin takes its landings from
		// the front.
		for (int i = open.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			SymbolPosition swap = open[i];
			open[i] = open[j];
			open[j] = swap;
		}

		double payout = 0;
		int respinsLeft = _numRespins;
		int next = 0;
		while (respinsLeft > 0 && next < open.Count)
		{
			int lands = 0;
			for (int i = next; i < open.Count; i++)
			{
				if (UnityEngine.Random.value < _landChance)
				{
					lands++;
				}
			}

			List<InstaPayJackpotTypes> jackpots = new List<InstaPayJackpotTypes>();
			for (int i = 0; i < lands; i++)
			{
				SymbolPosition cell = open[next++];
				_respinPositions.Add(cell);
				if (_jackpots.Length > 0 && UnityEngine.Random.value < _jackpotChance)
				{
					InstaPayJackpotTypes type = DrawJackpot();
					jackpots.Add(type);
					_jackpotPositions.Add(cell);
					payout += GetJackpotSymbolValue(type);
				}
			}

			_respinResults.Add(lands);
			_jackpotResults.Add(jackpots);
			respinsLeft = lands > 0 ? _numRespins : respinsLeft - 1;
		}

		if (payout > 0)
		{
			summary._totalPayout += payout * _model._lastBetAmount;
		}
	}
}
