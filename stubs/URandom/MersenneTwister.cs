// Stand-in for NPack's MersenneTwister (used by URandom): a real MT19937 generator.
using System;

namespace NPack
{
	public class MersenneTwister : Random
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MatrixA = 0x9908b0dfU;
		private const uint UpperMask = 0x80000000U;
		private const uint LowerMask = 0x7fffffffU;

		private readonly uint[] _mt = new uint[N];
		private int _mti;

		public MersenneTwister(int seed)
		{
			Init((uint)seed);
		}

		public MersenneTwister() : this(Environment.TickCount)
		{
		}

		private void Init(uint seed)
		{
			_mt[0] = seed;
			for (_mti = 1; _mti < N; _mti++)
				_mt[_mti] = 1812433253U * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti;
		}

		private uint GenerateUInt32()
		{
			uint y;
			if (_mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (_mt[kk] & UpperMask) | (_mt[kk + 1] & LowerMask);
					_mt[kk] = _mt[kk + M] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				}
				for (; kk < N - 1; kk++)
				{
					y = (_mt[kk] & UpperMask) | (_mt[kk + 1] & LowerMask);
					_mt[kk] = _mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				}
				y = (_mt[N - 1] & UpperMask) | (_mt[0] & LowerMask);
				_mt[N - 1] = _mt[M - 1] ^ (y >> 1) ^ ((y & 1U) * MatrixA);
				_mti = 0;
			}

			y = _mt[_mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		/// <summary>A value from 0 to int.MaxValue, both included (MT's genrand_int31).</summary>
		public override int Next()
		{
			return (int)(GenerateUInt32() >> 1);
		}

		/// <summary>A value from 0 up to but not including maxValue.</summary>
		public override int Next(int maxValue)
		{
			if (maxValue < 0)
				throw new ArgumentOutOfRangeException("maxValue");
			if (maxValue <= 1)
				return 0;
			return (int)(NextDouble() * maxValue);
		}

		/// <summary>A value from minValue up to but not including maxValue.</summary>
		public override int Next(int minValue, int maxValue)
		{
			if (maxValue < minValue)
				throw new ArgumentOutOfRangeException("maxValue");
			if (maxValue == minValue)
				return minValue;
			return (int)(NextDouble() * ((long)maxValue - minValue)) + minValue;
		}

		/// <summary>A value in [0, 1) (MT's genrand_real2).</summary>
		public override double NextDouble()
		{
			return GenerateUInt32() * (1.0 / 4294967296.0);
		}

		protected override double Sample()
		{
			return NextDouble();
		}

		/// <summary>A value in [0, 1], one included (MT's genrand_real1).</summary>
		public float NextSingle(bool includeOne)
		{
			if (includeOne)
				return (float)(GenerateUInt32() * (1.0 / 4294967295.0));
			return (float)NextDouble();
		}
	}
}
