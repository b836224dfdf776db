/*
 * Prize kinds in a progressive pick; None is 3, so the 0 default is Grail.
 */
namespace ProgressivePick
{
	public enum PrizeType
	{
		Grail,
		Coins,
		Skull,
		None,
		FreeSpins,
		RevealAll,
		Diamonds,
		Multiplier,
	}
}
