using System.Collections.Generic;

/// <summary>
/// A set of reel strips, one per reel, in the order the symbols pass the window. Row k of a reel
/// stopped at position p shows strip entry p + k (the strip wraps). Runs of one symbol can be
/// tall symbols; every strip entry knows its height and its row inside the tall symbol.
/// _spinningPositions is a virtual reel per column that Advance steps while the reels spin.
/// </summary>
public class OrderedReels
{
	public class SymbolData
	{
		/// <summary>
		/// The SymbolValue as a number.
		/// </summary>
		public int _value;
		public int _reelStripPosition;
		public int _tallSymbolHeight = 1;
		public int _tallPos;
	}

	public List<List<SymbolValue>> _symbols;

	public int[] _spinningPositions;

	/// <summary>
	/// The layout keeps an extra strip after the reels for the big (oversized) symbols.
	/// </summary>
	public bool _useBigSymbols;

	private SymbolData[][] _data;

	public OrderedReels(SymbolValue[][] strips, bool useTallSymbols, int tallSymbolHeight, bool variableHeightTallSymbols, List<SymbolValue> ignoredTallSymbols, bool useBigSymbols)
	{
		_useBigSymbols = useBigSymbols;
		_symbols = new List<List<SymbolValue>>();
		_data = new SymbolData[strips.Length][];
		_spinningPositions = new int[strips.Length];

		for (int reel = 0; reel < strips.Length; reel++)
		{
			SymbolValue[] strip = strips[reel] ?? new SymbolValue[0];
			_symbols.Add(new List<SymbolValue>(strip));
			_data[reel] = new SymbolData[strip.Length];

			int pos = 0;
			while (pos < strip.Length)
			{
				SymbolValue value = strip[pos];
				int run = 1;
				while (pos + run < strip.Length && strip[pos + run] == value)
				{
					run++;
				}

				bool tall = useTallSymbols && tallSymbolHeight > 1 && value != SymbolValue.None
					&& (ignoredTallSymbols == null || !ignoredTallSymbols.Contains(value));

				int done = 0;
				while (done < run)
				{
					// A fixed height cuts the run into tall symbols of that height; what is left
					// over (and any run of a symbol that is never tall) stays in single cells.
					int height = 1;
					if (tall)
					{
						if (variableHeightTallSymbols)
						{
							height = run - done;
						}
						else if (run - done >= tallSymbolHeight)
						{
							height = tallSymbolHeight;
						}
					}

					for (int k = 0; k < height; k++)
					{
						_data[reel][pos + done + k] = new SymbolData()
						{
							_value = (int)value,
							_reelStripPosition = pos + done + k,
							_tallSymbolHeight = height,
							_tallPos = k,
						};
					}
					done += height;
				}
				pos += run;
			}
		}
	}

	public int _NumReels
	{
		get { return _symbols.Count; }
	}

	public int GetStripLength(int reel)
	{
		return _symbols[reel].Count;
	}

	/// <summary>
	/// Strip positions wrap, so any integer is valid; a reel with an empty strip gives null.
	/// </summary>
	public SymbolData GetSymbolData(int reel, int position)
	{
		int length = _data[reel].Length;
		if (length == 0)
		{
			return null;
		}
		return _data[reel][Wrap(position, length)];
	}

	public SymbolValue GetSymbol(int reel, int position)
	{
		SymbolData data = GetSymbolData(reel, position);
		return data == null ? SymbolValue.None : (SymbolValue)data._value;
	}

	public static int Wrap(int position, int length)
	{
		int wrapped = position % length;
		return wrapped < 0 ? wrapped + length : wrapped;
	}

	/// <summary>
	/// Steps the virtual reel of this column one symbol (the reels turn downwards, so the symbol
	/// that enters at the top is the one before on the strip) and gives the entry there. With
	/// handleSpecialSymbols the model's special-symbol handlers may change the value.
	/// </summary>
	public SymbolData Advance(int reel, SlotMachineModel model, bool handleSpecialSymbols)
	{
		int length = GetStripLength(reel);
		if (length == 0)
		{
			return null;
		}
		_spinningPositions[reel] = Wrap(_spinningPositions[reel] - 1, length);
		SymbolData data = GetSymbolData(reel, _spinningPositions[reel]);
		if (!handleSpecialSymbols || model == null)
		{
			return data;
		}

		SymbolValue value = (SymbolValue)data._value;
		model.HandleSpecialSymbol(ref value, reel, data._reelStripPosition);
		if ((int)value == data._value)
		{
			return data;
		}
		return new SymbolData()
		{
			_value = (int)value,
			_reelStripPosition = data._reelStripPosition,
		};
	}
}
