// Stand-in for the UnityRandom asset (URandom): a seeded MersenneTwister with Unity-style helpers.
using NPack;

public class UnityRandom
{
	public MersenneTwister _rand;

	public UnityRandom(int seed)
	{
		_rand = new MersenneTwister(seed);
	}

	/// <summary>A value in [0, 1], both ends included.</summary>
	public float Value()
	{
		return _rand.NextSingle(true);
	}

	/// <summary>A value from minValue up to but not including maxValue.</summary>
	public int Range(int minValue, int maxValue)
	{
		return _rand.Next(minValue, maxValue);
	}
}
