using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the tournament list, the tournament the player is playing (_data) and the player's
/// score in it. Scores are posted to the server while playing; once a joined tournament has
/// ended, its final result is fetched and the results screen shown. Data lives in _model.
/// </summary>
public class TournamentDataManager : MonoBehaviour
{
	public static TournamentDataManager instance;

	/// <summary>
	/// How long the results windows wait for the final score before offering to check later.
	/// </summary>
	public const int NUM_SECONDS_WAIT_FOR_DATA = 30;

	private const string GUEST_PICTURE_FOLDER = "images/Tournaments/";

	/// <summary>
	/// True once the first tournament list request has finished, whether it succeeded or not.
	/// </summary>
	public static bool _dataLoaded;

	/// <summary>
	/// Raised while a results window is up, so no second one is opened.
	/// </summary>
	public static bool _showingResults;

	/// <summary>
	/// The tournament the player is in, or null.
	/// </summary>
	public static Tournament _data
	{
		get { return instance != null && instance._model != null ? instance._model._data : null; }
	}

	public TournamentDataManagerModel _model = new TournamentDataManagerModel();

	public Tournament[] _tournaments;

	public bool _awaitingFinalResponse;

	public event Action<Tournament> TournamentStarted;

	public event Action<Tournament[]> ProgressiveLitesUpdated;

	public TournamentUserScore _finalUserScore
	{
		get { return _model._finalUserScore; }
	}

	/// <summary>
	/// Tournaments are switched on by the tuning data's unlock level; zero or less keeps them off.
	/// </summary>
	public bool _tournamentsOnTuning
	{
		get { return TuningDataManager._data != null && TuningDataManager._data.tournaments > 0; }
	}

	/// <summary>
	/// A tournament the player has scored in, kept until its final result has been shown.
	/// </summary>
	private class JoinedTournament
	{
		public Tournament _tournament;
		public TournamentStatistic _stats = new TournamentStatistic();
		public bool _finalRequested;
		public DateTime _retryTime;
	}

	/// <summary>
	/// A result that came back not final is asked for again after this long.
	/// </summary>
	private const int FINAL_RETRY_SECONDS = 60;

	private readonly Dictionary<string, JoinedTournament> _joined = new Dictionary<string, JoinedTournament>();
	private readonly List<FreeGifts> _progressiveGifts = new List<FreeGifts>();
	private readonly HashSet<string> _announcedKeys = new HashSet<string>();
	private readonly Dictionary<string, Sprite> _guestSprites = new Dictionary<string, Sprite>();
	private string _triedThemeId;
	private float _nextSendScoreTime;
	private float _nextCheckEndedTime;

	void Awake()
	{
		instance = this;
		_model.name = name;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		TryStartTournamentForLoadedTheme();

		if (_data != null)
		{
			if (ServerTimeManager.instance.GetServerTimeUtcNow() >= Tournament.ToUtc(_data.endTime))
			{
				EndTournament(true);
			}
			else if (Time.time >= _nextSendScoreTime)
			{
				_nextSendScoreTime = Time.time + (_data.IsProgressiveTournament()
					? TournamentDataManagerModel.POST_PROGRESSIVE_SCORE_UPDATE_TIME
					: TournamentDataManagerModel.SEND_SCORE_TIME);
				PostTournamentScore();
			}
		}

		if (Time.time >= _nextCheckEndedTime)
		{
			_nextCheckEndedTime = Time.time + TournamentDataManagerModel.TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS;
			CheckEndedTournaments();
		}
	}

	#region Loading

	public void LoadTournaments(bool findMyTournaments)
	{
		if (RemoteSaves.instance == null)
		{
			return;
		}
		_model._timeLastTournamentRefresh = DateTime.UtcNow;
		RemoteSaves.instance.GetTournaments(GotTournaments, findMyTournaments);
	}

	/// <summary>
	/// Takes a new list. The tournament being played is swapped for its fresh copy so its prize
	/// pool stays current; tournaments that have ended are dropped.
	/// </summary>
	public void GotTournaments(Tournament[] tournaments)
	{
		if (tournaments == null)
		{
			return;
		}

		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		var running = new List<Tournament>();
		for (int i = 0; i < tournaments.Length; i++)
		{
			var t = tournaments[i];
			if (t != null && now < Tournament.ToUtc(t.endTime))
			{
				running.Add(t);
			}
		}
		_tournaments = running.ToArray();
		_dataLoaded = true;

		for (int i = 0; i < _tournaments.Length; i++)
		{
			var t = _tournaments[i];
			if (_model._data != null && t.key == _model._data.key)
			{
				_model._data = t;
			}
			JoinedTournament joined;
			if (_joined.TryGetValue(t.key, out joined))
			{
				joined._tournament = t;
			}
		}

		AnnounceNewTournaments();

		if (ProgressiveLitesUpdated != null)
		{
			ProgressiveLitesUpdated(_tournaments);
		}
	}

	/// <summary>
	/// In the lobby, a running timed tournament the player has not been told about yet pops up
	/// once.
	/// </summary>
	private void AnnounceNewTournaments()
	{
		if (!TournamentDataManagerModel.TournamentsUnlocked() || UiManager.instance == null || UiManager.instance.InSlotMachine
		    || TournamentStartPopupWindow._isBlocked)
		{
			return;
		}

		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		for (int i = 0; i < _tournaments.Length; i++)
		{
			var t = _tournaments[i];
			if (!t.IsProgressiveTournament() && t.IsRunning(now) && _announcedKeys.Add(t.key))
			{
				TournamentStartPopupWindow.ShowPopup(t);
				return;
			}
		}
	}

	public int GetUnlockLevel()
	{
		return TuningDataManager._data != null ? TuningDataManager._data.tournaments : 0;
	}

	#endregion

	#region Finding tournaments

	public bool TournamentForThemeExists(string themeId)
	{
		return FindRunningTournament(themeId, false) != null;
	}

	public Tournament TryGetProgressiveTournament(string themeId)
	{
		return FindRunningTournament(themeId, true);
	}

	/// <summary>
	/// The tournament played on the theme: the current one when it covers the theme, otherwise
	/// any running one for it.
	/// </summary>
	public Tournament GetTournamentForTheme(string themeId)
	{
		if (_model._data != null && _model._data.IsForTheme(themeId))
		{
			return _model._data;
		}
		return FindRunningTournament(themeId, false);
	}

	public bool IsTournamentLiveOnTheme(string themeId)
	{
		return CanPlayInTournament(true) && _model._data.IsForTheme(themeId);
	}

	private Tournament FindRunningTournament(string themeId, bool progressiveOnly)
	{
		if (_tournaments == null)
		{
			return null;
		}
		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		for (int i = 0; i < _tournaments.Length; i++)
		{
			var t = _tournaments[i];
			if (t.IsRunning(now) && t.IsForTheme(themeId) && (!progressiveOnly || t.IsProgressiveTournament()))
			{
				return t;
			}
		}
		return null;
	}

	public static string GetTournamentTypeForKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		if (instance != null)
		{
			if (instance._model._data != null && instance._model._data.key == key)
			{
				return instance._model._data.type;
			}
			JoinedTournament joined;
			if (instance._joined.TryGetValue(key, out joined) && joined._tournament != null)
			{
				return joined._tournament.type;
			}
			if (instance._tournaments != null)
			{
				for (int i = 0; i < instance._tournaments.Length; i++)
				{
					if (instance._tournaments[i].key == key)
					{
						return instance._tournaments[i].type;
					}
				}
			}
		}
		return Tournament.TYPE_TIMED;
	}

	#endregion

	#region State of the current tournament

	/// <summary>
	/// With requireRunning, the current tournament must also be inside its start and end times.
	/// </summary>
	public bool TournamentActive(bool requireRunning = false)
	{
		var data = _model._data;
		return data != null && (!requireRunning || data.IsRunning(ServerTimeManager.instance.GetServerTimeUtcNow()));
	}

	public bool CanPlayInTournament(bool includeProgressive = true)
	{
		var data = _model._data;
		return data != null
		       && TournamentDataManagerModel.TournamentsUnlocked()
		       && data.IsRunning(ServerTimeManager.instance.GetServerTimeUtcNow())
		       && (includeProgressive || !data.IsProgressiveTournament());
	}

	/// <summary>
	/// Playing in the tournament with a bet at or above its minimum, so spins score.
	/// </summary>
	public bool IsBettingInTournament(bool includeProgressive = true)
	{
		if (!CanPlayInTournament(includeProgressive) || SlotMachine.instance == null || SlotMachine.instance._model == null)
		{
			return false;
		}
		return SlotMachine.instance._model.GetBetAmount() >= _model._data.minBetAmount;
	}

	public bool ProgressiveTournamentActive()
	{
		return CanPlayInTournament(true) && _model._data.IsProgressiveTournament();
	}

	public bool IsTournamentKeyStillValid(string key)
	{
		return !string.IsNullOrEmpty(key) && CanPlayInTournament(true) && _model._data.key == key;
	}

	/// <summary>
	/// The ante the tournament adds on top of a bet, antePercent of it. With checkBetting, a bet
	/// below the tournament's minimum pays none.
	/// </summary>
	public double GetBetAnteAmount(double bet, bool checkBetting = false)
	{
		if (!CanPlayInTournament(true) || _model._data.antePercent <= 0)
		{
			return 0;
		}
		if (checkBetting && bet < _model._data.minBetAmount)
		{
			return 0;
		}
		return Math.Round(bet * _model._data.antePercent / 100d);
	}

	#endregion

	#region Points

	public bool GuamStyleTournamentPoints()
	{
		return CanPlayInTournament(false) && _model._data.pointsStyle == Tournament.STYLE_GUAM;
	}

	public bool PrivivoStyleTournamentPoints()
	{
		return CanPlayInTournament(false) && _model._data.pointsStyle == Tournament.STYLE_PRIVIVO;
	}

	/// <summary>
	/// Points per coin in a Guam-style tournament, where wins are paid in points; 1 otherwise.
	/// </summary>
	public double GetTournamentPointsRatioGuam()
	{
		return GuamStyleTournamentPoints() ? GetPointsRatio() : 1d;
	}

	public double CheckPointsToCoinsGuam(double amount)
	{
		return GuamStyleTournamentPoints() ? amount / GetPointsRatio() : amount;
	}

	public double CheckPointsToCoinsPrivivo(double amount)
	{
		return PrivivoStyleTournamentPoints() ? amount / GetPointsRatio() : amount;
	}

	/// <summary>
	/// Points a coin payout scores. In a Guam-style tournament the payout already is points.
	/// </summary>
	public double GetTournamentPointsForPayout(double payout)
	{
		if (_model._data == null)
		{
			return 0;
		}
		if (GuamStyleTournamentPoints())
		{
			return payout;
		}
		return payout * GetPointsRatio();
	}

	private double GetPointsRatio()
	{
		return _model._data != null && _model._data.pointsRatio > 0 ? _model._data.pointsRatio : 1d;
	}

	public void AddPointsToModel(double points, bool updateView = true)
	{
		var joined = GetCurrentJoined();
		if (joined == null || points <= 0)
		{
			return;
		}
		joined._stats.score += points;
		_model._lastUpdateScore = joined._stats.score;
		if (updateView)
		{
			AddPointsToView(points);
		}
	}

	public void AddBetScore(double bet)
	{
		var joined = GetCurrentJoined();
		if (joined == null)
		{
			return;
		}
		joined._stats.totalBet += bet;
		joined._stats.numSpins++;
	}

	public void AddPointsToView(double points)
	{
		if (TournamentGameUiFCE.instance != null)
		{
			TournamentGameUiFCE.instance.AddPlayerPoints(points);
		}
	}

	private JoinedTournament GetCurrentJoined()
	{
		var data = _model._data;
		if (data == null)
		{
			return null;
		}
		JoinedTournament joined;
		if (!_joined.TryGetValue(data.key, out joined))
		{
			joined = new JoinedTournament { _tournament = data };
			_joined.Add(data.key, joined);
		}
		return joined;
	}

	#endregion

	#region Starting and ending

	/// <summary>
	/// Once a theme has loaded with the player asking to enter its tournament, that tournament
	/// becomes the current one.
	/// </summary>
	private void TryStartTournamentForLoadedTheme()
	{
		if (_model._data != null || UiManager.instance == null || !UiManager.instance.InSlotMachine
		    || !UiManager.instance._enterTournament || SlotMachine.instance == null || !SlotMachine.instance._themeLoaded)
		{
			_triedThemeId = null;
			return;
		}

		var themeId = SlotMachine.instance._themeId;
		if (string.IsNullOrEmpty(themeId) || themeId == _triedThemeId)
		{
			return;
		}
		_triedThemeId = themeId;

		var tournament = GetTournamentForTheme(themeId);
		if (tournament != null && TournamentDataManagerModel.TournamentsUnlocked())
		{
			StartTournament(tournament);
		}
	}

	private void StartTournament(Tournament tournament)
	{
		_model._data = tournament;
		_model._lastSentScore = 0;
		_model._lastSentBet = 0;
		_model._lastUpdateScore = 0;
		_model._leaderboardRanks = null;
		var joined = GetCurrentJoined();
		_model._lastUpdateScore = joined._stats.score;
		_nextSendScoreTime = Time.time;

		if (TournamentStarted != null)
		{
			TournamentStarted(tournament);
		}

		// A guest is asked to connect so the leaderboard can show their name; a bet below the
		// tournament's minimum is offered the raise.
		if (!SocialNetworkFacebook._loggedIn)
		{
			UiManager.instance.ShowTournamentFacebookIdentityScreen();
		}
		if (CanPlayInTournament(false) && !IsBettingInTournament(false))
		{
			UiManager.instance.ShowTournamentBetDialog();
		}
	}

	/// <summary>
	/// Leaves the current tournament after posting its last score. When its time ran out, the
	/// final result is asked for straight away and the results screen opened.
	/// </summary>
	public void EndTournament(bool timeRanOut)
	{
		var data = _model._data;
		if (data == null)
		{
			return;
		}

		PostTournamentScore();
		_model._data = null;
		_triedThemeId = null;

		if (timeRanOut)
		{
			CheckEndedTournaments();
		}
	}

	/// <summary>
	/// Asks for the final result of every joined timed tournament that has ended.
	/// </summary>
	private void CheckEndedTournaments()
	{
		if (RemoteSaves.instance == null || _awaitingFinalResponse)
		{
			return;
		}

		var now = ServerTimeManager.instance.GetServerTimeUtcNow();
		foreach (var kvp in _joined)
		{
			var joined = kvp.Value;
			if (joined._finalRequested || now < joined._retryTime || joined._tournament == null || joined._tournament.IsProgressiveTournament()
			    || now < Tournament.ToUtc(joined._tournament.endTime) || (_model._data != null && _model._data.key == kvp.Key))
			{
				continue;
			}
			if (joined._stats.numSpins == 0)
			{
				joined._finalRequested = true;
				continue;
			}

			joined._finalRequested = true;
			_awaitingFinalResponse = true;
			_model._finalUserScore = null;
			RemoteSaves.instance.PostTournamentScoreFinal(GotFinalScore, kvp.Key, joined._stats.score, joined._stats.totalBet);
			if (!_showingResults && UiManager.instance != null)
			{
				UiManager.instance.ShowTournamentResultsScreen();
			}
			return;
		}
	}

	private void GotFinalScore(TournamentUserScore score)
	{
		_model._finalUserScore = score;
		_awaitingFinalResponse = false;
	}

	/// <summary>
	/// A result that is final is done with; one that is not is asked for again a minute later.
	/// </summary>
	public void RemoveTournamentFromCheckingList(string key, bool final)
	{
		if (string.IsNullOrEmpty(key))
		{
			return;
		}
		JoinedTournament joined;
		if (!_joined.TryGetValue(key, out joined))
		{
			return;
		}
		if (final)
		{
			_joined.Remove(key);
		}
		else
		{
			joined._finalRequested = false;
			joined._retryTime = ServerTimeManager.instance.GetServerTimeUtcNow().AddSeconds(FINAL_RETRY_SECONDS);
		}
	}

	/// <summary>
	/// Loads the ranks around the player's (the final results of an ended tournament, or the live
	/// leaderboard) and opens the ranking screen.
	/// </summary>
	public void ShowRankingScreen(string key, bool final, int rank)
	{
		if (RemoteSaves.instance != null && !string.IsNullOrEmpty(key))
		{
			int around = TournamentDataManagerModel.NUM_TOURNAMENT_SLOTS;
			if (final)
			{
				RemoteSaves.instance.GetResultsForTournament(_model.GotTournamentRanks, key, Math.Min(rank, around), around);
			}
			else
			{
				RemoteSaves.instance.GetScores(_model.GotTournamentRanks, key, Math.Max(0, rank - around), around * 2 + 1);
			}
		}
		UiManager.instance.ShowTournamentRankingScreen();
	}

	#endregion

	#region Posting scores

	/// <summary>
	/// Posts the player's score in the current tournament, unless nothing changed since the last
	/// post.
	/// </summary>
	public void PostTournamentScore()
	{
		var joined = GetCurrentJoined();
		if (joined == null || RemoteSaves.instance == null)
		{
			return;
		}
		var stats = joined._stats;
		if (stats.score == _model._lastSentScore && stats.totalBet == _model._lastSentBet && _model._leaderboardRanks != null)
		{
			return;
		}
		_model._lastSentScore = stats.score;
		_model._lastSentBet = stats.totalBet;

		if (_model._data.IsProgressiveTournament())
		{
			RemoteSaves.instance.PostTournamentScore(GotLeaderboard, _model._data.key, stats.score, stats.totalBet, GotProgressiveResponse);
		}
		else
		{
			RemoteSaves.instance.PostTournamentScore(GotLeaderboard, _model._data.key, stats.score, stats.totalBet);
		}
	}

	private void GotLeaderboard(LeaderboardResponse response)
	{
		if (_model._data == null)
		{
			return;
		}
		if (response.p > 0)
		{
			_model._data.prizePool = response.p;
		}
		_model.GotTournamentRanks(response.l);
		if (TournamentGameUiFCE.instance != null)
		{
			TournamentGameUiFCE.instance.SetRanks(_model._leaderboardRanks);
		}
	}

	private void GotProgressiveResponse(ProgressiveTournamentResponse response)
	{
		if (_tournaments == null)
		{
			return;
		}
		for (int i = 0; i < _tournaments.Length; i++)
		{
			var t = _tournaments[i];
			if (t.key == response.n)
			{
				t.prizePool = response.p;
			}
			for (int j = 0; j < response.t.Length; j++)
			{
				if (response.t[j] != null && response.t[j].key == t.key)
				{
					t.prizePool = response.t[j].prizePool;
				}
			}
		}
		if (ProgressiveLitesUpdated != null)
		{
			ProgressiveLitesUpdated(_tournaments);
		}
	}

	/// <summary>
	/// The prize pool of a progressive tournament; before the list has loaded, the amount saved
	/// for it on the last run.
	/// </summary>
	public double GetProgressiveLitePrizePool(string key)
	{
		if (_tournaments != null)
		{
			for (int i = 0; i < _tournaments.Length; i++)
			{
				if (_tournaments[i].key == key)
				{
					return _tournaments[i].prizePool;
				}
			}
		}

		var log = DataPersister.instance != null ? DataPersister.instance._log : null;
		if (log != null && log.jackpotThemeToKey != null && log.jackpotAmounts != null)
		{
			foreach (var kvp in log.jackpotThemeToKey)
			{
				double amount;
				if (kvp.Value == key && log.jackpotAmounts.TryGetValue(kvp.Key, out amount))
				{
					return amount;
				}
			}
		}
		return 0;
	}

	#endregion

	#region Progressive jackpot

	/// <summary>
	/// Tournament gifts from the server. Progressive jackpot wins wait here until a bonus game
	/// claims them.
	/// </summary>
	public void TournamentGiftsReceived(List<FreeGifts> gifts)
	{
		if (gifts == null)
		{
			return;
		}
		for (int i = 0; i < gifts.Count; i++)
		{
			var gift = gifts[i];
			if (gift != null && gift.isProgressive && !gift.claimed && !_progressiveGifts.Contains(gift))
			{
				_progressiveGifts.Add(gift);
			}
		}
	}

	public bool CanWinProgressive()
	{
		return ProgressiveTournamentActive() && IsBettingInTournament(true);
	}

	/// <summary>
	/// Claims the oldest progressive jackpot gift into the saved balance (the jackpot window shows
	/// it) and returns its amount, or 0 when there is none.
	/// </summary>
	public double TryClaimProgressiveGift()
	{
		while (_progressiveGifts.Count > 0)
		{
			var gift = _progressiveGifts[0];
			_progressiveGifts.RemoveAt(0);
			if (gift.claimed)
			{
				continue;
			}
			double amount = (ulong)gift.quantity;
			Brain.instance._credits.AddCredits(amount, false, CreditBalanceModel.Giver.SlotMachineWin);
			gift.ClaimGiftComplete(true, false);
			return amount;
		}
		return 0;
	}

	#endregion

	public Sprite GetGuestSprite(string guid)
	{
		if (string.IsNullOrEmpty(guid))
		{
			return null;
		}
		var pictureName = TournamentDataManagerModel.GetGuestPictureName(guid);
		Sprite sprite;
		if (!_guestSprites.TryGetValue(pictureName, out sprite))
		{
			sprite = Resources.Load<Sprite>(GUEST_PICTURE_FOLDER + pictureName);
			_guestSprites[pictureName] = sprite;
		}
		return sprite;
	}
}
