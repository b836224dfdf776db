/*
 * Describes one win found by the spin resolver and maps it onto reel symbols for display. An
 * in-a-row result looks up its payout in the payout table when constructed and normalises it by
 * the machine's bet mode. Its symbols are held as parallel arrays of reel and row indices.
 * PaylineSymbolPositions reads those arrays back through the reel view to get world and
 * reels-holder-local points, adding an end point half a symbol beyond each side of an in-a-row
 * line so the drawn line extends past the outer symbols.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;

public class PaylineResult {

	public PaylineResultMatchType _match;
	public bool _isGroupMatch;
	public SymbolValue _symbol;
	public string _groupName;
	public int _count;
	public string _tag {
		get;
		set;
	}
	public int _matchPositionStart;
	/// <summary>
	/// Backing field shared by the checked _payOut and the unchecked _payOutUnsafe.
	/// </summary>
	private double __payOut;
	public bool _awardPayoutOnly;
	public int _multiplier = 1; //only used by wtp

	public List<List<SymbolPosition>> _positionsByReel = new List<List<SymbolPosition>>();
	/// <summary>
	/// Positions that actually hold the symbol; when non-empty, the controller animates only these
	/// and _isScatterOnPayline reports true.
	/// </summary>
	public List<SymbolPosition> _realSymbolPositions = new List<SymbolPosition>();

	public double _payOut {
		get {
			return __payOut;
		}
		set {
			__payOut = value;
			// The write still takes effect outside result processing and only logs an error;
			// _payOutUnsafe writes without this check.
			if (!_slotMachineModel._spinResolver._isProcessingResults) {
				FC.Debug.LogError("Payout is modified outside of processing result method.");
			}
		}
	}

	public double _payOutUnsafe {
		get {
			return __payOut;
		}
		set {
			__payOut = value;
		}
	}

	public int _paylineId;
	public bool _showPayline;
	public int _accumulate;
	public bool _isScatterOnPayline {
		get {
			return _realSymbolPositions.Count > 0;
		}
	}

	public int[] _symbolPositions;
	public int[] _reelPositions;
	public SlotMachineSpinResolverModel.ProcessPaylineData _processPaylineData;
	public bool _isSpecialCombination;

	private SlotMachineModel _slotMachineModel;

	public const int WTP_MULTIPLIER_243 = 30;
	public const int WTP_MULTIPLIER_1024 = 100;
	public const int ISLAND_PAYS_MULTIPLIER_3x5 = 30;
	public const int ISLAND_PAYS_MULTIPLIER_4x5 = 40;

	//public constructor for Json library
	public PaylineResult(SlotMachineModel slotMachineModel) {
		// Leaves the payout at zero and both position arrays null until something such as
		// SetPositionsFromList fills them.
		__payOut = 0;
		_slotMachineModel = slotMachineModel;
		_match = PaylineResultMatchType.None;
		_tag = string.Empty;
	}

	public PaylineResult(SlotMachineModel slotMachineModel, PaylineResultMatchType matchType, SymbolValue symbol, int count, bool isGroupMatch, string groupName = "", int matchPositionStart = 0, int numWays = 1) {
		__payOut = 0;
		_tag = string.Empty;
		Init(slotMachineModel, matchType, symbol, count, isGroupMatch, groupName, matchPositionStart, numWays);
	}

	//defaults values will set to none
	private void Init(SlotMachineModel slotMachineModel, PaylineResultMatchType matchType, SymbolValue symbol, int count, bool isGroupMatch, string groupName, int matchPositionStart, int numWays) {
		_slotMachineModel = slotMachineModel;
		_match = matchType;
		_symbol = symbol;
		_count = count;
		_isGroupMatch = isGroupMatch;
		_groupName = groupName;
		_matchPositionStart = matchPositionStart;
		_accumulate = numWays;

		switch (_match) {
			case PaylineResultMatchType.InARow:
				var pt = slotMachineModel._spinResolver._payoutTable;
				var entry = _isGroupMatch ? pt.GetPayoutForGroup(_groupName) : pt.GetPayout(_symbol);
				if (entry != null) {
					// The table is read only when count is a valid index; with four payouts, a
					// count of 5 pays 0, and a missing entry leaves the payout at its initial
					// zero.
					if (_count - 1 >= 0 && _count - 1 < entry._payouts.Length) {
						var xPayout = entry.GetPayout(count);
						_payOut = NormalizePayout(xPayout);
					} else {
						_payOut = 0;
					}
				}
				// A non-paying in-a-row match is downgraded to None, so the controller's switch
				// does nothing for it.
				if (_payOut > 0) {
					_showPayline = true;
				} else {
					//if not paying just choose a payline status that doesn't play animation
					_match = PaylineResultMatchType.None;
					_showPayline = false;
				}
				// Defaults to one position per reel, from 0 to NumReels-1, until
				// SetPositionsFromList replaces it.
				_reelPositions = new int[slotMachineModel._reelsConfig._NumReels];
				//default to all reels
				for (int i = 0, l = _reelPositions.Length; i < l; i++) {
					_reelPositions[i] = i;
				}
				break;
			case PaylineResultMatchType.Scatter:
				_showPayline = false;
				break;
			case PaylineResultMatchType.None:
				_showPayline = false;
				break;
		}
	}

	/// <summary>
	/// Converts a table value into a multiple of the bet. In classic mode it divides by the line
	/// count, so 100 on 20 lines gives 5. In 1024 mode it multiplies by the ways count and divides
	/// by 100 (30 for other line counts), so 50 with 2 ways on 1024 gives 1.
	/// </summary>
	public double NormalizePayout(double payoutValue) {
		var res = _slotMachineModel._spinResolver;
		if (_slotMachineModel._themeConfig._use1024Paylines) {
			double multiplier = res._numPayLines == 1024f ? WTP_MULTIPLIER_1024 : WTP_MULTIPLIER_243;
			return payoutValue * _accumulate / multiplier;
		} else if (_slotMachineModel._themeConfig._useIslandPays) {
			double multiplier = res._numPayLines == 1024f ? ISLAND_PAYS_MULTIPLIER_4x5 : ISLAND_PAYS_MULTIPLIER_3x5;
			return payoutValue / multiplier;
		} else if (_slotMachineModel._themeConfig._usePaytableBet) {
			return payoutValue / _slotMachineModel._themeConfig._paytableBet;
		} else {
			return payoutValue / res._numPayLines;
		}
	}

	/// <summary>
	/// Returns the divisor for the current mode, checking paytable bet first, then island pays,
	/// then 1024 paylines, and finally the line count.
	/// </summary>
	public static double GetPayoutBaseValue() {
		var m = SlotMachine.instance._model;
		if (m._themeConfig._usePaytableBet) {
			return m._themeConfig._paytableBet;
		} else if (m._themeConfig._useIslandPays) {
			return m._spinResolver._numPayLines == 1024f ? ISLAND_PAYS_MULTIPLIER_4x5 : ISLAND_PAYS_MULTIPLIER_3x5;
		} else if (m._themeConfig._use1024Paylines) {
			return m._spinResolver._numPayLines == 1024f ? WTP_MULTIPLIER_1024 : WTP_MULTIPLIER_243;
		} else {
			return m._spinResolver._numPayLines;
		}
	}

	/// <summary>
	/// Splits the list into parallel reel and row arrays in list order and replaces both together;
	/// an empty list gives empty arrays.
	/// </summary>
	public void SetPositionsFromList(List<SymbolPosition> list) {
		var l = list.Count;
		var reelPositions = new int[l];
		var symbolPositions = new int[l];
		for (int i = 0; i < l; i++) {
			var sp = list[i];
			reelPositions[i] = sp._reel;
			symbolPositions[i] = sp._position;
		}
		_symbolPositions = symbolPositions;
		_reelPositions = reelPositions;
	}

	//in case groups are used
	public void SetPositionsFromList(List<List<SymbolPosition>> list) {
		// The groups are concatenated in order, so each group's entries stay next to each other in
		// the resulting arrays.
		List<SymbolPosition> total = new List<SymbolPosition>();
		for (int j = 0, m = list.Count; j < m; j++) {
			total.AddRange(list[j]);
		}
		SetPositionsFromList(total);
	}

	public int NumActiveSubstitutions(SymbolValue symbol) {
		// Returns zero when no payline processing data is attached.
		return _processPaylineData == null ? 0 : _processPaylineData.NumActiveSubstitutions(this, symbol);
	}

	public string ToFancyString() {
		var sb = new StringBuilder();
		if (_isGroupMatch) {
			sb.Append("[" + _groupName + "] pays ");
		} else {
			sb.Append(_count + "x[" + _symbol + "] pays ");
		}
		sb.Append(_payOut.ToString("N2"));
		sb.Append(" tag = " + _tag);
		sb.Append(" x" + _multiplier + " ");
		if (_processPaylineData != null) {
			sb.Append(" " + _processPaylineData._symbols.ToFancyString() + " ");
			if (_processPaylineData._algo == SlotMachineSpinResolverModel.ProcessPaylineData.Algo.WildSubstitution) {
				sb.Append(" os=" + _processPaylineData._originalSymbols.ToFancyString());
			}
		}
		return sb.ToString();
	}

	public bool ContainsPosition(SymbolPosition position, bool partOfWinOnly = false) {
		// With partOfWinOnly set, only the first _count entries are searched, so with a count of 3
		// a match at index 3 or later returns false.
		for (int i = 0; i < _symbolPositions.Length; ++i) {
			if (partOfWinOnly && i >= _count) {
				return false;
			}
			int symPos = _symbolPositions[i];
			int symReel = _reelPositions[i];
			if (symPos == position._position && symReel == position._reel) {
				return true;
			}
		}
		return false;
	}

	public SymbolPosition GetSymbolPositionAt(int index) {
		return new SymbolPosition(_reelPositions[index], _symbolPositions[index]);
    }

	public override string ToString() {
		return ToFancyString();
	}
}

/// <summary>
/// Geometry for one result, computed once at construction from the reel view; _positions is in
/// world space and _localPositions is relative to the machine's reels holder.
/// </summary>
public class PaylineSymbolPositions {
	public Vector3[] _positions { get; private set; }
	public Vector3[] _localPositions { get; private set; }
	public PaylineResult _paylineResult { get; private set; }

	public int[] _symbolPositions {
		get {
			return _paylineResult._symbolPositions;
		}
	}
	public int[] _reelPositions {
		get {
			return _paylineResult._reelPositions;
		}
	}

	public PaylineSymbolPositions(PaylineResult result) {
		if (result != null) {
			_paylineResult = result;
			Setup();
		} else {
			FC.Debug.LogError("PaylineResult is null");
		}
	}

	public ReelSymbol GetSymbol(int idx) {
		return GetSymbol(_reelPositions[idx], _symbolPositions[idx]);
	}

	private void Setup() {
		// With no symbol positions, both point arrays stay null; a None match also leaves them
		// null.
		if (_symbolPositions == null) {
			FC.Debug.LogError("Symbols is null");
			return;
		}
		if (_reelPositions == null) {
			FC.Debug.LogError("_ReelPositions is null");
		}
		// An in-a-row line gets two extra points, so 5 symbols give 7 points: index 0 is half a
		// symbol left of the first symbol and index 6 half a symbol right of the last.
		if (_paylineResult._match == PaylineResultMatchType.InARow) {
			_positions = new Vector3[_symbolPositions.Length + 2];
			_localPositions = new Vector3[_symbolPositions.Length + 2];
			var halfWidth = new Vector3(GetSymbolHalfWidth(), 0, 0);
			_positions[0] = GetSymbolPosition(0, _symbolPositions[0]) - halfWidth;
			_localPositions[0] = GetSymbolLocalPosition(0, _symbolPositions[0]) - halfWidth;
			for (int i = 0; i < _symbolPositions.Length; i++) {
				// Without reel positions, the array index is used as the reel.
				_positions[i + 1] = _reelPositions == null ? GetSymbolPosition(i, _symbolPositions[i]) : GetSymbolPosition(_reelPositions[i], _symbolPositions[i]);
				_localPositions[i + 1] = _reelPositions == null ? GetSymbolLocalPosition(i, _symbolPositions[i]) : GetSymbolLocalPosition(_reelPositions[i], _symbolPositions[i]);
			}
			var lastItemPos = _reelPositions == null ? GetSymbolPosition(_symbolPositions.Length - 1, _symbolPositions[_symbolPositions.Length - 1]) : GetSymbolPosition(_reelPositions[_symbolPositions.Length - 1], _symbolPositions[_symbolPositions.Length - 1]);
			_positions[_symbolPositions.Length + 1] = lastItemPos + halfWidth;

			var lastItemLocalPos = _reelPositions == null ? GetSymbolLocalPosition(_symbolPositions.Length - 1, _symbolPositions[_symbolPositions.Length - 1]) : GetSymbolLocalPosition(_reelPositions[_symbolPositions.Length - 1], _symbolPositions[_symbolPositions.Length - 1]);
			_localPositions[_symbolPositions.Length + 1] = lastItemLocalPos + halfWidth;
		} else if (_paylineResult._match == PaylineResultMatchType.Scatter) {
			_positions = new Vector3[_symbolPositions.Length];
			_localPositions = new Vector3[_symbolPositions.Length];
			for (int i = 0; i < _symbolPositions.Length; i++) {
				_positions[i] = GetSymbolPosition(_paylineResult._reelPositions[i], _symbolPositions[i]);
				_localPositions[i] = GetSymbolLocalPosition(_paylineResult._reelPositions[i], _symbolPositions[i]);
			}
		}
	}

	private ReelSymbol GetSymbol(int reel, int pos) {
		var symbols = ReelManagerView.instance.GetSymbols(reel);
		return symbols[pos];
	}

	private Vector3 GetSymbolPosition(int reel, int pos) {
		return GetSymbol(reel, pos).GetPosition(true);
	}

	private Vector3 GetSymbolLocalPosition(int reel, int pos) {
		var position = GetSymbol(reel, pos).GetPosition(true);
		// Converts the symbol's world position into the reels holder's local space.
		var localPosition =	SlotMachine.instance._reelsHolder.InverseTransformPoint(position);
		return localPosition;
	}

	private float GetSymbolHalfWidth() {
		return SlotMachine.instance._themeConfig._SymbolSize.x / 2f;
	}
}
