using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Turns a board of symbols into payline results. It holds the theme's payout table, paylines,
/// reel strips and wild substitution rules (read by LoadDataNew from the theme's tuning config)
/// and resolves a board in one of three ways: paylines (ProcessSpinResult), ways to pay
/// (ProcessSpinResultWaysToPay) or island pays (ProcessSpinResultIslandPays). Scatter symbols are
/// counted anywhere on the board in every mode.
///
/// Payout table entries with DetectionMode.OnLeft pay runs that start on the first reel; entries
/// with DetectionMode.OnAny pay by how many of the symbol (or of the group) are anywhere on the
/// board, as scatters. Payout values are per line and are normalised by PaylineResult.
/// </summary>
public class SlotMachineSpinResolverModel
{
	/// <summary>
	/// Names of the reel strip sets a theme can define; they are also the keys of the "reels"
	/// object in the tuning config.
	/// </summary>
	public enum NamedReelsType
	{
		reel,
		free_spin_reel,
		special_reel,
		special_reel_2,
		special_reel_3,
		special_reel_4,
	}

	/// <summary>
	/// A symbol that wins as a scatter when its count on the board is within the required range.
	/// </summary>
	public class ScatterMatchInfo
	{
		public SymbolValue _symbol;
		public int _minRequired = 1;
		public int _maxRequired = int.MaxValue;

		/// <summary>
		/// The minimum follows the machine's scatter count (which differs in free spins).
		/// </summary>
		public bool _useMachineScatterCount;

		public void SetNumRequired(int min, int max)
		{
			_minRequired = min;
			_maxRequired = max;
			_useMachineScatterCount = false;
		}

		public bool Matches(int count, SlotMachineModel model)
		{
			int min = _useMachineScatterCount ? model._scatterWinCount : _minRequired;
			return count > 0 && count >= min && count <= _maxRequired;
		}
	}

	/// <summary>
	/// The scatter results of a spin.
	/// </summary>
	public class ScatterResults : List<PaylineResult>
	{
		public int Length
		{
			get { return Count; }
		}
	}

	/// <summary>
	/// Every candidate result before the best one per payline (or per way, or per island) is
	/// chosen: _paylines holds one candidate list per line, _scatter the scatter results.
	/// </summary>
	public class RawSpinResults
	{
		public List<List<PaylineResult>> _paylines = new List<List<PaylineResult>>();
		public ScatterResults _scatter = new ScatterResults();
	}

	/// <summary>
	/// The symbols of one payline (or of one result on it). _originalSymbols are the symbols on
	/// the board; _symbols are the same after wild substitution (equal to the originals for the
	/// line itself). _positions and _reels give the board cell of each symbol, and _results is the
	/// candidate list of the line, where payout handlers add their own results.
	/// </summary>
	public class ProcessPaylineData
	{
		public enum Algo
		{
			Normal,
			WildSubstitution,
		}

		public Algo _algo;
		public SymbolValue[] _symbols;
		public SymbolValue[] _originalSymbols;
		public int[] _positions;
		public int[] _reels;
		public int _paylineIndex;
		public List<PaylineResult> _results;

		public ProcessPaylineData(SymbolValue[] symbols, int[] positions, int[] reels, int paylineIndex, List<PaylineResult> results)
		{
			_algo = Algo.Normal;
			_symbols = symbols;
			_originalSymbols = symbols;
			_positions = positions;
			_reels = reels;
			_paylineIndex = paylineIndex;
			_results = results;
		}

		/// <summary>
		/// The data of one match on the line: the line's symbols become the originals and the
		/// substituted symbols of the match become _symbols.
		/// </summary>
		public ProcessPaylineData(ProcessPaylineData line, SymbolValue[] replacedSymbols, bool didSubstitution)
		{
			_algo = didSubstitution ? Algo.WildSubstitution : Algo.Normal;
			_symbols = replacedSymbols;
			_originalSymbols = line._originalSymbols;
			_positions = line._positions;
			_reels = line._reels;
			_paylineIndex = line._paylineIndex;
			_results = line._results;
		}

		public ProcessPaylineData(ProcessPaylineData line, CustomCombinationPayouts.MatchResult result)
			: this(line, result._replacedSymbols ?? line._symbols, result._didSubstitution)
		{
		}

		/// <summary>
		/// True when the wild stands in for another symbol anywhere on the line.
		/// </summary>
		public bool HasSymbolSubstitution(SymbolValue wild)
		{
			for (int i = 0; i < _originalSymbols.Length; i++)
			{
				if (_originalSymbols[i] == wild && _symbols[i] != wild)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the cell at the position counts as the symbol only through a substitution.
		/// </summary>
		public bool HasSymbolSubstitution(SymbolValue symbol, SymbolPosition position)
		{
			for (int i = 0; i < _originalSymbols.Length; i++)
			{
				if (_reels[i] == position._reel && _positions[i] == position._position)
				{
					return _symbols[i] == symbol && _originalSymbols[i] != symbol;
				}
			}
			return false;
		}

		/// <summary>
		/// How many cells of the result's winning run are the wild standing in for another symbol.
		/// </summary>
		public int NumActiveSubstitutions(PaylineResult result, SymbolValue wild)
		{
			int start = Mathf.Max(0, result._matchPositionStart);
			int end = Mathf.Min(_originalSymbols.Length, start + result._count);
			int count = 0;
			for (int i = start; i < end; i++)
			{
				if (_originalSymbols[i] == wild && _symbols[i] != wild)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// A wild and what it may stand in for: every regular symbol when _symbols is empty, on every
	/// reel when _reels is empty.
	/// </summary>
	private class Substitution
	{
		public SymbolValue _wild;
		public List<SymbolValue> _symbols = new List<SymbolValue>();
		public List<int> _reels = new List<int>();
	}

	/// <summary>
	/// Symbols that never take part in line matches through a wild; they pay as scatters or start
	/// features.
	/// </summary>
	private static readonly SymbolValue[] SPECIAL_SYMBOLS =
	{
		SymbolValue.None,
		SymbolValue.Hi_Scatter,
		SymbolValue.Hi_Bonus,
		SymbolValue.Xp_Star,
		SymbolValue.Hi_Expanding_Scatter,
		SymbolValue.Tournament_Symbol,
		SymbolValue.Jackpot_Symbol,
	};

	private Brain _brain;
	private SlotMachineThemeConfig _themeConfig;
	private List<Substitution> _substitutions = new List<Substitution>();
	private Dictionary<NamedReelsType, SymbolValue[][]> _reelStrips = new Dictionary<NamedReelsType, SymbolValue[][]>();

	public PayoutTable _payoutTable = new PayoutTable();

	/// <summary>
	/// One row index per reel for every payline.
	/// </summary>
	public List<int[]> _payLines = new List<int[]>();

	/// <summary>
	/// The number line payouts are divided by: the payline count, or the ways count (243, 1024...)
	/// for ways-to-pay and island-pays themes.
	/// </summary>
	public int _numPayLines = 1;

	/// <summary>
	/// True while a board is being resolved; payouts may only change then.
	/// </summary>
	public bool _isProcessingResults { get; private set; }

	public List<ScatterMatchInfo> _scatterMatchData = new List<ScatterMatchInfo>();

	public SlotMachineSpinResolverModel(Brain brain)
	{
		_brain = brain;
	}

	private SlotMachineModel _model
	{
		get { return _brain._slotMachineModel; }
	}

	#region Loading

	/// <summary>
	/// Reads the theme's tuning config, a JSON object:
	/// "paylines": [[row per reel], ...];
	/// "payouts": [{"symbol": "Low1", "pays": [pay for 1, for 2, ...], "mode": "OnLeft"|"OnAny"},
	///             {"group": "name", "symbols": [...], "pays": [...], "mode": ...},
	///             {"combination": "name", "symbol": "Mid1", "pays": [...]}];
	/// "reels": {"reel": [[strip of reel 0], ...], "free_spin_reel": [...], "special_reel": [...]};
	/// "substitutions": [{"wild": "Hi_Wild", "symbols": [...], "reels": [...]}] (optional).
	/// Symbols are written by name or number. Without paylines each row is a line; without reel
	/// strips every reel carries the theme's symbols in order; without substitutions Hi_Wild and
	/// Hi_Expanding_Wild stand in for every regular symbol on every reel.
	/// </summary>
	public void LoadDataNew(SlotMachineThemeConfig themeConfig)
	{
		_themeConfig = themeConfig;
		_payoutTable = new PayoutTable();
		_payLines = new List<int[]>();
		_reelStrips = new Dictionary<NamedReelsType, SymbolValue[][]>();
		_substitutions = new List<Substitution>();
		_scatterMatchData = new List<ScatterMatchInfo>();

		JsonData config = null;
		if (themeConfig._tuningConfig != null && !string.IsNullOrEmpty(themeConfig._tuningConfig.text))
		{
			try
			{
				config = JsonMapper.ToObject(themeConfig._tuningConfig.text);
			}
			catch (Exception e)
			{
				FC.Debug.LogError("SlotMachineSpinResolverModel.LoadDataNew: bad tuning config for " + themeConfig._id + ": " + e.Message);
			}
		}
		else
		{
			FC.Debug.LogError("SlotMachineSpinResolverModel.LoadDataNew: no tuning config for " + themeConfig._id);
		}

		if (config != null && config.IsObject)
		{
			if (config.ContainsKey("payouts"))
			{
				LoadPayouts(config["payouts"]);
			}
			if (config.ContainsKey("paylines"))
			{
				LoadPaylines(config["paylines"]);
			}
			if (config.ContainsKey("reels"))
			{
				LoadReels(config["reels"]);
			}
			if (config.ContainsKey("substitutions"))
			{
				LoadSubstitutions(config["substitutions"]);
			}
		}

		ReelsConfig reelsConfig = themeConfig._reelsConfig;
		int numReels = reelsConfig._NumReels;

		if (_payLines.Count == 0 && !themeConfig._use1024Paylines && !themeConfig._useIslandPays)
		{
			int rows = int.MaxValue;
			for (int r = 0; r < numReels; r++)
			{
				rows = Mathf.Min(rows, reelsConfig._Reels[r]._NumSymbolsVisible);
			}
			for (int row = 0; numReels > 0 && row < rows; row++)
			{
				int[] line = new int[numReels];
				for (int r = 0; r < numReels; r++)
				{
					line[r] = row;
				}
				_payLines.Add(line);
			}
		}

		if (!_reelStrips.ContainsKey(NamedReelsType.reel))
		{
			List<SymbolValue> values = new List<SymbolValue>();
			Symbol[] symbols = themeConfig.GetSymbols();
			for (int i = 0; symbols != null && i < symbols.Length; i++)
			{
				if (symbols[i] != null && symbols[i]._value != SymbolValue.None)
				{
					values.Add(symbols[i]._value);
				}
			}
			SymbolValue[][] strips = new SymbolValue[numReels][];
			for (int r = 0; r < numReels; r++)
			{
				strips[r] = values.ToArray();
			}
			_reelStrips[NamedReelsType.reel] = strips;
		}

		if (_substitutions.Count == 0)
		{
			_substitutions.Add(new Substitution() { _wild = SymbolValue.Hi_Wild });
			_substitutions.Add(new Substitution() { _wild = SymbolValue.Hi_Expanding_Wild });
		}

		if (themeConfig._use1024Paylines || themeConfig._useIslandPays)
		{
			_numPayLines = Mathf.Max(1, reelsConfig._WaysToPayLineCount);
		}
		else
		{
			_numPayLines = Mathf.Max(1, _payLines.Count);
		}

		_scatterMatchData.Add(new ScatterMatchInfo() { _symbol = SymbolValue.Hi_Scatter, _useMachineScatterCount = true });
		_scatterMatchData.Add(new ScatterMatchInfo() { _symbol = SymbolValue.Xp_Star, _minRequired = 1 });
		if (themeConfig.HasBonusGame())
		{
			_scatterMatchData.Add(new ScatterMatchInfo() { _symbol = SymbolValue.Hi_Bonus, _minRequired = 3 });
		}
	}

	private void LoadPayouts(JsonData payouts)
	{
		if (!payouts.IsArray)
		{
			return;
		}
		for (int i = 0; i < payouts.Count; i++)
		{
			JsonData item = payouts[i];
			if (!item.IsObject || !item.ContainsKey("pays"))
			{
				continue;
			}

			PayoutTable.Entry entry = new PayoutTable.Entry();
			JsonData pays = item["pays"];
			entry._payouts = new CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble[pays.IsArray ? pays.Count : 0];
			for (int p = 0; p < entry._payouts.Length; p++)
			{
				entry._payouts[p] = ToDouble(pays[p]);
			}

			entry._detectionMode = PayoutTable.DetectionMode.OnLeft;
			if (item.ContainsKey("mode") && item["mode"].IsString)
			{
				entry._detectionMode = (PayoutTable.DetectionMode)Enum.Parse(typeof(PayoutTable.DetectionMode), (string)item["mode"], true);
			}

			if (item.ContainsKey("group"))
			{
				List<SymbolValue> members = new List<SymbolValue>();
				if (item.ContainsKey("symbols") && item["symbols"].IsArray)
				{
					for (int s = 0; s < item["symbols"].Count; s++)
					{
						members.Add(ToSymbol(item["symbols"][s]));
					}
				}
				entry._source = PayoutTable.Source.CreateGroup((string)item["group"], members);
			}
			else if (item.ContainsKey("combination"))
			{
				SymbolValue winSymbol = item.ContainsKey("symbol") ? ToSymbol(item["symbol"]) : SymbolValue.None;
				entry._source = PayoutTable.Source.CreateCombination((string)item["combination"], winSymbol);
			}
			else if (item.ContainsKey("symbol"))
			{
				entry._source = PayoutTable.Source.CreateSymbol(ToSymbol(item["symbol"]));
			}
			else
			{
				continue;
			}

			_payoutTable._payOuts.Add(entry);
		}
	}

	private void LoadPaylines(JsonData lines)
	{
		if (!lines.IsArray)
		{
			return;
		}
		for (int i = 0; i < lines.Count; i++)
		{
			JsonData line = lines[i];
			if (!line.IsArray)
			{
				continue;
			}
			int[] rows = new int[line.Count];
			for (int r = 0; r < rows.Length; r++)
			{
				rows[r] = (int)ToDouble(line[r]);
			}
			_payLines.Add(rows);
		}
	}

	private void LoadReels(JsonData reels)
	{
		if (!reels.IsObject)
		{
			return;
		}
		foreach (string key in reels.Keys)
		{
			NamedReelsType type;
			if (!Enum.TryParse(key, true, out type))
			{
				FC.Debug.LogWarning("SlotMachineSpinResolverModel: unknown reel set " + key);
				continue;
			}
			JsonData strips = reels[key];
			if (!strips.IsArray)
			{
				continue;
			}
			SymbolValue[][] result = new SymbolValue[strips.Count][];
			for (int r = 0; r < strips.Count; r++)
			{
				JsonData strip = strips[r];
				result[r] = new SymbolValue[strip.IsArray ? strip.Count : 0];
				for (int s = 0; s < result[r].Length; s++)
				{
					result[r][s] = ToSymbol(strip[s]);
				}
			}
			_reelStrips[type] = result;
		}
	}

	private void LoadSubstitutions(JsonData substitutions)
	{
		if (!substitutions.IsArray)
		{
			return;
		}
		for (int i = 0; i < substitutions.Count; i++)
		{
			JsonData item = substitutions[i];
			if (!item.IsObject || !item.ContainsKey("wild"))
			{
				continue;
			}
			Substitution substitution = new Substitution() { _wild = ToSymbol(item["wild"]) };
			if (item.ContainsKey("symbols") && item["symbols"].IsArray)
			{
				for (int s = 0; s < item["symbols"].Count; s++)
				{
					substitution._symbols.Add(ToSymbol(item["symbols"][s]));
				}
			}
			if (item.ContainsKey("reels") && item["reels"].IsArray)
			{
				for (int r = 0; r < item["reels"].Count; r++)
				{
					substitution._reels.Add((int)ToDouble(item["reels"][r]));
				}
			}
			_substitutions.Add(substitution);
		}
	}

	private static double ToDouble(JsonData value)
	{
		if (value.IsInt)
		{
			return (int)value;
		}
		if (value.IsLong)
		{
			return (long)value;
		}
		if (value.IsDouble)
		{
			return (double)value;
		}
		if (value.IsString)
		{
			return double.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
		}
		return 0;
	}

	private static SymbolValue ToSymbol(JsonData value)
	{
		if (value.IsString)
		{
			return (SymbolValue)Enum.Parse(typeof(SymbolValue), (string)value, true);
		}
		return (SymbolValue)(int)ToDouble(value);
	}

	/// <summary>
	/// The strips of a reel set, or null when the theme does not define it.
	/// </summary>
	public SymbolValue[][] GetReelStrips(NamedReelsType type)
	{
		SymbolValue[][] strips;
		return _reelStrips.TryGetValue(type, out strips) ? strips : null;
	}

	#endregion

	#region Substitution

	private static bool IsSpecialSymbol(SymbolValue value)
	{
		return Array.IndexOf(SPECIAL_SYMBOLS, value) >= 0;
	}

	private bool IsWild(SymbolValue value)
	{
		for (int i = 0; i < _substitutions.Count; i++)
		{
			if (_substitutions[i]._wild == value)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the symbol on the reel may stand in for the target symbol. Wilds never stand in
	/// for special symbols, for other wilds or for the theme's ignored substitute symbols.
	/// </summary>
	public bool CanSubstitute(SymbolValue symbol, SymbolValue target, int reel)
	{
		if (symbol == target || IsSpecialSymbol(target) || IsWild(target))
		{
			return false;
		}
		if (_themeConfig != null && _themeConfig._ignoredSubstituteSymbols != null && _themeConfig._ignoredSubstituteSymbols.Contains(target))
		{
			return false;
		}
		for (int i = 0; i < _substitutions.Count; i++)
		{
			Substitution s = _substitutions[i];
			if (s._wild != symbol)
			{
				continue;
			}
			if (s._reels.Count > 0 && !s._reels.Contains(reel))
			{
				continue;
			}
			if (s._symbols.Count > 0 && !s._symbols.Contains(target))
			{
				continue;
			}
			return true;
		}
		return false;
	}

	#endregion

	#region Board helpers

	public static List<SymbolPosition> GetSymbolPositions(SymbolValue symbol, SymbolSpriteData[][] board)
	{
		List<SymbolPosition> positions = new List<SymbolPosition>();
		for (int reel = 0; board != null && reel < board.Length; reel++)
		{
			positions.AddRange(GetSymbolPositionsOnReel(symbol, board, reel));
		}
		return positions;
	}

	public static List<SymbolPosition> GetSymbolPositionsOnReel(SymbolValue symbol, SymbolSpriteData[][] board, int reel)
	{
		List<SymbolPosition> positions = new List<SymbolPosition>();
		SymbolSpriteData[] cells = board[reel];
		for (int row = 0; row < cells.Length; row++)
		{
			if (cells[row] != null && cells[row]._symbolValue == symbol)
			{
				positions.Add(new SymbolPosition(reel, row));
			}
		}
		return positions;
	}

	public static int GetSymbolCountOnPositions(SymbolValue symbol, SymbolSpriteData[][] board, List<SymbolPosition> positions)
	{
		int count = 0;
		for (int i = 0; i < positions.Count; i++)
		{
			SymbolSpriteData cell = board[positions[i]._reel][positions[i]._position];
			if (cell != null && cell._symbolValue == symbol)
			{
				count++;
			}
		}
		return count;
	}

	private static SymbolValue GetValue(SymbolSpriteData[][] board, int reel, int row)
	{
		if (reel < 0 || reel >= board.Length || row < 0 || row >= board[reel].Length || board[reel][row] == null)
		{
			return SymbolValue.None;
		}
		return board[reel][row]._symbolValue;
	}

	#endregion

	#region Matching

	/// <summary>
	/// What a payout entry pays for: one symbol, or any member of a group.
	/// </summary>
	private class MatchTarget
	{
		public PayoutTable.Entry _entry;
		public SymbolValue _symbol;
		public List<SymbolValue> _members;

		public bool _isGroup
		{
			get { return _entry._source._type == PayoutTable.Source.Type.SymbolsGroup; }
		}

		public bool IsMember(SymbolValue value)
		{
			return _isGroup ? _members.Contains(value) : value == _symbol;
		}
	}

	private List<MatchTarget> GetTargets(PayoutTable.DetectionMode mode)
	{
		List<MatchTarget> targets = new List<MatchTarget>();
		for (int i = 0; i < _payoutTable._payOuts.Count; i++)
		{
			PayoutTable.Entry entry = _payoutTable._payOuts[i];
			if (entry._detectionMode != mode || entry._source == null)
			{
				continue;
			}
			if (entry._source._type == PayoutTable.Source.Type.SymbolValue)
			{
				targets.Add(new MatchTarget() { _entry = entry, _symbol = entry._source._symbol });
			}
			else if (entry._source._type == PayoutTable.Source.Type.SymbolsGroup && entry._source._symbols != null)
			{
				targets.Add(new MatchTarget() { _entry = entry, _symbol = entry._source._symbol, _members = entry._source._symbols });
			}
		}
		return targets;
	}

	/// <summary>
	/// The symbol the value counts as for the target on this reel: the value itself when it is
	/// one, the member it stands in for when it is a wild, None otherwise.
	/// </summary>
	private SymbolValue Resolve(MatchTarget target, SymbolValue value, int reel)
	{
		if (target.IsMember(value))
		{
			return value;
		}
		if (!target._isGroup)
		{
			return CanSubstitute(value, target._symbol, reel) ? target._symbol : SymbolValue.None;
		}
		for (int i = 0; i < target._members.Count; i++)
		{
			if (CanSubstitute(value, target._members[i], reel))
			{
				return target._members[i];
			}
		}
		return SymbolValue.None;
	}

	private PaylineResult CreateInARowResult(MatchTarget target, int count, int numWays)
	{
		SlotMachineModel model = _model;
		if (target._isGroup)
		{
			return new PaylineResult(model, PaylineResultMatchType.InARow, target._symbol, count, true, target._entry._source._name, 0, numWays);
		}
		return new PaylineResult(model, PaylineResultMatchType.InARow, target._symbol, count, false, string.Empty, 0, numWays);
	}

	/// <summary>
	/// Counts the target symbols anywhere on the board (scatter payout entries and registered
	/// scatter symbols) and adds a scatter result for every one that wins.
	/// </summary>
	private void ProcessScatters(SymbolSpriteData[][] board, RawSpinResults raw)
	{
		SlotMachineModel model = _model;
		List<SymbolValue> done = new List<SymbolValue>();

		for (int i = 0; i < _scatterMatchData.Count; i++)
		{
			ScatterMatchInfo info = _scatterMatchData[i];
			if (done.Contains(info._symbol))
			{
				continue;
			}
			List<SymbolPosition> positions = GetSymbolPositions(info._symbol, board);
			if (!info.Matches(positions.Count, model))
			{
				continue;
			}
			done.Add(info._symbol);

			PaylineResult result = new PaylineResult(model, PaylineResultMatchType.Scatter, info._symbol, positions.Count, false, string.Empty, 0, 1);
			result.SetPositionsFromList(positions);
			result._paylineId = -1;
			PayoutTable.Entry entry = _payoutTable.GetPayoutWithDetectionMode(info._symbol, PayoutTable.DetectionMode.OnAny);
			if (entry != null)
			{
				result._payOut = result.NormalizePayout(entry.GetPayout(positions.Count));
			}
			raw._scatter.Add(result);
		}

		List<MatchTarget> targets = GetTargets(PayoutTable.DetectionMode.OnAny);
		for (int i = 0; i < targets.Count; i++)
		{
			MatchTarget target = targets[i];
			if (!target._isGroup && done.Contains(target._symbol))
			{
				continue;
			}
			List<SymbolPosition> positions = new List<SymbolPosition>();
			for (int reel = 0; reel < board.Length; reel++)
			{
				for (int row = 0; row < board[reel].Length; row++)
				{
					if (target.IsMember(GetValue(board, reel, row)))
					{
						positions.Add(new SymbolPosition(reel, row));
					}
				}
			}
			double payout = target._entry.GetPayout(positions.Count);
			if (payout <= 0)
			{
				continue;
			}
			if (!target._isGroup)
			{
				done.Add(target._symbol);
			}

			PaylineResult result = new PaylineResult(model, PaylineResultMatchType.Scatter, target._symbol, positions.Count, target._isGroup, target._isGroup ? target._entry._source._name : string.Empty, 0, 1);
			result.SetPositionsFromList(positions);
			result._paylineId = -1;
			result._payOut = result.NormalizePayout(payout);
			raw._scatter.Add(result);
		}
	}

	/// <summary>
	/// Lets the model's handlers change the candidates, then keeps the best paying candidate of
	/// every line (a higher payout, then a longer run, then the earlier one) and every paying or
	/// feature scatter.
	/// </summary>
	private List<PaylineResult> DetermineBestResultOnPayline(SymbolSpriteData[][] board, RawSpinResults raw)
	{
		_model.InvokeDetermineBestResultOnPayline(board, raw);

		List<PaylineResult> results = new List<PaylineResult>();
		for (int i = 0; i < raw._paylines.Count; i++)
		{
			List<PaylineResult> candidates = raw._paylines[i];
			if (candidates == null)
			{
				continue;
			}
			PaylineResult best = null;
			for (int c = 0; c < candidates.Count; c++)
			{
				PaylineResult candidate = candidates[c];
				if (candidate._payOut <= 0)
				{
					continue;
				}
				if (best == null || candidate._payOut > best._payOut || (candidate._payOut == best._payOut && candidate._count > best._count))
				{
					best = candidate;
				}
			}
			if (best != null)
			{
				results.Add(best);
			}
		}
		results.AddRange(raw._scatter);
		return results;
	}

	#endregion

	#region Paylines

	/// <summary>
	/// Resolves the board along the theme's paylines.
	/// </summary>
	public List<PaylineResult> ProcessSpinResult(SymbolSpriteData[][] board)
	{
		_isProcessingResults = true;
		try
		{
			SlotMachineModel model = _model;
			RawSpinResults raw = new RawSpinResults();
			List<MatchTarget> targets = GetTargets(PayoutTable.DetectionMode.OnLeft);

			for (int lineIndex = 0; lineIndex < _payLines.Count; lineIndex++)
			{
				int[] line = _payLines[lineIndex];
				int length = Mathf.Min(line.Length, board.Length);
				SymbolValue[] symbols = new SymbolValue[length];
				int[] rows = new int[length];
				int[] reels = new int[length];
				for (int r = 0; r < length; r++)
				{
					rows[r] = line[r];
					reels[r] = r;
					symbols[r] = GetValue(board, r, line[r]);
				}

				List<PaylineResult> candidates = new List<PaylineResult>();
				ProcessPaylineData lineData = new ProcessPaylineData(symbols, rows, reels, lineIndex, candidates);

				for (int t = 0; t < targets.Count; t++)
				{
					MatchTarget target = targets[t];
					SymbolValue[] replaced = (SymbolValue[])symbols.Clone();
					bool substituted = false;
					bool hasReal = false;
					int count = 0;
					for (int r = 0; r < length; r++)
					{
						SymbolValue counted = Resolve(target, symbols[r], r);
						if (counted == SymbolValue.None)
						{
							break;
						}
						if (counted == symbols[r])
						{
							hasReal = true;
						}
						else
						{
							replaced[r] = counted;
							substituted = true;
						}
						count++;
					}
					// A run needs at least one real symbol of the target; wilds alone pay only as
					// wilds.
					if (count == 0 || !hasReal)
					{
						continue;
					}

					PaylineResult result = CreateInARowResult(target, count, 1);
					if (result._payOut <= 0)
					{
						continue;
					}
					result._symbolPositions = (int[])rows.Clone();
					result._paylineId = lineIndex;
					result._processPaylineData = new ProcessPaylineData(lineData, replaced, substituted);
					candidates.Add(result);
				}

				// Handlers (combinations and the like) may add their own results to the line.
				for (int e = 0; e < _payoutTable._payOuts.Count; e++)
				{
					model.InvokeOnProcessPayout(_payoutTable._payOuts[e], lineData);
				}

				for (int c = 0; c < candidates.Count; c++)
				{
					candidates[c]._paylineId = lineIndex;
				}
				raw._paylines.Add(candidates);
			}

			ProcessScatters(board, raw);
			return DetermineBestResultOnPayline(board, raw);
		}
		finally
		{
			_isProcessingResults = false;
		}
	}

	#endregion

	#region Ways to pay

	/// <summary>
	/// Resolves the board as ways to pay: a symbol wins on every combination of one cell per reel,
	/// from the first reel on, that holds it or a wild for it. One result per symbol carries the
	/// number of ways, and its payout is scaled by them.
	/// </summary>
	public List<PaylineResult> ProcessSpinResultWaysToPay(SymbolSpriteData[][] board)
	{
		_isProcessingResults = true;
		try
		{
			RawSpinResults raw = new RawSpinResults();
			List<MatchTarget> targets = GetTargets(PayoutTable.DetectionMode.OnLeft);

			for (int t = 0; t < targets.Count; t++)
			{
				MatchTarget target = targets[t];
				List<List<SymbolPosition>> positionsByReel = new List<List<SymbolPosition>>();
				List<SymbolValue> originals = new List<SymbolValue>();
				List<SymbolValue> replaced = new List<SymbolValue>();
				bool substituted = false;
				bool hasReal = false;
				int count = 0;
				int ways = 1;

				for (int reel = 0; reel < board.Length; reel++)
				{
					List<SymbolPosition> cells = new List<SymbolPosition>();
					if (count == reel)
					{
						for (int row = 0; row < board[reel].Length; row++)
						{
							SymbolValue value = GetValue(board, reel, row);
							SymbolValue counted = Resolve(target, value, reel);
							if (counted == SymbolValue.None)
							{
								continue;
							}
							cells.Add(new SymbolPosition(reel, row));
							originals.Add(value);
							replaced.Add(counted);
							if (counted == value)
							{
								hasReal = true;
							}
							else
							{
								substituted = true;
							}
						}
						if (cells.Count > 0)
						{
							count++;
							ways *= cells.Count;
						}
					}
					positionsByReel.Add(cells);
				}

				if (count == 0 || !hasReal)
				{
					continue;
				}

				PaylineResult result = CreateInARowResult(target, count, ways);
				if (result._payOut <= 0)
				{
					continue;
				}
				result._positionsByReel = positionsByReel;
				result.SetPositionsFromList(positionsByReel);
				result._paylineId = raw._paylines.Count;

				List<PaylineResult> candidates = new List<PaylineResult>() { result };
				ProcessPaylineData wayData = new ProcessPaylineData(originals.ToArray(), result._symbolPositions, result._reelPositions, result._paylineId, candidates);
				result._processPaylineData = new ProcessPaylineData(wayData, replaced.ToArray(), substituted);
				raw._paylines.Add(candidates);
			}

			ProcessScatters(board, raw);
			return DetermineBestResultOnPayline(board, raw);
		}
		finally
		{
			_isProcessingResults = false;
		}
	}

	#endregion

	#region Island pays

	/// <summary>
	/// Resolves the board as island pays: a group of horizontally or vertically touching cells of
	/// one symbol (wilds join any island they touch) pays by its size. Sizes above the payout
	/// table pay its last value.
	/// </summary>
	public List<PaylineResult> ProcessSpinResultIslandPays(SymbolSpriteData[][] board)
	{
		_isProcessingResults = true;
		try
		{
			RawSpinResults raw = new RawSpinResults();
			List<MatchTarget> targets = GetTargets(PayoutTable.DetectionMode.OnLeft);

			for (int t = 0; t < targets.Count; t++)
			{
				MatchTarget target = targets[t];
				HashSet<int> used = new HashSet<int>();

				for (int reel = 0; reel < board.Length; reel++)
				{
					for (int row = 0; row < board[reel].Length; row++)
					{
						SymbolValue value = GetValue(board, reel, row);
						if (!target.IsMember(value) || used.Contains(SymbolPosition.GetUniqueIntBoardPosition(reel, row)))
						{
							continue;
						}

						List<SymbolPosition> island = FindIsland(board, target, reel, row);
						for (int i = 0; i < island.Count; i++)
						{
							if (target.IsMember(GetValue(board, island[i]._reel, island[i]._position)))
							{
								used.Add(island[i].GetUniqueIntBoardPosition());
							}
						}

						AddIslandResult(board, target, island, raw);
					}
				}
			}

			ProcessScatters(board, raw);
			return DetermineBestResultOnPayline(board, raw);
		}
		finally
		{
			_isProcessingResults = false;
		}
	}

	private List<SymbolPosition> FindIsland(SymbolSpriteData[][] board, MatchTarget target, int startReel, int startRow)
	{
		List<SymbolPosition> island = new List<SymbolPosition>();
		HashSet<int> seen = new HashSet<int>();
		Queue<SymbolPosition> open = new Queue<SymbolPosition>();
		open.Enqueue(new SymbolPosition(startReel, startRow));
		seen.Add(SymbolPosition.GetUniqueIntBoardPosition(startReel, startRow));

		int[] dReel = { 1, -1, 0, 0 };
		int[] dRow = { 0, 0, 1, -1 };

		while (open.Count > 0)
		{
			SymbolPosition cell = open.Dequeue();
			island.Add(cell);
			for (int d = 0; d < 4; d++)
			{
				int reel = cell._reel + dReel[d];
				int row = cell._position + dRow[d];
				if (reel < 0 || reel >= board.Length || row < 0 || row >= board[reel].Length)
				{
					continue;
				}
				int key = SymbolPosition.GetUniqueIntBoardPosition(reel, row);
				if (seen.Contains(key))
				{
					continue;
				}
				if (Resolve(target, GetValue(board, reel, row), reel) == SymbolValue.None)
				{
					continue;
				}
				seen.Add(key);
				open.Enqueue(new SymbolPosition(reel, row));
			}
		}

		island.Sort((a, b) => a.GetUniqueIntBoardPosition().CompareTo(b.GetUniqueIntBoardPosition()));
		return island;
	}

	private void AddIslandResult(SymbolSpriteData[][] board, MatchTarget target, List<SymbolPosition> island, RawSpinResults raw)
	{
		int size = island.Count;
		int tableLength = target._entry._payouts == null ? 0 : target._entry._payouts.Length;
		if (size == 0 || tableLength == 0)
		{
			return;
		}

		PaylineResult result = CreateInARowResult(target, Mathf.Min(size, tableLength), 1);
		if (result._payOut <= 0)
		{
			return;
		}
		result._count = size;

		List<List<SymbolPosition>> positionsByReel = new List<List<SymbolPosition>>();
		for (int reel = 0; reel < board.Length; reel++)
		{
			positionsByReel.Add(new List<SymbolPosition>());
		}
		SymbolValue[] originals = new SymbolValue[size];
		SymbolValue[] replaced = new SymbolValue[size];
		bool substituted = false;
		for (int i = 0; i < size; i++)
		{
			SymbolPosition cell = island[i];
			positionsByReel[cell._reel].Add(cell);
			originals[i] = GetValue(board, cell._reel, cell._position);
			replaced[i] = Resolve(target, originals[i], cell._reel);
			substituted |= replaced[i] != originals[i];
		}

		result._positionsByReel = positionsByReel;
		result.SetPositionsFromList(island);
		result._paylineId = raw._paylines.Count;

		List<PaylineResult> candidates = new List<PaylineResult>() { result };
		ProcessPaylineData islandData = new ProcessPaylineData(originals, result._symbolPositions, result._reelPositions, result._paylineId, candidates);
		result._processPaylineData = new ProcessPaylineData(islandData, replaced, substituted);
		raw._paylines.Add(candidates);
	}

	#endregion
}
