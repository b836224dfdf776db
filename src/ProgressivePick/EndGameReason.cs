/*
 * Why a progressive pick game ended, with Unknown as the 0 default.
 */
namespace ProgressivePick
{
	public enum EndGameReason
	{
		Unknown,
		OutOfLives,
		JackpotWin,
	}
}
