/// <summary>
/// One payout band of a tournament: ranks rankStart to rankEnd (zero-based, inclusive) win coins
/// and xp.
/// </summary>
public class TournamentPayoutLevel
{
	public long rankStart;
	public long rankEnd;
	public ulong coins;
	public ulong xp;

	public TournamentPayoutLevel() {}
}
