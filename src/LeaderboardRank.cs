/// <summary>
/// One row of a tournament leaderboard as the server sends it: r rank, s score, g player guid,
/// n display name, f Facebook id (empty for guests).
/// </summary>
public class LeaderboardRank
{
	public double r;
	public double s;
	public string g;
	public string n;
	public string f;
	public string guestPicture;

	public LeaderboardRank() {}

	public bool IsCurrentPlayer()
	{
		return DataPersister.instance != null
		       && DataPersister.instance._data != null
		       && !string.IsNullOrEmpty(g)
		       && g == DataPersister.instance._data.guid;
	}

	public override string ToString()
	{
		return string.Format("#{0} {1} ({2}) {3:N0}", r, n, g, s);
	}
}
