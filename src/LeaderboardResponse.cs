using System;

/// <summary>
/// Answer to a score post: e is an error code (0 when fine, the device/guid mismatch code on a
/// conflict), p the prize pool, l the ranks around the player.
/// </summary>
public class LeaderboardResponse
{
	public double e;
	public double p;
	public LeaderboardRank[] l;

	public LeaderboardResponse() {}

	/// <summary>
	/// Drops empty rows and sorts the ranks best first, so l[0] is the top row shown.
	/// </summary>
	public void Setup()
	{
		if (l == null)
		{
			l = new LeaderboardRank[0];
			return;
		}
		l = Array.FindAll(l, rank => rank != null);
		Array.Sort(l, (a, b) => a.r.CompareTo(b.r));
	}
}
