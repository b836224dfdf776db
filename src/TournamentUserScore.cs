using System.Collections.Generic;
using System.Text;

/// <summary>
/// The player's result in one tournament. rank is zero-based; final is false while the server is
/// still calculating. Prize gifts come either as gifts (a FreeGiftResponse in json) or already
/// parsed in giftList.
/// </summary>
public class TournamentUserScore : ValidatingMessage
{
	public string guid;
	public string key;
	public string machine;
	public string displayName;
	public double score;
	public long rank;
	public bool final;
	public ulong coinPrize;
	public ulong xpPrize;
	public int trophies;
	public ulong nextPayoutCoins;
	public long nextPayoutLevel;
	public string gifts;
	public List<FreeGifts> giftList;

	private static StringBuilder sb = new StringBuilder();

	public TournamentUserScore() {}

	public FreeGiftResponse ParseGifts()
	{
		if (string.IsNullOrEmpty(gifts))
			return null;
		return HelperMethods.ParseJson<FreeGiftResponse>(gifts);
	}

	public void SetupThemes()
	{
		key = GameGenieHelper.ReplaceTournamentTheme(key);
		machine = GameGenieHelper.ReplaceTournamentTheme(machine);
	}

	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(guid);
		sb.Append(",");
		sb.Append(key);
		sb.Append(",");
		sb.Append(score.ToString("r"));
		sb.Append(",");
		sb.Append(rank);
		sb.Append(",");
		sb.Append(final);
		sb.Append(",");
		sb.Append(coinPrize);
		sb.Append(",");
		sb.Append(xpPrize);
		return sb.ToString();
	}

	public override string ToString()
	{
		return string.Format("key({0}) machine({1}) score({2:N0}) rank({3}) final({4}) coins({5:N0}) xp({6:N0})", key, machine, score, rank, final, coinPrize, xpPrize);
	}
}
