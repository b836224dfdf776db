using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds the board of every spin. It keeps the reel strip sets of the theme, picks the stop
/// position of every reel (from the server spin, or at random), reads the visible symbols into
/// _finalBoard and lets the mechanics change the board through OnAfterBoardGeneration. It also
/// carries the forced outcomes (debug forced wins, dynamic tuning) and the locked reels, which
/// keep their stop position from spin to spin.
/// </summary>
public class SymbolCollectionManagerModel
{
	/// <summary>
	/// Boards tried at most when looking for a board that satisfies a forced win.
	/// </summary>
	private const int MAX_FORCED_WIN_ATTEMPTS = 2000;

	/// <summary>
	/// Upcoming server spins looked at when looking for one that satisfies a forced win.
	/// </summary>
	private const int MAX_FORCED_WIN_SERVER_SCAN = 500;

	private Brain _brain;
	private SlotMachine _view;
	private SlotMachineModel _model;
	private SlotMachineThemeConfig _themeConfig;

	private Dictionary<SymbolValue, Symbol> _symbols = new Dictionary<SymbolValue, Symbol>();
	private Dictionary<SlotMachineSpinResolverModel.NamedReelsType, OrderedReels> _namedReels = new Dictionary<SlotMachineSpinResolverModel.NamedReelsType, OrderedReels>();
	private SlotMachineSpinResolverModel.NamedReelsType _specialReelsType = SlotMachineSpinResolverModel.NamedReelsType.special_reel;
	private int[] _finalBoardPositionOffset = new int[0];

	private ForcedWinOverride _pendingForcedWin;
	private bool _keepForcedWinUntilFound;
	private bool _forcedWinIsDebug;

	private int _forceOddsRespins;
	private bool _forceOddsPositive;
	private string _forceOddsSegment;
	private Dictionary<string, double> _oddsCache = new Dictionary<string, double>();

	private bool _replayPending;
	private bool _replaying;

	/// <summary>
	/// The visible symbols of the current spin, [reel][row], row 0 at the top.
	/// </summary>
	public SymbolSpriteData[][] _finalBoard;

	/// <summary>
	/// The board shown part way through the spin when the server spin has a mid-spin outcome.
	/// </summary>
	public SymbolSpriteData[][] _midOutcomeBoard;

	/// <summary>
	/// The strip position of the top visible row of every reel on the current board.
	/// </summary>
	public int[] _lastFinalBoardPositions = new int[0];

	/// <summary>
	/// A locked reel keeps its stop position when the next board is generated.
	/// </summary>
	public bool[] _lockedReels = new bool[0];

	/// <summary>
	/// The visible symbol values of every reel on the current board.
	/// </summary>
	public List<SymbolValue>[] _reelSymbols = new List<SymbolValue>[0];

	/// <summary>
	/// The name of the forced outcome of the current spin, for tracking; null when nothing was
	/// forced.
	/// </summary>
	public string _forcedResult;

	/// <summary>
	/// True when a forced win was applied to the current spin.
	/// </summary>
	public bool _forcedWin;

	/// <summary>
	/// Checks that mechanics register for forced win types they produce themselves (for example a
	/// bonus counter); a board forced to such a type must make the check true.
	/// </summary>
	public Dictionary<ForcedWinType, Func<bool>> _forcedWinMechanic = new Dictionary<ForcedWinType, Func<bool>>();

	public bool _forceFreeSpinReels;
	public bool _forceNormalReels;

	/// <summary>
	/// When false, blank (None) entries of the strips are stepped over, so no blank lands on the
	/// board.
	/// </summary>
	public bool _usingBlankSymbols = true;

	public bool _useSpecialReels { get; private set; }

	/// <summary>
	/// Invoked after each board is read from the strips (the final board, and the mid-spin board
	/// when there is one); handlers may change the symbols in place.
	/// </summary>
	public event Action<SlotMachineModel.SpinType, SymbolSpriteData[][], BoardGenerationPhase> OnAfterBoardGeneration;

	public SymbolCollectionManagerModel(Brain brain, SlotMachine view, SlotMachineModel model)
	{
		_brain = brain;
		_view = view;
		_model = model;
	}

	/// <summary>
	/// True while the current spin (or the next one) repeats stop positions that were set by hand.
	/// </summary>
	public bool _IsOrWillReplay
	{
		get { return _replayPending || _replaying; }
	}

	private int _numReels
	{
		get { return _model._reelsConfig == null ? 0 : _model._reelsConfig._NumReels; }
	}

	private int NumVisible(int reel)
	{
		return _model._reelsConfig._Reels[reel]._NumSymbolsVisible;
	}

	#region Setup

	/// <summary>
	/// Builds the reel strip sets of the theme from the resolver's data and sizes the per-reel
	/// state. Runs when the machine is set up for a theme.
	/// </summary>
	public void InitReels()
	{
		_themeConfig = _model._themeConfig;
		_namedReels.Clear();
		_oddsCache.Clear();

		int numReels = _numReels;
		foreach (SlotMachineSpinResolverModel.NamedReelsType type in Enum.GetValues(typeof(SlotMachineSpinResolverModel.NamedReelsType)))
		{
			SymbolValue[][] strips = _model._spinResolver.GetReelStrips(type);
			if (strips == null)
			{
				continue;
			}
			_namedReels[type] = new OrderedReels(strips, _themeConfig._useTallSymbols, _themeConfig._tallSymbolHeight,
				_themeConfig._variableHeightTallSymbols, _themeConfig._ignoredTallSymbols, strips.Length > numReels);
		}

		_lastFinalBoardPositions = new int[numReels];
		_lockedReels = new bool[numReels];
		_reelSymbols = new List<SymbolValue>[numReels];
		_finalBoardPositionOffset = new int[numReels];
		for (int reel = 0; reel < numReels; reel++)
		{
			_reelSymbols[reel] = new List<SymbolValue>();
		}
		_finalBoard = null;
		_midOutcomeBoard = null;
		_pendingForcedWin = null;
		_forceOddsRespins = 0;
		_replayPending = false;
		_replaying = false;
	}

	public void LoadSymbols(Symbol[] symbols)
	{
		_symbols.Clear();
		for (int i = 0; symbols != null && i < symbols.Length; i++)
		{
			if (symbols[i] != null && !_symbols.ContainsKey(symbols[i]._value))
			{
				_symbols.Add(symbols[i]._value, symbols[i]);
			}
		}
	}

	/// <summary>
	/// Shows the first board of the theme: the theme's start positions on the first visit (or
	/// always, when the theme asks for it), random positions otherwise.
	/// </summary>
	public void SetupForTheme(SlotMachineThemeConfig themeConfig)
	{
		_themeConfig = themeConfig;
		if (_symbols.Count == 0)
		{
			LoadSymbols(themeConfig.GetSymbols());
		}

		OrderedReels reels = GetReelsConfig();
		if (reels == null)
		{
			return;
		}

		bool firstVisit = _brain._pd == null || _brain._pd.themeSpins == null || !_brain._pd.themeSpins.ContainsKey(themeConfig._id);
		int[] start = themeConfig._firstTimePerReelStripStart;
		bool useStart = start != null && start.Length > 0 && (firstVisit || themeConfig._alwaysUseStripStart);

		int[] positions = new int[_numReels];
		for (int reel = 0; reel < positions.Length; reel++)
		{
			positions[reel] = useStart && reel < start.Length ? start[reel] : RandomPosition(reels, reel);
		}
		SetBoard(positions, reels);
	}

	#endregion

	#region Symbols

	public Symbol GetSymbol(SymbolValue value)
	{
		Symbol symbol;
		if (_symbols.TryGetValue(value, out symbol))
		{
			return symbol;
		}
		if (_themeConfig != null)
		{
			Symbol[] all = _themeConfig.GetSymbols(true);
			for (int i = 0; all != null && i < all.Length; i++)
			{
				if (all[i] != null && all[i]._value == value)
				{
					return all[i];
				}
			}
		}
		return null;
	}

	public Symbol GetSymbolForSymbolId(SymbolValue value)
	{
		return GetSymbol(value);
	}

	public string GetNameForSymbolId(SymbolValue value)
	{
		Symbol symbol = GetSymbol(value);
		return symbol != null && !string.IsNullOrEmpty(symbol._name) ? symbol._name : value.ToString();
	}

	/// <summary>
	/// New cell data for the symbol, with the theme's art for it (none for a value the theme does
	/// not have).
	/// </summary>
	public SymbolSpriteData GetSpriteIdForSymbolId(SymbolValue value)
	{
		SymbolSpriteData data = new SymbolSpriteData(GetSymbol(value));
		data._symbolValue = value;
		return data;
	}

	public SymbolSpriteData GetSpriteIdForSymbolId(int value)
	{
		return GetSpriteIdForSymbolId((SymbolValue)value);
	}

	public static bool BoardReelIsCoveredWithSymbol(SymbolSpriteData[][] board, int reel, SymbolValue value)
	{
		if (board == null || reel < 0 || reel >= board.Length || board[reel].Length == 0)
		{
			return false;
		}
		for (int row = 0; row < board[reel].Length; row++)
		{
			if (board[reel][row] == null || board[reel][row]._symbolValue != value)
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Reel sets

	public OrderedReels GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType type)
	{
		OrderedReels reels;
		return _namedReels.TryGetValue(type, out reels) ? reels : null;
	}

	public SymbolValue[][] GetReelStrips(SlotMachineSpinResolverModel.NamedReelsType type)
	{
		return _model._spinResolver.GetReelStrips(type);
	}

	public void UseSpecialReels(bool use, SlotMachineSpinResolverModel.NamedReelsType type)
	{
		_useSpecialReels = use;
		_specialReelsType = type;
	}

	/// <summary>
	/// The strip set the next board is read from: the special set while it is in use, the free
	/// spin set during free spins (or when forced), the normal set otherwise.
	/// </summary>
	public OrderedReels GetReelsConfig()
	{
		OrderedReels reels;
		if (_useSpecialReels && _namedReels.TryGetValue(_specialReelsType, out reels))
		{
			return reels;
		}
		bool freeSpins = _forceFreeSpinReels || _model._isFreeSpinningOrWonFreeSpins;
		if (freeSpins && !_forceNormalReels && _namedReels.TryGetValue(SlotMachineSpinResolverModel.NamedReelsType.free_spin_reel, out reels))
		{
			return reels;
		}
		return GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.reel);
	}

	public bool IsReelLocked(int reel)
	{
		return reel >= 0 && reel < _lockedReels.Length && _lockedReels[reel];
	}

	#endregion

	#region Board generation

	/// <summary>
	/// Resets the per-spin state; runs before every board generation.
	/// </summary>
	public void NewSpin()
	{
		_midOutcomeBoard = null;
		_replaying = false;
		for (int reel = 0; reel < _finalBoardPositionOffset.Length; reel++)
		{
			_finalBoardPositionOffset[reel] = 0;
		}
	}

	/// <summary>
	/// Picks the stop positions of the spin and reads the final board. Server spins give the
	/// positions (and a mid-spin board when they have one); otherwise they are random, respecting
	/// locked reels, symbols that must land, forced wins and dynamic tuning.
	/// </summary>
	public void GenerateFinalBoardSymbols()
	{
		OrderedReels reels = GetReelsConfig();
		if (reels == null)
		{
			FC.Debug.LogError("SymbolCollectionManagerModel.GenerateFinalBoardSymbols: no reel strips");
			return;
		}

		if (_replayPending)
		{
			_replayPending = false;
			_replaying = true;
			SetBoard((int[])_lastFinalBoardPositions.Clone(), reels);
			RaiseBoardGenerated(_finalBoard, BoardGenerationPhase.Final);
			return;
		}

		if (ServerSpinsManager.UseServerSpins && ServerSpinsManager.GetCurrentSpin() != null)
		{
			int[] mid = ServerSpinsManager.GetMidSpinOutcomeIndexes();
			if (mid != null && mid.Length >= _numReels)
			{
				int[] midPositions = new int[_numReels];
				for (int reel = 0; reel < _numReels; reel++)
				{
					midPositions[reel] = _lockedReels[reel] ? _lastFinalBoardPositions[reel] : mid[reel];
				}
				_midOutcomeBoard = BuildBoard(midPositions, reels);
				RaiseBoardGenerated(_midOutcomeBoard, BoardGenerationPhase.MidOutcome);
			}

			int[] positions = new int[_numReels];
			for (int reel = 0; reel < _numReels; reel++)
			{
				positions[reel] = _lockedReels[reel] ? _lastFinalBoardPositions[reel] : ServerSpinsManager.GetNextSetOfReelIndexes(reel);
			}
			SetBoard(positions, reels);
			_pendingForcedWin = _keepForcedWinUntilFound ? _pendingForcedWin : null;
			RaiseBoardGenerated(_finalBoard, BoardGenerationPhase.Final);
			return;
		}

		if (_pendingForcedWin != null)
		{
			GenerateForcedBoard(reels);
			return;
		}

		if (_forceOddsRespins > 0)
		{
			GenerateTunedBoard(reels);
			return;
		}

		SetBoard(RandomPositions(reels), reels);
		RaiseBoardGenerated(_finalBoard, BoardGenerationPhase.Final);
	}

	/// <summary>
	/// Moves one reel to a strip position and reads its symbols again.
	/// </summary>
	public void SetReelPositionAndGenerateFinalBoardSymbols(int reel, int position)
	{
		OrderedReels reels = GetReelsConfig();
		_lastFinalBoardPositions[reel] = OrderedReels.Wrap(position, Mathf.Max(1, reels.GetStripLength(reel)));
		if (_finalBoard == null)
		{
			SetBoard((int[])_lastFinalBoardPositions.Clone(), reels);
			return;
		}
		_finalBoard[reel] = BuildReel(reels, reel, _lastFinalBoardPositions[reel]);
		UpdateReelSymbols(reel);
	}

	/// <summary>
	/// Sets the stop position of a reel by hand; the next spin repeats the positions set this way.
	/// With regenerate the reel's symbols are read again at once.
	/// </summary>
	public void SetReelPos(int reel, int position, bool regenerate)
	{
		_replayPending = true;
		if (regenerate)
		{
			SetReelPositionAndGenerateFinalBoardSymbols(reel, position);
		}
		else
		{
			OrderedReels reels = GetReelsConfig();
			_lastFinalBoardPositions[reel] = OrderedReels.Wrap(position, Mathf.Max(1, reels.GetStripLength(reel)));
		}
	}

	/// <summary>
	/// Gives the reel a new random stop position, different from the current one when the strip
	/// has more than one.
	/// </summary>
	public void RerollReel(int reel, bool regenerate = true)
	{
		OrderedReels reels = GetReelsConfig();
		int length = reels.GetStripLength(reel);
		int position = RandomPosition(reels, reel);
		if (length > 1)
		{
			while (position == _lastFinalBoardPositions[reel])
			{
				position = RandomPosition(reels, reel);
			}
		}
		if (regenerate)
		{
			SetReelPositionAndGenerateFinalBoardSymbols(reel, position);
		}
		else
		{
			_lastFinalBoardPositions[reel] = position;
		}
	}

	/// <summary>
	/// How many final-board symbols of the reel the view has placed so far (the row of the last
	/// one plus one).
	/// </summary>
	public int GetFinalBoardPositionOffset(int reel)
	{
		return reel >= 0 && reel < _finalBoardPositionOffset.Length ? _finalBoardPositionOffset[reel] : 0;
	}

	public void ResetFinalBoardPositionOffset(int reel)
	{
		if (reel >= 0 && reel < _finalBoardPositionOffset.Length)
		{
			_finalBoardPositionOffset[reel] = 0;
		}
	}

	/// <summary>
	/// The next final-board symbol of the reel for the view to place, top row first; null once
	/// every visible row is placed.
	/// </summary>
	public SymbolSpriteData GetNextFinalBoardSymbol(int reel)
	{
		if (_finalBoard == null || reel >= _finalBoard.Length || _finalBoardPositionOffset[reel] >= _finalBoard[reel].Length)
		{
			return null;
		}
		return _finalBoard[reel][_finalBoardPositionOffset[reel]++];
	}

	private void RaiseBoardGenerated(SymbolSpriteData[][] board, BoardGenerationPhase phase)
	{
		if (OnAfterBoardGeneration != null)
		{
			OnAfterBoardGeneration(_model._spinType, board, phase);
		}
		if (phase == BoardGenerationPhase.Final)
		{
			for (int reel = 0; reel < _numReels; reel++)
			{
				UpdateReelSymbols(reel);
			}
		}
	}

	private void SetBoard(int[] positions, OrderedReels reels)
	{
		for (int reel = 0; reel < positions.Length && reel < _lastFinalBoardPositions.Length; reel++)
		{
			_lastFinalBoardPositions[reel] = positions[reel];
		}
		_finalBoard = BuildBoard(positions, reels);
		for (int reel = 0; reel < _numReels; reel++)
		{
			UpdateReelSymbols(reel);
		}
	}

	private void UpdateReelSymbols(int reel)
	{
		_reelSymbols[reel].Clear();
		for (int row = 0; row < _finalBoard[reel].Length; row++)
		{
			_reelSymbols[reel].Add(_finalBoard[reel][row]._symbolValue);
		}
	}

	internal SymbolSpriteData[][] BuildBoard(int[] positions, OrderedReels reels)
	{
		SymbolSpriteData[][] board = new SymbolSpriteData[_numReels][];
		for (int reel = 0; reel < board.Length; reel++)
		{
			board[reel] = BuildReel(reels, reel, positions[reel]);
		}
		return board;
	}

	private SymbolSpriteData[] BuildReel(OrderedReels reels, int reel, int position)
	{
		int visible = NumVisible(reel);
		SymbolSpriteData[] cells = new SymbolSpriteData[visible];
		int length = reels.GetStripLength(reel);
		int stripPos = position;
		for (int row = 0; row < visible; row++)
		{
			OrderedReels.SymbolData data = reels.GetSymbolData(reel, stripPos);
			if (data != null && !_usingBlankSymbols)
			{
				// Steps over blank entries, at most once round the strip.
				for (int step = 0; step < length && data._value == (int)SymbolValue.None; step++)
				{
					stripPos++;
					data = reels.GetSymbolData(reel, stripPos);
				}
			}

			if (data == null)
			{
				cells[row] = GetSpriteIdForSymbolId(SymbolValue.None);
			}
			else
			{
				SymbolValue value = (SymbolValue)data._value;
				_model.HandleSpecialSymbol(ref value, reel, data._reelStripPosition);
				SymbolSpriteData cell = GetSpriteIdForSymbolId(value);
				cell.SetStripPosition(data._reelStripPosition);
				if ((int)value == data._value)
				{
					cell.SetTallSymbolData(data);
				}
				cells[row] = cell;
			}
			stripPos++;
		}
		return cells;
	}

	private int RandomPosition(OrderedReels reels, int reel)
	{
		int length = reels.GetStripLength(reel);
		if (length <= 1)
		{
			return 0;
		}
		if (!_brain._lockSecureRndUsage && _brain._secureRnd != null)
		{
			return _brain._secureRnd.Range(0, length);
		}
		return UnityEngine.Random.Range(0, length);
	}

	/// <summary>
	/// Random stop positions; locked reels keep theirs and reels with symbols that must land stop
	/// where the symbol is visible.
	/// </summary>
	private int[] RandomPositions(OrderedReels reels)
	{
		int[] positions = new int[_numReels];
		Array values = Enum.GetValues(typeof(SymbolValue));
		for (int reel = 0; reel < positions.Length; reel++)
		{
			if (_lockedReels[reel])
			{
				positions[reel] = _lastFinalBoardPositions[reel];
				continue;
			}
			positions[reel] = RandomPosition(reels, reel);

			foreach (SymbolValue value in values)
			{
				if (!_model.HasImportantLandingSymbol(reel, value))
				{
					continue;
				}
				List<int> candidates = PositionsShowing(reels, reel, value);
				if (candidates.Count > 0 && !candidates.Contains(positions[reel]))
				{
					positions[reel] = candidates[UnityEngine.Random.Range(0, candidates.Count)];
				}
			}
		}
		return positions;
	}

	private List<int> PositionsShowing(OrderedReels reels, int reel, SymbolValue value)
	{
		List<int> positions = new List<int>();
		int length = reels.GetStripLength(reel);
		int visible = NumVisible(reel);
		for (int pos = 0; pos < length; pos++)
		{
			for (int row = 0; row < visible; row++)
			{
				if (reels.GetSymbol(reel, pos + row) == value)
				{
					positions.Add(pos);
					break;
				}
			}
		}
		return positions;
	}

	#endregion

	#region Forced outcomes

	/// <summary>
	/// Forces the outcome of the coming spin. useThemeOverride first lets the theme map the
	/// requested type to another one; keepUntilFound keeps forcing on later spins until a board
	/// satisfies it; isDebug logs what happens. With server spins the next spin that satisfies it
	/// is dealt (features come from the feature set); otherwise boards are drawn until one does.
	/// </summary>
	public void ForceWin(ForcedWinOverride forcedWin, bool isDebug, bool keepUntilFound, bool useThemeOverride)
	{
		if (forcedWin == null)
		{
			return;
		}
		ForcedWinOverride resolved = useThemeOverride ? _model.GetForcedWinForTheme(forcedWin) : forcedWin;
		_pendingForcedWin = resolved;
		_keepForcedWinUntilFound = keepUntilFound;
		_forcedWinIsDebug = isDebug;
		_forcedWin = true;
		_forcedResult = "ForcedWin_" + resolved._toWin;

		if (isDebug)
		{
			FC.Debug.Log("SymbolCollectionManagerModel.ForceWin: " + resolved);
		}

		if (ServerSpinsManager.UseServerSpins)
		{
			ForceServerSpin(resolved);
		}
	}

	public void TriggerForcedWinNextSpin()
	{
		ForceWin(new ForcedWinOverride(ForcedWinType.BigWin), true, false, true);
	}

	/// <summary>
	/// Dynamic tuning: the next board is the best (positive) or worst of numRespins drawn boards.
	/// </summary>
	public void ForceOdds(bool positiveInfluence, int numRespins, string segmentName)
	{
		_forceOddsRespins = Mathf.Max(0, numRespins);
		_forceOddsPositive = positiveInfluence;
		_forceOddsSegment = segmentName;
		_forcedResult = "DynamicTuning_" + segmentName;

		if (ServerSpinsManager.UseServerSpins && _forceOddsRespins > 0 && !ServerSpinsManager.InSpinSequence())
		{
			int start = NextServerSpinIndex();
			int best = -1;
			double bestPayout = 0;
			for (int i = start; i < start + _forceOddsRespins; i++)
			{
				ServerSpin spin = ServerSpinsManager.GetSpinAtIndex(i);
				if (spin == null || !spin._paidSpin)
				{
					break;
				}
				double payout = QuickPayout(ServerPositions(spin), GetReelsConfig());
				if (best < 0 || (_forceOddsPositive ? payout > bestPayout : payout < bestPayout))
				{
					best = i;
					bestPayout = payout;
				}
			}
			if (best >= 0)
			{
				ServerSpinsManager.SetIndex(best);
			}
			_forceOddsRespins = 0;
		}
	}

	/// <summary>
	/// Simulates dynamic tuning with the given number of respins over runs spins and gives the
	/// percentage of spins that won. Evaluated boards are cached by stop positions when useCache
	/// is set; the totals count the boards evaluated, those found in the cache, and add this
	/// run's cache hit percentage.
	/// </summary>
	public double ForceOddsSim(int numRespins, int runs, bool useCache, ref double totalSimulations, ref double totalSimulationsInCache, ref double totalCacheProbability)
	{
		OrderedReels reels = GetReelsConfig();
		if (reels == null || runs <= 0)
		{
			return 0;
		}

		int wins = 0;
		int evaluated = 0;
		int cached = 0;
		for (int run = 0; run < runs; run++)
		{
			double best = -1;
			for (int respin = 0; respin < Mathf.Max(1, numRespins); respin++)
			{
				int[] positions = RandomPositions(reels);
				string key = PositionsKey(positions);
				double payout;
				evaluated++;
				if (useCache && _oddsCache.TryGetValue(key, out payout))
				{
					cached++;
				}
				else
				{
					payout = QuickPayout(positions, reels);
					if (useCache)
					{
						_oddsCache[key] = payout;
					}
				}
				best = Math.Max(best, payout);
			}
			if (best > 0)
			{
				wins++;
			}
		}

		totalSimulations += evaluated;
		totalSimulationsInCache += cached;
		totalCacheProbability += evaluated > 0 ? cached * 100.0 / evaluated : 0;
		return wins * 100.0 / runs;
	}

	private static string PositionsKey(int[] positions)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < positions.Length; i++)
		{
			sb.Append(positions[i]).Append(',');
		}
		return sb.ToString();
	}

	private void GenerateForcedBoard(OrderedReels reels)
	{
		ForcedWinOverride forced = _pendingForcedWin;
		int[] positions = null;
		bool found = false;
		for (int attempt = 0; attempt < MAX_FORCED_WIN_ATTEMPTS && !found; attempt++)
		{
			positions = RandomPositions(reels);
			SymbolSpriteData[][] board;
			List<PaylineResult> results;
			SpinResultSummary summary = Evaluate(positions, reels, out board, out results);
			found = IsForcedWinSatisfied(forced, board, results, summary);
		}

		if (found || !_keepForcedWinUntilFound)
		{
			_pendingForcedWin = null;
		}
		if (!found)
		{
			FC.Debug.LogWarning("SymbolCollectionManagerModel: no board found for forced win " + forced);
		}
		else if (_forcedWinIsDebug)
		{
			FC.Debug.Log("SymbolCollectionManagerModel: forced win found " + forced);
		}

		SetBoard(positions, reels);
		RaiseBoardGenerated(_finalBoard, BoardGenerationPhase.Final);
	}

	private void GenerateTunedBoard(OrderedReels reels)
	{
		int[] best = null;
		double bestPayout = 0;
		for (int i = 0; i < _forceOddsRespins; i++)
		{
			int[] positions = RandomPositions(reels);
			double payout = QuickPayout(positions, reels);
			if (best == null || (_forceOddsPositive ? payout > bestPayout : payout < bestPayout))
			{
				best = positions;
				bestPayout = payout;
			}
		}
		if (_forcedWinIsDebug)
		{
			FC.Debug.Log("SymbolCollectionManagerModel: dynamic tuning " + _forceOddsSegment + " payout " + bestPayout);
		}
		_forceOddsRespins = 0;
		SetBoard(best, reels);
		RaiseBoardGenerated(_finalBoard, BoardGenerationPhase.Final);
	}

	/// <summary>
	/// What the board at the positions pays by the table alone, as a multiple of the bet: the
	/// mechanics do not see it, so trying boards for dynamic tuning changes no mechanic's state.
	/// </summary>
	private double QuickPayout(int[] positions, OrderedReels reels)
	{
		SymbolSpriteData[][] board = BuildBoard(positions, reels);
		SlotMachineSpinResolverModel resolver = _model._spinResolver;
		List<PaylineResult> results;
		if (_model._themeConfig._use1024Paylines)
		{
			results = resolver.ProcessSpinResultWaysToPay(board);
		}
		else if (_model._themeConfig._useIslandPays)
		{
			results = resolver.ProcessSpinResultIslandPays(board);
		}
		else
		{
			results = resolver.ProcessSpinResult(board);
		}
		double total = 0;
		for (int i = 0; i < results.Count; i++)
		{
			if (results[i]._payOut > 0)
			{
				total += results[i]._payOut;
			}
		}
		return total;
	}

	/// <summary>
	/// Reads a board at the positions, lets the mechanics see it and resolves it, without making
	/// it the current board (for forced wins, whose checks may depend on the mechanics).
	/// </summary>
	private SpinResultSummary Evaluate(int[] positions, OrderedReels reels, out SymbolSpriteData[][] board, out List<PaylineResult> results)
	{
		board = BuildBoard(positions, reels);
		if (OnAfterBoardGeneration != null)
		{
			OnAfterBoardGeneration(_model._spinType, board, BoardGenerationPhase.Final);
		}
		results = _model.GetSpinResults(board);
		return _model.GenerateSpinResultsSummary(_model._spinType, results, board);
	}

	private int[] ServerPositions(ServerSpin spin)
	{
		int[] positions = new int[_numReels];
		for (int reel = 0; reel < positions.Length; reel++)
		{
			positions[reel] = spin._reelIndexes != null && reel < spin._reelIndexes.Length ? spin._reelIndexes[reel] : 0;
		}
		return positions;
	}

	private static int NextServerSpinIndex()
	{
		ServerSpin current = ServerSpinsManager.GetCurrentSpin();
		return current == null ? 0 : current._idx + 1;
	}

	private void ForceServerSpin(ForcedWinOverride forced)
	{
		if (ServerSpinsManager.InSpinSequence())
		{
			return;
		}

		switch (forced._toWin)
		{
			case ForcedWinType.Scatter:
			case ForcedWinType.ScattersCount:
			case ForcedWinType.Bonus:
			case ForcedWinType.BonusPlays:
			case ForcedWinType.BonusCounter:
			case ForcedWinType.Feature:
			case ForcedWinType.MechanicsTrigger:
			case ForcedWinType.SpecialSpin:
			case ForcedWinType.Jackpot:
				ServerSpinsManager._forceFeature = true;
				_pendingForcedWin = null;
				return;
		}

		// Before a first spin no bet is recorded: the boards are paid at the bet the machine will take.
		if (_model._lastBetAmount == 0)
		{
			_model._lastBetAmount = _model.GetBetAmount();
		}
		int start = NextServerSpinIndex();
		for (int i = start; i < start + MAX_FORCED_WIN_SERVER_SCAN; i++)
		{
			ServerSpin spin = ServerSpinsManager.GetSpinAtIndex(i);
			if (spin == null)
			{
				break;
			}
			// a win is forced on a plain spin: a spin that starts a feature plays that feature
			if (!spin._paidSpin || spin._specialSpinTag != ServerSpin.SpecialSpinTag.None)
			{
				continue;
			}
			SymbolSpriteData[][] board;
			List<PaylineResult> results;
			SpinResultSummary summary = Evaluate(ServerPositions(spin), GetReelsConfig(), out board, out results);
			if (IsForcedWinSatisfied(forced, board, results, summary))
			{
				ServerSpinsManager.SetIndex(i);
				_pendingForcedWin = null;
				return;
			}
		}
		FC.Debug.LogWarning("SymbolCollectionManagerModel: no server spin found for forced win " + forced);
		_pendingForcedWin = null;
	}

	/// <summary>
	/// Whether a resolved board gives the forced outcome (_toWin, with its arguments).
	/// </summary>
	private bool IsForcedWinSatisfied(ForcedWinOverride forced, SymbolSpriteData[][] board, List<PaylineResult> results, SpinResultSummary summary)
	{
		if (forced._forcedWinOverrideCheck != null)
		{
			return forced._forcedWinOverrideCheck();
		}

		Func<bool> mechanicCheck;
		if (_forcedWinMechanic.TryGetValue(forced._toWin, out mechanicCheck) && mechanicCheck != null)
		{
			return mechanicCheck();
		}

		double bet = _model._lastBetAmount;
		double ratio = bet > 0 ? summary._totalPayout / bet : 0;
		SlotMachineThemeConfig theme = _model._themeConfig;

		switch (forced._toWin)
		{
			case ForcedWinType.None:
			case ForcedWinType.NoWin:
				return summary._totalPayout <= 0 && !summary.WonAnyFeature();
			case ForcedWinType.Win:
				return summary._totalPayout > 0;
			case ForcedWinType.BigWin:
			case ForcedWinType.BigWinAny:
				return ratio >= theme.GetBigWinAmount(0);
			case ForcedWinType.MegaWin:
				return ratio >= theme.GetBigWinAmount(1);
			case ForcedWinType.EpicWin:
				return ratio >= theme.GetBigWinAmount(2);
			case ForcedWinType.HugeWin:
				return theme.GetBigWinType((float)ratio) >= 3;
			case ForcedWinType.HeroicWin:
				return theme.GetBigWinType((float)ratio) >= 4;
			case ForcedWinType.IncredibleWin:
				return theme.GetBigWinType((float)ratio) >= 5;
			case ForcedWinType.LegendaryWin:
				return theme.GetBigWinType((float)ratio) >= 6;
			case ForcedWinType.BigWinOver10:
				return ratio >= 10;
			case ForcedWinType.BigWinOver25:
				return ratio >= 25;
			case ForcedWinType.BigWinOver50:
				return ratio >= 50;
			case ForcedWinType.WinOverX:
				return ratio >= forced._argInt;
			case ForcedWinType.Scatter:
				return summary._freeSpins > 0;
			case ForcedWinType.ScattersCount:
				return SlotMachineSpinResolverModel.GetSymbolPositions(SymbolValue.Hi_Scatter, board).Count >= forced._argInt;
			case ForcedWinType.Bonus:
				return summary._minigamePlays > 0;
			case ForcedWinType.BonusPlays:
				return summary._minigamePlays >= Mathf.Max(1, forced._argInt);
			case ForcedWinType.Xp:
				return summary._bonusXp != null;
			case ForcedWinType.SpecialSpin:
				return summary._specialSpins > 0;
			case ForcedWinType.Feature:
			case ForcedWinType.BonusCounter:
			case ForcedWinType.MechanicsTrigger:
				return summary.WonAnyFeature();
			case ForcedWinType.Jackpot:
				return SlotMachineSpinResolverModel.GetSymbolPositions(SymbolValue.Jackpot_Symbol, board).Count >= Mathf.Max(3, forced._argInt);
			case ForcedWinType.ExpandingWildOnTheLastReel:
				return board.Length > 0 && SlotMachineSpinResolverModel.GetSymbolPositionsOnReel(SymbolValue.Hi_Expanding_Wild, board, board.Length - 1).Count > 0;
			case ForcedWinType.BonusSymbolOnMidReel:
				return board.Length > 0 && SlotMachineSpinResolverModel.GetSymbolPositionsOnReel(SymbolValue.Hi_Bonus, board, board.Length / 2).Count > 0;
			case ForcedWinType.WinWithSymbol:
				for (int i = 0; i < results.Count; i++)
				{
					if (results[i]._symbol == forced._argSymbolValue && results[i]._payOut > 0 && results[i]._match == PaylineResultMatchType.InARow)
					{
						return true;
					}
				}
				return false;
			case ForcedWinType.ScatterWinWithSymbol:
				for (int i = 0; i < results.Count; i++)
				{
					if (results[i]._symbol == forced._argSymbolValue && results[i]._match == PaylineResultMatchType.Scatter)
					{
						return true;
					}
				}
				return false;
			case ForcedWinType.WinWithWildsCount:
				return summary._totalPayout > 0 && SlotMachineSpinResolverModel.GetSymbolPositions(SymbolValue.Hi_Wild, board).Count >= forced._argInt;
			case ForcedWinType.AllSymbolsOnReelAre:
				return BoardReelIsCoveredWithSymbol(board, forced._argInt, forced._argSymbolValue);
		}
		return false;
	}

	#endregion
}
