// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble): a double kept as its bits XOR-ed with a key, used as a plain double.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredDouble : IEquatable<ObscuredDouble>, IComparable<ObscuredDouble>, IComparable, IFormattable
	{
		private static long cryptoKey = 210987L;

		private long currentCryptoKey;
		private long hiddenValue;

		private ObscuredDouble(double value)
		{
			currentCryptoKey = cryptoKey;
			hiddenValue = BitConverter.DoubleToInt64Bits(value) ^ currentCryptoKey;
		}

		public static void SetNewCryptoKey(long newKey)
		{
			cryptoKey = newKey;
		}

		/// <summary>
		/// Unlike Anti-Cheat Toolkit, this stub keeps no decoy copy and never reports a changed
		/// value to a cheating detector; reading only undoes the XOR.
		/// </summary>
		private double InternalDecrypt()
		{
			return BitConverter.Int64BitsToDouble(hiddenValue ^ currentCryptoKey);
		}

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble value) { return value.InternalDecrypt(); }

		public static ObscuredDouble operator ++(ObscuredDouble input) { return new ObscuredDouble(input.InternalDecrypt() + 1); }
		public static ObscuredDouble operator --(ObscuredDouble input) { return new ObscuredDouble(input.InternalDecrypt() - 1); }

		public bool Equals(ObscuredDouble other) { return InternalDecrypt().Equals(other.InternalDecrypt()); }
		public override bool Equals(object obj) { return obj is ObscuredDouble && Equals((ObscuredDouble)obj); }
		public override int GetHashCode() { return InternalDecrypt().GetHashCode(); }
		public int CompareTo(ObscuredDouble other) { return InternalDecrypt().CompareTo(other.InternalDecrypt()); }
		public int CompareTo(object obj) { return obj is ObscuredDouble ? CompareTo((ObscuredDouble)obj) : InternalDecrypt().CompareTo(obj); }

		public override string ToString() { return InternalDecrypt().ToString(); }
		public string ToString(string format) { return InternalDecrypt().ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return InternalDecrypt().ToString(format, provider); }
	}
}
