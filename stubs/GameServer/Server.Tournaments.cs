// Stand-in for the game's server: the tournaments it runs (from Assets/Server/tournaments.json), the scores it is sent, their ranks and payouts, and the progressive pools.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using JsonFx.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private sealed class Entry
		{
			public string Guid;
			public string Name;
			public double Score;
			public double Bet;
		}

		private sealed class Running
		{
			public JObject Data;
			public string Key;
			public DateTime Start;
			public DateTime End;
			public double Pool;
			public readonly List<Entry> Scores = new List<Entry>();
		}

		private List<Running> _tournaments;
		private readonly List<FreeGifts> _tournamentGifts = new List<FreeGifts>();

		/// <summary>The shipped tournaments, their times made from now when first asked for.</summary>
		private List<Running> RunningTournaments()
		{
			if (_tournaments != null)
				return _tournaments;
			_tournaments = new List<Running>();
			string text = ServerDataText("tournaments");
			if (text == null)
				return _tournaments;
			DateTime now = DateTime.UtcNow;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			foreach (JObject data in (JArray)JObject.Parse(text)["tournaments"])
			{
				Running t = new Running { Data = data, Key = (string)data["key"], Start = now.AddMinutes((double)data["startMinutes"]), End = now.AddMinutes((double)data["endMinutes"]), Pool = (double)data["prizePool"] };
				foreach (JObject rival in (JArray)data["rivals"] ?? new JArray())
					t.Scores.Add(new Entry { Guid = (string)rival["g"], Name = (string)rival["n"], Score = (double)rival["s"] });
				_tournaments.Add(t);
			}
			return _tournaments;
		}

		/// <summary>The tournaments as the game lists them, signed for the player's guid and the request's rid.</summary>
		private Tournament[] TournamentList(string guid, int rid)
		{
			return RunningTournaments().Select(t =>
			{
				Tournament tournament = new Tournament { guid = guid, key = t.Key, theme = (string)t.Data["theme"], type = (string)t.Data["type"], startTime = t.Start, endTime = t.End, prizePool = t.Pool, minBetAmount = (double)t.Data["minBetAmount"], rid = rid };
				tournament.SetHash();
				return tournament;
			}).ToArray();
		}

		private Running FindTournament(string key)
		{
			return RunningTournaments().FirstOrDefault(t => t.Key == key);
		}

		/// <summary>Keeps a player's score, ranked best first.</summary>
		private Entry PostScore(Running t, string guid, double score, double bet)
		{
			Entry entry = t.Scores.FirstOrDefault(e => e.Guid == guid);
			if (entry == null)
				t.Scores.Add(entry = new Entry { Guid = guid });
			entry.Score = score;
			entry.Bet = bet;
			t.Scores.Sort((a, b) => b.Score.CompareTo(a.Score));
			return entry;
		}

		private static LeaderboardRank[] Ranks(Running t, int from, int count)
		{
			List<LeaderboardRank> ranks = new List<LeaderboardRank>();
			for (int i = Math.Max(0, from); i < t.Scores.Count && ranks.Count < count; i++)
				ranks.Add(new LeaderboardRank { r = i + 1, s = t.Scores[i].Score, g = t.Scores[i].Guid, n = t.Scores[i].Name, f = string.Empty });
			return ranks.ToArray();
		}

		/// <summary>The payout bands of a tournament: their share of the prize pool.</summary>
		private static TournamentPayoutLevel[] Payouts(Running t, double pool)
		{
			return ((JArray)t.Data["payout"] ?? new JArray()).Select(p => new TournamentPayoutLevel { rankStart = (long)p["rankStart"], rankEnd = (long)p["rankEnd"], coins = (ulong)(pool * (double)p["percent"] / 100d) }).ToArray();
		}

		/// <summary>A player's result: rank and prize from the scores held, the prize as a coin gift.</summary>
		private TournamentUserScore Result(Running t, string guid, int rid)
		{
			long rank = t.Scores.FindIndex(e => e.Guid == guid);
			TournamentPayoutLevel level = Payouts(t, t.Pool).FirstOrDefault(p => rank >= p.rankStart && rank <= p.rankEnd);
			TournamentUserScore score = new TournamentUserScore { guid = guid, key = t.Key, machine = (string)t.Data["theme"], score = rank < 0 ? 0 : t.Scores[(int)rank].Score, rank = rank, final = true, coinPrize = level == null ? 0 : level.coins, rid = rid };
			if (score.coinPrize > 0)
				score.gifts = JsonWriter.Serialize(new FreeGiftResponse { freeGifts = new List<FreeGifts> { Gift(guid, score.coinPrize, false) } });
			score.SetHash();
			return score;
		}

		private static FreeGifts Gift(string guid, ulong coins, bool progressive)
		{
			return new FreeGifts { guid = guid, giftGuid = System.Guid.NewGuid().ToString("N"), prizeId = (int)TreasurePrizeType.CoinVariableAmount, quantity = coins, createdDate = DateTime.UtcNow, isTournament = true, isProgressive = progressive };
		}

		/// <summary>
		/// A progressive pool grows by its share of the bet posted since the player's last post;
		/// once it reaches its must-hit amount the poster wins it (a gift sent with the next
		/// save's gifts) and it starts again.
		/// </summary>
		private void Contribute(Running t, Entry entry, double previousBet)
		{
			t.Pool += Math.Max(0, entry.Bet - previousBet) * (double)t.Data["contributionPercent"] / 100d;
			if (t.Pool < (double)t.Data["mustHitBy"])
				return;
			_tournamentGifts.Add(Gift(entry.Guid, (ulong)t.Pool, true));
			t.Pool = (double)t.Data["prizePool"];
		}

		/// <summary>The progressive jackpots a player has won, handed over once.</summary>
		private void TournamentGifts(string guid, FreeGiftResponse gifts)
		{
			gifts.freeGifts.AddRange(_tournamentGifts.Where(g => g.guid == guid));
			_tournamentGifts.RemoveAll(g => g.guid == guid);
		}

		private string Leaderboard(string api, NameValueCollection form, NameValueCollection query)
		{
			if (api == "/list")
				return JsonWriter.Serialize(TournamentList(form["guid"], Int(form["rid"])));
			Running t = FindTournament(form["k"] ?? query["tournamentKey"] ?? query["key"]);
			switch (api)
			{
				case "/postscore":
				case "/postprogressivescore":
				case "/postscorefinal":
					if (t == null)
						return null;
					Entry entry = t.Scores.FirstOrDefault(e => e.Guid == form["g"]);
					double previousBet = entry == null ? 0 : entry.Bet;
					entry = PostScore(t, form["g"], Double(form["s"]), Double(form["b"]));
					if (api == "/postscorefinal")
						return JsonWriter.Serialize(Result(t, form["g"], Int(form["rid"])));
					if (api == "/postscore")
					{
						int slots = TournamentDataManagerModel.NUM_TOURNAMENT_SLOTS;
						return JsonWriter.Serialize(new LeaderboardResponse { p = t.Pool, l = Ranks(t, Math.Min(t.Scores.IndexOf(entry) - slots / 2, t.Scores.Count - slots), slots) });
					}
					Contribute(t, entry, previousBet);
					return JsonWriter.Serialize(new ProgressiveTournamentResponse { n = t.Key, p = t.Pool, t = TournamentList(form["g"], 0).Where(x => x.IsProgressiveTournament()).ToArray() });
				case "/myscores":
					return JsonWriter.Serialize(RunningTournaments().Where(x => x.Scores.Any(e => e.Guid == query["playerGuid"])).Select(x => Result(x, query["playerGuid"], 0)).ToArray());
				case "/scores":
					return t == null ? "[]" : JsonWriter.Serialize(Ranks(t, Int(query["startRank"]), Int(query["numScores"])));
				case "/results":
					if (t == null)
						return "[]";
					int rank = t.Scores.FindIndex(e => e.Guid == query["playerGuid"]);
					return JsonWriter.Serialize(Ranks(t, rank - Int(query["ranksAbove"]), Int(query["ranksAbove"]) + Int(query["ranksBelow"]) + 1));
				case "/payout":
					return JsonWriter.Serialize(Payouts(RunningTournaments().First(x => x.Data["payout"] != null), Double(query["prizePool"])));
				case "/payoutwithkey":
					return t == null ? "[]" : JsonWriter.Serialize(Payouts(t, t.Pool));
			}
			return null;
		}
	}
}
