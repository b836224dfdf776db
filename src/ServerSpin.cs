using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// One spin dealt by the server: where every reel stops, the expected win ratio, and the extra
/// outcomes some mechanics read (replacement symbols, wheel picks, changed cells...). Spins of a
/// free-spin or respin sequence hang off the spin that started them through _nextSpin.
///
/// A block of spins is a run of records followed by an 8 byte checksum of everything before it
/// (CreateChecksumFromBytes). A record, little-endian:
///   byte   flags: 1 paid spin, 2 has a reel spin sequence index, 4 has mid-spin outcome
///          indexes, 8 has extra fields
///   byte   special spin tag
///   int32  win ratio times 100
///   byte x reels   stop position of every reel: the strip position of its top visible row
///   int16  reel spin sequence index (flag 2)
///   byte x reels   mid-spin stop positions (flag 4)
///   byte   extra field count, then per field: byte id, byte length, payload (flag 8)
/// Extra field ids: 1 all-symbol-type replacement (symbol), 2 bonus wheel selections (bytes),
/// 3 changed cells (reel, row pairs), 4 cluster symbol (symbol), 5 clusters (per cluster a count
/// and reel, row pairs), 6 expand reels (bytes), 7 free spins reel strip pick (symbol), 8 newly
/// locked reel (byte; also Altered Beast's symbol and the seed of a jackpot or insta-pay respins
/// round), 9 reel shift new reel symbols (symbols), 10 reel shift removed reel (byte),
/// 11 alternative win ratio (int32 times 100).
/// </summary>
public class ServerSpin
{
	public enum SpecialSpinTag
	{
		None = 0,
		Ftue = 1,
		FreeSpins = 2,
		Respins = 3,
		Bonus = 4,
	}

	private const byte FLAG_PAID = 1;
	private const byte FLAG_RSM = 2;
	private const byte FLAG_MID_SPIN = 4;
	private const byte FLAG_EXTRAS = 8;

	private const byte FIELD_ALL_SYMBOL_TYPE_REPLACE = 1;
	private const byte FIELD_BONUS_WHEEL_SELECTIONS = 2;
	private const byte FIELD_CHANGED_SYMBOLS = 3;
	private const byte FIELD_CLUSTER_SYMBOL = 4;
	private const byte FIELD_CLUSTERS = 5;
	private const byte FIELD_EXPAND_REELS = 6;
	private const byte FIELD_FREE_SPINS_REEL_STRIP_PICK = 7;
	private const byte FIELD_NEWLY_LOCKED_REEL = 8;
	private const byte FIELD_REEL_SHIFT_NEW_SYMBOLS = 9;
	private const byte FIELD_REEL_SHIFT_REMOVED_REEL = 10;
	private const byte FIELD_ALT_WIN_RATIO = 11;

	private const int CHECKSUM_SIZE = 8;

	/// <summary>
	/// Allowed difference between the expected and the played win ratio.
	/// </summary>
	private const double WIN_RATIO_TOLERANCE = 0.1;

	/// <summary>
	/// Bytes taken by the record read last; records differ in size.
	/// </summary>
	public static int _lastSize;

	public int _idx;
	public bool _paidSpin;
	public SpecialSpinTag _specialSpinTag;
	public double _winRatio;
	public double _altWinRatio;
	public byte[] _reelIndexes;
	public int _rsmSpinIndex = -1;
	public int[] _rsmMidSpinOutcomeIndexes;

	public SymbolValue _allSymbolTypeReplace;
	public byte[] _bonusWheelSelections;
	public SymbolPosition[] _changedSymbols;
	public SymbolValue _clusterSymbol;
	public SymbolPosition[][] _clusters;
	public byte[] _expandReels;
	public SymbolValue _freeSpinsReelStripPickSymbol;
	public byte _newlyLockedReel;
	public SymbolValue[] _reelShiftNewReelSymbols;
	public int _reelShiftRemovedReel = -1;

	public ServerSpin _nextSpin;

	public ServerSpin()
	{
	}

	/// <summary>
	/// Reads the record at offset; _lastSize tells how many bytes it took.
	/// </summary>
	public ServerSpin(byte[] bytes, int offset, int numReels)
	{
		int pos = offset;
		byte flags = bytes[pos++];
		_paidSpin = (flags & FLAG_PAID) != 0;
		_specialSpinTag = (SpecialSpinTag)bytes[pos++];
		_winRatio = BitConverter.ToInt32(bytes, pos) / 100.0;
		pos += 4;

		_reelIndexes = new byte[numReels];
		Array.Copy(bytes, pos, _reelIndexes, 0, numReels);
		pos += numReels;

		if ((flags & FLAG_RSM) != 0)
		{
			_rsmSpinIndex = BitConverter.ToInt16(bytes, pos);
			pos += 2;
		}

		if ((flags & FLAG_MID_SPIN) != 0)
		{
			_rsmMidSpinOutcomeIndexes = new int[numReels];
			for (int i = 0; i < numReels; i++)
			{
				_rsmMidSpinOutcomeIndexes[i] = bytes[pos++];
			}
		}

		if ((flags & FLAG_EXTRAS) != 0)
		{
			int count = bytes[pos++];
			for (int i = 0; i < count; i++)
			{
				byte id = bytes[pos++];
				int length = bytes[pos++];
				ReadField(id, bytes, pos, length);
				pos += length;
			}
		}

		_lastSize = pos - offset;
	}

	private void ReadField(byte id, byte[] bytes, int pos, int length)
	{
		switch (id)
		{
			case FIELD_ALL_SYMBOL_TYPE_REPLACE:
				_allSymbolTypeReplace = (SymbolValue)bytes[pos];
				break;
			case FIELD_BONUS_WHEEL_SELECTIONS:
				_bonusWheelSelections = Slice(bytes, pos, length);
				break;
			case FIELD_CHANGED_SYMBOLS:
				_changedSymbols = ReadPositions(bytes, pos, length / 2);
				break;
			case FIELD_CLUSTER_SYMBOL:
				_clusterSymbol = (SymbolValue)bytes[pos];
				break;
			case FIELD_CLUSTERS:
			{
				List<SymbolPosition[]> clusters = new List<SymbolPosition[]>();
				int end = pos + length;
				while (pos < end)
				{
					int cells = bytes[pos++];
					clusters.Add(ReadPositions(bytes, pos, cells));
					pos += cells * 2;
				}
				_clusters = clusters.ToArray();
				break;
			}
			case FIELD_EXPAND_REELS:
				_expandReels = Slice(bytes, pos, length);
				break;
			case FIELD_FREE_SPINS_REEL_STRIP_PICK:
				_freeSpinsReelStripPickSymbol = (SymbolValue)bytes[pos];
				break;
			case FIELD_NEWLY_LOCKED_REEL:
				_newlyLockedReel = bytes[pos];
				break;
			case FIELD_REEL_SHIFT_NEW_SYMBOLS:
				_reelShiftNewReelSymbols = new SymbolValue[length];
				for (int i = 0; i < length; i++)
				{
					_reelShiftNewReelSymbols[i] = (SymbolValue)bytes[pos + i];
				}
				break;
			case FIELD_REEL_SHIFT_REMOVED_REEL:
				_reelShiftRemovedReel = bytes[pos];
				break;
			case FIELD_ALT_WIN_RATIO:
				_altWinRatio = BitConverter.ToInt32(bytes, pos) / 100.0;
				break;
			default:
				// Unknown fields are skipped by their length, so newer servers stay readable.
				break;
		}
	}

	private static byte[] Slice(byte[] bytes, int pos, int length)
	{
		byte[] slice = new byte[length];
		Array.Copy(bytes, pos, slice, 0, length);
		return slice;
	}

	private static SymbolPosition[] ReadPositions(byte[] bytes, int pos, int count)
	{
		SymbolPosition[] positions = new SymbolPosition[count];
		for (int i = 0; i < count; i++)
		{
			positions[i] = new SymbolPosition(bytes[pos + i * 2], bytes[pos + i * 2 + 1]);
		}
		return positions;
	}

	/// <summary>
	/// The checksum stored in the last 8 of the first length bytes.
	/// </summary>
	public static byte[] ExtractChecksumFromBytes(byte[] bytes, int length)
	{
		byte[] checksum = new byte[CHECKSUM_SIZE];
		if (length >= CHECKSUM_SIZE)
		{
			Array.Copy(bytes, length - CHECKSUM_SIZE, checksum, 0, CHECKSUM_SIZE);
		}
		return checksum;
	}

	/// <summary>
	/// The 64-bit FNV-1a hash, little-endian, of the first length bytes without the last 8.
	/// </summary>
	public static byte[] CreateChecksumFromBytes(byte[] bytes, int length)
	{
		const ulong OFFSET_BASIS = 14695981039346656037UL;
		const ulong PRIME = 1099511628211UL;
		ulong hash = OFFSET_BASIS;
		for (int i = 0; i < length - CHECKSUM_SIZE; i++)
		{
			hash ^= bytes[i];
			hash *= PRIME;
		}
		return BitConverter.GetBytes(hash);
	}

	public double GetRoundedWinRatio()
	{
		return Math.Round(_winRatio, 2);
	}

	/// <summary>
	/// The win ratio of this spin and of every spin chained after it.
	/// </summary>
	public double GetRoundedWinRatioForSequence()
	{
		double total = 0;
		for (ServerSpin spin = this; spin != null; spin = spin._nextSpin)
		{
			total += spin._winRatio;
		}
		return Math.Round(total, 2);
	}

	/// <summary>
	/// Compares the ratio the client played with the one the server expects; a difference over
	/// 0.1 is logged as an error.
	/// </summary>
	public bool VerifyWinRatio(double winRatio, bool useAltWinRatio)
	{
		double expected = useAltWinRatio ? _altWinRatio : _winRatio;
		if (Math.Abs(Math.Round(winRatio, 2) - Math.Round(expected, 2)) > WIN_RATIO_TOLERANCE)
		{
			FC.Debug.LogError("ServerSpin.VerifyWinRatio: win ratio mismatch! expected=" + expected.ToString("N2") + ", got=" + winRatio.ToString("N2") + ", " + ToString());
			return false;
		}
		return true;
	}

	public string GetJsonDump()
	{
		return JsonFx.Json.JsonWriter.Serialize(this);
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("idx=").Append(_idx);
		sb.Append(_paidSpin ? " paid" : " free");
		if (_specialSpinTag != SpecialSpinTag.None)
		{
			sb.Append(" tag=").Append(_specialSpinTag);
		}
		sb.Append(" winRatio=").Append(GetRoundedWinRatio().ToString("N2"));
		if (_reelIndexes != null)
		{
			sb.Append(" reels=");
			for (int i = 0; i < _reelIndexes.Length; i++)
			{
				sb.Append(i == 0 ? string.Empty : "-").Append(_reelIndexes[i]);
			}
		}
		if (_nextSpin != null)
		{
			sb.Append(" +next");
		}
		return sb.ToString();
	}
}
