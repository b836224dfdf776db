using System;

/// <summary>
/// Committed at the start of every session (data load, or a return after 30 minutes away): stores
/// the running client version, counts the session and records the day played in lpd/lpds.
/// </summary>
public class PersistedDataChangeInfoSetAppVersion : PersistedDataChangeInfoBase
{
	/// <summary>
	/// lpds keeps one bit per day, bit 0 being lpd; older days shift up and fall off after 32.
	/// </summary>
	public const int TRACKED_DAYS = 32;

	public int _appVersion;
	public DateTime _date;

	public static void Commit(PersistedData pd)
	{
		var change = new PersistedDataChangeInfoSetAppVersion();
		change._appVersion = DataPersister._clientGameVersionOverride > 0 ? DataPersister._clientGameVersionOverride : AppVersion._VersionNumber;
		change._date = (ServerTimeManager.instance != null ? ServerTimeManager.instance.GetServerTimeLocal(false) : DateTime.Now).Date;
		change.Apply(pd);
	}

	private void Apply(PersistedData pd)
	{
		pd.clientGameVersion = _appVersion;
		pd.numSessions++;

		int daysSinceLastPlayed = (int)Math.Min((_date - pd.lpd.Date).TotalDays, TRACKED_DAYS);
		if (daysSinceLastPlayed > 0)
		{
			pd.lpds = daysSinceLastPlayed >= TRACKED_DAYS ? 1 : (pd.lpds << daysSinceLastPlayed) | 1;
			pd.lpd = _date;
		}
	}
}
