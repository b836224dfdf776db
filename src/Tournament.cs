using System;
using System.Text;

/// <summary>
/// One tournament as the server lists it. The list is signed for the player's guid and the
/// request's rid, so ValidateMessage checks it was made for this request.
/// </summary>
public class Tournament : ValidatingMessage
{
	public const string TYPE_TIMED = "timed";
	public const string TYPE_PROGRESSIVE = "progressive";
	public const string STYLE_COINS = "coins";
	public const string STYLE_GUAM = "guam";
	public const string STYLE_PRIVIVO = "privivo";

	public string guid;
	public string key;
	public string theme;
	public string supportedThemes;
	public string type;
	public string pointsStyle;
	public double pointsRatio;
	public double antePercent;
	public DateTime startTime;
	public DateTime endTime;
	public double durationMinutes;
	public double prizePool;
	public double minBetAmount;
	public double maxBetAmount;

	private static StringBuilder sb = new StringBuilder();

	public Tournament() {}

	/// <summary>
	/// Progressive tournaments run on and pay a shared jackpot instead of ranking players.
	/// </summary>
	public bool IsProgressiveTournament()
	{
		return type == TYPE_PROGRESSIVE;
	}

	public bool IsForTheme(string themeId)
	{
		if (string.IsNullOrEmpty(themeId))
			return false;
		if (theme == themeId)
			return true;
		if (string.IsNullOrEmpty(supportedThemes))
			return false;
		// supportedThemes is a comma separated list of theme ids.
		foreach (var t in supportedThemes.Split(','))
		{
			if (t.Trim() == themeId)
				return true;
		}
		return false;
	}

	public bool IsRunning(DateTime utcNow)
	{
		return ToUtc(startTime) <= utcNow && utcNow < ToUtc(endTime);
	}

	/// <summary>
	/// Server times are UTC; one read without a zone is taken as UTC, not as local time.
	/// </summary>
	public static DateTime ToUtc(DateTime time)
	{
		return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
	}

	/// <summary>
	/// Called once the message has been validated: keys and themes go through the theme
	/// replacement, and the duration is taken from the start and end times when the server sent
	/// none.
	/// </summary>
	public void SetupData()
	{
		key = GameGenieHelper.ReplaceTournamentTheme(key);
		theme = GameGenieHelper.ReplaceTournamentTheme(theme);
		if (!string.IsNullOrEmpty(supportedThemes))
			supportedThemes = GameGenieHelper.ReplaceTournamentTheme(supportedThemes);
		else
			supportedThemes = theme;
		if (string.IsNullOrEmpty(type))
			type = TYPE_TIMED;
		if (string.IsNullOrEmpty(pointsStyle))
			pointsStyle = STYLE_COINS;
		if (pointsRatio <= 0)
			pointsRatio = 1;
		if (durationMinutes <= 0)
			durationMinutes = (endTime - startTime).TotalMinutes;
	}

	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(key);
		sb.Append(",");
		sb.Append(theme);
		sb.Append(",");
		sb.Append(type);
		sb.Append(",");
		sb.AppendSpecial(startTime);
		sb.Append(",");
		sb.AppendSpecial(endTime);
		sb.Append(",");
		sb.Append(prizePool.ToString("r"));
		sb.Append(",");
		sb.Append(minBetAmount.ToString("r"));
		sb.Append(",");
		sb.Append(maxBetAmount.ToString("r"));
		return sb.ToString();
	}

	public override string ToString()
	{
		return string.Format("key({0}) theme({1}) type({2}) start({3}) end({4}) prizePool({5:N0})", key, theme, type, startTime, endTime, prizePool);
	}
}
