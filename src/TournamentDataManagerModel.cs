/*
 * Defines per-player tournament counters and a tournament model holding the leaderboard, history,
 * payouts and last sent values. Static helpers convert bets to points, derive guest names and
 * pictures from a guid hash, build theme icon paths and check the unlock level.
 */
using System;
using CjLib;
using FC;
using JetBrains.Annotations;
using Random = UnityEngine.Random;


public class TournamentStatistic
{
	public double totalBet = 0;
	public double score = 0;
	public int numSpins = 0;
	public int numBigWins = 0;
	public double bonusGameDiamonds = 0;
}

public class TournamentDataManagerModel
{
	public const int   TOURNAMENT_REFRESH_TIME_SECONDS      = 5;
	public const int   TOURNAMENT_REFRESH_LONG_TIME_SECONDS = 15;
	public const int   NUM_TOURNAMENT_SLOTS                 = 4;
	public const int   NUM_GUEST_PICTURES                   = 8;
	public const int   PAYOUT_REQUEST_SECONDS               = 5;
	public const float TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS = 10.0f;
	public const float SEND_SCORE_TIME                      = 5.0f;
	public const float GET_PROGRESSIVE_DATA_TIME            = 5.0f;
	public const float POST_PROGRESSIVE_SCORE_UPDATE_TIME   = 5.0f;
	public const float TOURNAMENT_POST_SCORE_UPDATE_TIME    = 2.5f;
	public const float TOURNAMENT_RESULTS_SCREEN_TIMER      = 5.0f;
	public string                  name;
    public Tournament              _data;

    public LeaderboardRank[]       _leaderboardRanks;
    public TournamentUserScore[]   _tournamentHistory;

    public TournamentPayoutLevel[] _payouts;
    public double                  _lastSentScore       = 0;
    public double                  _lastSentBet         = 0;
    public double                  _lastUpdateScore     = 0;
    public TournamentUserScore     _finalUserScore;

    private float                  _progressiveGiftExpirationTime;

    public DateTime                _timeLastPayoutsSent;
    public DateTime                _timeLastTournamentRefresh;

    /// <summary>
    /// Missing names and every picture are derived from each rank's g value before the array is
    /// stored.
    /// </summary>
    public void GotTournamentRanks(LeaderboardRank[] ranks)
    {
        for (int i = 0; i < ranks.Length; ++i)
        {
            if (string.IsNullOrEmpty(ranks[i].n))
                ranks[i].n = GetGuestName(ranks[i].g);
            ranks[i].guestPicture = GetGuestPictureName(ranks[i].g);
        }

        _leaderboardRanks = ranks;
    }

    public static double GetBigWinPointsForBet(double bet)
    {
        // Math.Round rounds halves to even, so a bet of 25 gives 2.5, which rounds to 2.
        return Math.Round(bet / 10);
    }

    public static double GetNormalPointsForBet(double bet)
    {
        // For a bet of 1024, 1024 × log2(1024) = 10240, and 10240^0.30 ≈ 15.96. Dividing by 3
        // gives about 5.32, which rounds to 5.
        return Math.Round(Math.Pow(bet * Math.Log(bet, 2), 0.30)/3);
    }

    public static double GetBonusReelPointsForBet(double bet)
    {
        return GetNormalPointsForBet(bet) * 2;
    }

    public static double GetBonusGameBasePointsForBet(double bet)
    {
        return bet / 10;
    }

    public static string GetGuestName(string guid)
    {
        // Pads the absolute hash with zeros to five digits and keeps the first four, so a hash of
        // 42 gives "Guest 4200".
        string hashString = Math.Abs(guid.GetHashCode()).ToString();
        while (hashString.Length < 5)
            hashString += "0";
        return $"Guest {hashString.Substring(0, 4)}";
    }

    public static string GetGuestPictureName(string guid)
    {
        // The same hash selects one of eight pictures, guest-0 to guest-7.
        return $"guest-{Math.Abs(guid.GetHashCode()) % NUM_GUEST_PICTURES}";
    }

    public static string IconFilenameForTheme(string theme)
    {
        return $"images/Tournaments/icon_{theme}.png";
    }

    public static string IconFilenameForThemeSmall(string theme)
    {
        return $"images/Tournaments/icon_{theme}_small.png";
    }

    public static bool TournamentsUnlocked()
    {
        // Tournaments unlock when the tuning value is positive and the player's XP level is at
        // least that value.
        return TuningDataManager._data != null && TuningDataManager._data.tournaments > 0 &&
               TuningDataManager._data.tournaments <= DataPersister.instance._data.xpLevel;
    }
}
