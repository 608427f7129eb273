/// <summary>
/// MT19937 pseudo-random generator. The same seed always gives the same sequence, which battle
/// replays and config commands with a "seed" parameter rely on.
/// </summary>
public class MersenneTwister
{
	private const int N = 624;
	private const int M = 397;
	private const uint MATRIX_A = 0x9908b0dfU;
	private const uint UPPER_MASK = 0x80000000U;
	private const uint LOWER_MASK = 0x7fffffffU;

	private readonly uint[] mt = new uint[N];
	private int mti = N + 1;

	public MersenneTwister(uint seed)
	{
		init_genrand(seed);
	}

	private void init_genrand(uint s)
	{
		mt[0] = s;
		for (mti = 1; mti < N; mti++)
		{
			mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
		}
	}

	/// <summary>
	/// The next 32-bit output of the generator.
	/// </summary>
	private uint genrand_int32()
	{
		uint y;

		if (mti >= N)
		{
			int kk;
			for (kk = 0; kk < N - M; kk++)
			{
				y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
				mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
			}
			for (; kk < N - 1; kk++)
			{
				y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
				mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);
			}
			y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
			mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MATRIX_A : 0U);

			mti = 0;
		}

		y = mt[mti++];

		y ^= (y >> 11);
		y ^= (y << 7) & 0x9d2c5680U;
		y ^= (y << 15) & 0xefc60000U;
		y ^= (y >> 18);

		return y;
	}

	/// <summary>
	/// A non-negative int: the next output's upper 31 bits.
	/// </summary>
	public int Next()
	{
		return (int)(genrand_int32() >> 1);
	}

	/// <summary>
	/// An int from minValue (inclusive) to maxValue (exclusive), scaled from the next output on
	/// [0,1). Returns minValue when the range is empty.
	/// </summary>
	public int Next(int minValue, int maxValue)
	{
		if (maxValue <= minValue)
		{
			return minValue;
		}
		long range = (long)maxValue - minValue;
		return (int)(minValue + (long)(genrand_int32() * (1.0 / 4294967296.0) * range));
	}
}
