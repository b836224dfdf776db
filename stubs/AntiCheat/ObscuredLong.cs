// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredLong): a long kept XOR-ed with a key, used as a plain long.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredLong : IEquatable<ObscuredLong>, IComparable<ObscuredLong>, IComparable, IFormattable
	{
		private static long cryptoKey = 444442L;

		private long currentCryptoKey;
		private long hiddenValue;

		private ObscuredLong(long value)
		{
			currentCryptoKey = cryptoKey;
			hiddenValue = value ^ currentCryptoKey;
		}

		public static void SetNewCryptoKey(long newKey)
		{
			cryptoKey = newKey;
		}

		/// <summary>
		/// Plain XOR only; the library's type additionally keeps a decoy value and reports
		/// tampering to its cheating detector, which never happens in this stub.
		/// </summary>
		private long InternalDecrypt()
		{
			return hiddenValue ^ currentCryptoKey;
		}

		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.InternalDecrypt(); }

		public static ObscuredLong operator ++(ObscuredLong input) { return new ObscuredLong(input.InternalDecrypt() + 1); }
		public static ObscuredLong operator --(ObscuredLong input) { return new ObscuredLong(input.InternalDecrypt() - 1); }

		public bool Equals(ObscuredLong other) { return InternalDecrypt() == other.InternalDecrypt(); }
		public override bool Equals(object obj) { return obj is ObscuredLong && Equals((ObscuredLong)obj); }
		public override int GetHashCode() { return InternalDecrypt().GetHashCode(); }
		public int CompareTo(ObscuredLong other) { return InternalDecrypt().CompareTo(other.InternalDecrypt()); }
		public int CompareTo(object obj) { return obj is ObscuredLong ? CompareTo((ObscuredLong)obj) : InternalDecrypt().CompareTo(obj); }

		public override string ToString() { return InternalDecrypt().ToString(); }
		public string ToString(string format) { return InternalDecrypt().ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return InternalDecrypt().ToString(format, provider); }
	}
}
