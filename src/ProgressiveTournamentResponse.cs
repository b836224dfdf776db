/// <summary>
/// Answer to a progressive score post: n the tournament key (or the device/guid mismatch code),
/// p the jackpot's prize pool, t every progressive tournament with its current pool.
/// </summary>
public class ProgressiveTournamentResponse
{
	public string n;
	public double p;
	public Tournament[] t;

	public ProgressiveTournamentResponse() {}

	public void SetupThemes()
	{
		n = GameGenieHelper.ReplaceTournamentTheme(n);
		if (t == null)
		{
			t = new Tournament[0];
			return;
		}
		for (int i = 0; i < t.Length; i++)
		{
			if (t[i] != null)
			{
				t[i].SetupData();
			}
		}
	}
}
