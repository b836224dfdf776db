using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hold-and-spin with jackpot symbols: when at least _triggerCount Jackpot_Symbol land (or when
/// another feature asked for bonus respin reels), every other cell becomes a single-symbol reel
/// that respins. The round is drawn when it triggers: _respinResults holds how many cells land a
/// jackpot symbol on each respin, _respinPositions the cells in landing order and
/// _respinReelStripPositions where the cells that never land stop on the last respin. A respin
/// without landings uses up one of _numRespins, a landing resets the count, and filling every
/// cell wins the grand prize. Every jackpot symbol carries a prize (GetJpSymbolData) and the
/// whole round pays with the spin that triggered it.
/// </summary>
public class CustomSingleSymbolReelJackpotRespins : SingleSymbolReelRespinsBase
{
	public enum JpSymbolPrizeType
	{
		CoinValue,
		Mini,
		Minor,
		Major,
		Grand,
	}

	[Serializable]
	public class PrizeWeight
	{
		public JpSymbolPrizeType _prizeType;
		public double _multiplier = 1;
		public double _weight = 1;
	}

	/// <summary>
	/// The prize on one jackpot symbol: a multiple of the bet, times a multiplier (1 when none;
	/// _multiplierIndex is then -1).
	/// </summary>
	public class JackpotSymbolData
	{
		public JpSymbolPrizeType _prizeType;
		public double _baseMultiplier;
		public int _multiplier = 1;
		public int _multiplierIndex = -1;

		public double GetBaseValue(double bet)
		{
			return _baseMultiplier * bet;
		}

		public double GetPrizeValue(double bet)
		{
			return GetBaseValue(bet) * _multiplier;
		}
	}

	public int _triggerCount = 6;
	public int _numRespins = 3;

	[Range(0f, 1f)]
	public float _landChance = 0.1f;

	public PrizeWeight[] _prizes = new PrizeWeight[0];

	/// <summary>
	/// Paid, times the bet, when every cell holds a jackpot symbol (on top of what the grand
	/// jackpot banner pays).
	/// </summary>
	public double _fullBoardMultiplier;

	public List<int> _respinResults { get; private set; }
	public List<SymbolPosition> _respinPositions { get; private set; }
	public Dictionary<SymbolPosition, int> _respinReelStripPositions { get; private set; }

	private Dictionary<int, JackpotSymbolData> _jpData = new Dictionary<int, JackpotSymbolData>();

	protected override void Init()
	{
		Clear();
		_jpData.Clear();
		_model.OnBeforeFinalBoardGeneration += OnBeforeFinalBoardGeneration;
		_model.OnPostProcessSpinResults += OnPostProcessSpinResults;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= OnBeforeFinalBoardGeneration;
		_model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
	}

	private void Clear()
	{
		_triggered = false;
		_respinResults = new List<int>();
		_respinPositions = new List<SymbolPosition>();
		_respinReelStripPositions = new Dictionary<SymbolPosition, int>();
	}

	private void OnBeforeFinalBoardGeneration()
	{
		Clear();
		_usedBonusReels = false;
		_jpData.Clear();
	}

	/// <summary>
	/// The prize of the jackpot symbol on the cell; a cell seen for the first time gets one drawn.
	/// </summary>
	public JackpotSymbolData GetJpSymbolData(int reel, int pos)
	{
		int key = SymbolPosition.GetUniqueIntBoardPosition(reel, pos);
		JackpotSymbolData data;
		if (!_jpData.TryGetValue(key, out data))
		{
			data = CreateJpSymbolData();
			_jpData.Add(key, data);
		}
		return data;
	}

	protected virtual JackpotSymbolData CreateJpSymbolData()
	{
		JackpotSymbolData data = new JackpotSymbolData();
		double total = 0;
		for (int i = 0; i < _prizes.Length; i++)
		{
			total += Math.Max(0, _prizes[i]._weight);
		}
		if (total <= 0)
		{
			data._prizeType = JpSymbolPrizeType.CoinValue;
			data._baseMultiplier = 1;
			return data;
		}
		double pick = UnityEngine.Random.value * total;
		PrizeWeight chosen = _prizes[_prizes.Length - 1];
		for (int i = 0; i < _prizes.Length; i++)
		{
			pick -= Math.Max(0, _prizes[i]._weight);
			if (pick < 0)
			{
				chosen = _prizes[i];
				break;
			}
		}
		data._prizeType = chosen._prizeType;
		data._baseMultiplier = chosen._multiplier;
		return data;
	}

	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary, SymbolSpriteData[][] board)
	{
		List<SymbolPosition> jackpots = SlotMachineSpinResolverModel.GetSymbolPositions(SymbolValue.Jackpot_Symbol, board);
		bool bonus = _useBonusRespinReels;
		if (!bonus && jackpots.Count < _triggerCount)
		{
			return;
		}

		// A server spin's round is drawn from the seed it carries (field 8), as the server drew it.
		if (ServerSpinsManager.UseServerSpins && ServerSpinsManager.GetCurrentSpin() != null)
		{
			UnityEngine.Random.InitState(ServerSpinsManager.GetCurrentSpin()._newlyLockedReel);
			_jpData.Clear();
		}
		_useBonusRespinReels = false;
		_usedBonusReels = bonus;
		_triggered = true;
		summary.SetMechanicData("LIGHTNING_LINK_RESPINS", true);
		if (bonus)
			summary.SetMechanicData("ALT_WIN_RATIO", true);

		// With bonus reels every cell spins; otherwise the jackpot symbols on the board stay.
		List<SymbolPosition> held = bonus ? new List<SymbolPosition>() : jackpots;
		List<SymbolPosition> open = new List<SymbolPosition>();
		for (int reel = 0; reel < board.Length; reel++)
		{
			for (int row = 0; row < board[reel].Length; row++)
			{
				SymbolPosition cell = new SymbolPosition(reel, row);
				if (!held.Contains(cell))
				{
					open.Add(cell);
				}
			}
		}

		for (int i = open.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			SymbolPosition swap = open[i];
			open[i] = open[j];
			open[j] = swap;
		}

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
			for (int i = 0; i < lands; i++)
			{
				SymbolPosition cell = open[next++];
				_respinPositions.Add(cell);
				held.Add(cell);
			}
			_respinResults.Add(lands);
			respinsLeft = lands > 0 ? _numRespins : respinsLeft - 1;
		}

		// The cells that never land stop on the strip where no jackpot symbol shows.
		OrderedReels strips = _model._symbolCollectionManagerModel.GetNamedReels(bonus ? SlotMachineSpinResolverModel.NamedReelsType.special_reel_3 : SlotMachineSpinResolverModel.NamedReelsType.special_reel_2);
		List<int> blanks = new List<int>();
		if (strips != null && strips._NumReels > 0)
		{
			for (int pos = 0; pos < strips.GetStripLength(0); pos++)
			{
				if (strips.GetSymbol(0, pos) != SymbolValue.Jackpot_Symbol)
				{
					blanks.Add(pos);
				}
			}
		}
		for (int i = next; i < open.Count; i++)
		{
			_respinReelStripPositions[open[i]] = blanks.Count > 0 ? blanks[UnityEngine.Random.Range(0, blanks.Count)] : 0;
		}

		double bet = _model._lastBetAmount;
		double payout = 0;
		for (int i = 0; i < held.Count; i++)
		{
			payout += GetJpSymbolData(held[i]._reel, held[i]._position).GetPrizeValue(bet);
		}
		if (next >= open.Count)
		{
			summary.SetMechanicData("DP_JACKPOT", true);
			payout += _fullBoardMultiplier * bet;
		}
		summary._totalPayout += payout;
	}
}
