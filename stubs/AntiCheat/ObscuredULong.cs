// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredULong): a ulong kept XOR-ed with a key, used as a plain ulong.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredULong : IEquatable<ObscuredULong>, IComparable<ObscuredULong>, IComparable, IFormattable
	{
		private static ulong cryptoKey = 444443UL;

		private ulong currentCryptoKey;
		private ulong hiddenValue;

		private ObscuredULong(ulong value)
		{
			currentCryptoKey = cryptoKey;
			hiddenValue = value ^ currentCryptoKey;
		}

		public static void SetNewCryptoKey(ulong newKey)
		{
			cryptoKey = newKey;
		}

		/// <summary>
		/// Reading only reverses the XOR in this stub, whereas Anti-Cheat Toolkit also checks a
		/// decoy copy and raises its cheating detector on a mismatch.
		/// </summary>
		private ulong InternalDecrypt()
		{
			return hiddenValue ^ currentCryptoKey;
		}

		public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
		public static implicit operator ulong(ObscuredULong value) { return value.InternalDecrypt(); }
		public static explicit operator int(ObscuredULong value) { return (int)value.InternalDecrypt(); }
		public static explicit operator double(ObscuredULong value) { return value.InternalDecrypt(); }

		public static ObscuredULong operator ++(ObscuredULong input) { return new ObscuredULong(input.InternalDecrypt() + 1); }
		public static ObscuredULong operator --(ObscuredULong input) { return new ObscuredULong(input.InternalDecrypt() - 1); }

		public bool Equals(ObscuredULong other) { return InternalDecrypt() == other.InternalDecrypt(); }
		public override bool Equals(object obj) { return obj is ObscuredULong && Equals((ObscuredULong)obj); }
		public override int GetHashCode() { return InternalDecrypt().GetHashCode(); }
		public int CompareTo(ObscuredULong other) { return InternalDecrypt().CompareTo(other.InternalDecrypt()); }
		public int CompareTo(object obj) { return obj is ObscuredULong ? CompareTo((ObscuredULong)obj) : InternalDecrypt().CompareTo(obj); }

		public override string ToString() { return InternalDecrypt().ToString(); }
		public string ToString(string format) { return InternalDecrypt().ToString(format); }
		public string ToString(string format, IFormatProvider provider) { return InternalDecrypt().ToString(format, provider); }
	}
}
