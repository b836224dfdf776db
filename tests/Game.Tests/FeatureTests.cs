using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ProgressivePick;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The feature jobs on top of the slot machine: promotions and their buffs, tournaments,
	/// trophy cards, VIP levels, the daily gift and the bonus games' models, run
	/// on a booted game (save, tuning, server time) and, where a spin is needed, a 3x5 machine.
	/// </summary>
	public class FeatureTests : TestEngine
	{
		readonly TuningData _tuningBefore = TuningDataManager._data;
		readonly bool _fullyLoadedBefore = Brain._fullyLoaded;
		readonly bool _smallBetsBefore = BetAmountManager._smallBetsEnabled;
		readonly bool _serverSpinsBefore = ServerSpinsManager._useServerSpinsOverride;
		readonly object _loadingScreenHiddenBefore = typeof(PromoManager).GetField("_loadingScreenHidden", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		// Server time is pinned so that promo and buff times are exact.
		static readonly DateTime Start = new DateTime(2030, 6, 15, 12, 0, 0, DateTimeKind.Utc);

		// Three VIP tiers: 100 points to leave Bronze, 250 more to leave Silver; Gold is the last.
		const string VipTiers = "Bronze,100,0,1,0,0,0,0,0,0,0\nSilver,250,0,1.5,0,0.5,0,0,0,0,0\nGold,1000,0,2,0,1,0,0,0,0,0";

		bool _promosStarted;
		bool _cardsStarted;
		SlotMachineModel _model;
		SlotMachineThemeConfig _theme;

		public FeatureTests()
		{
			TuningDataManager._data = null;
		}

		public override void Dispose()
		{
			if (_cardsStarted)
			{
				// Tuning without cards empties the collection's tables for the tests that follow.
				TuningDataManager.instance.GotTuningData(new TuningData());
				CardManagerModel.ClearLastCardGrant();
				CardManagerModel.ClearLastTrophyGrant();
				CardManagerModel._justCompletedSeason = false;
				SetStatic(typeof(CardManagerModel), "_initialized", false);
			}
			if (_promosStarted)
			{
				PromoManager.ResetState();
				PromoManager.ResetSaveTimer();
				SetStatic(typeof(PromoManager), "_allPromos", null);
				SetStatic(typeof(PromoManager), "_sortedPromos", null);
				SetStatic(typeof(PromoManager), "_activePromos", new List<PromoInfo>());
				SetStatic(typeof(PromoManager), "_coinStores", new List<PromoInfo>());
				SetStatic(typeof(PromoManager), "_validPromoQueue", new List<PromoInfo>());
				SetStatic(typeof(PromoManager), "_promoTilesOnly", new List<PromoInfo>());
				SetStatic(typeof(PromoManager), "_gotPromosCor", null);
				SetStatic(typeof(PromoManager), "_consecPromoShows", 0);
				SetStatic(typeof(PromoManager), "_loadingScreenHidden", _loadingScreenHiddenBefore);
			}
			if (_model != null)
			{
				_theme._id += "-unloaded";
				ServerSpinsManager.OnSlotMachineLoad(_theme);
				ServerSpinsManager.ResetNeedSpinsThemeId();
				BetAmountManager.LoadTuningData(new TuningData());
				SlotMachine.instance = null;
			}
			ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.None;
			ProgressivePickGameModel._fullGameTrigger = false;
			PiggyBankModel._currentLevelInfo = null;
			BetAmountManager._smallBetsEnabled = _smallBetsBefore;
			ServerSpinsManager._useServerSpinsOverride = _serverSpinsBefore;
			Brain._fullyLoaded = _fullyLoadedBefore;
			TuningDataManager._data = _tuningBefore;
			UiManager.instance = null;
			base.Dispose();
		}

		static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
		}

		// ---- the game a test needs, as the loading flow builds it ----

		static TuningData Tuning()
		{
			return new TuningData { _vipRawData = VipTiers, tournaments = 1, dailyBase = 1000, skus = "coins_1,1.99\nvip_1,4.99" };
		}

		/// <summary>
		/// Brain, save, tuning, server time at Start and the VIP model; with machine, a 3x5 machine
		/// (five lines, reels Low1..Mid1) loaded with bets of 100 and 200 at 100.
		/// </summary>
		void Game(bool machine = false, TuningData tuning = null)
		{
			var go = new GameObject("Brain");
			go.AddComponent<GameSettings>();
			var brain = go.AddComponent<Brain>();
			go.AddComponent<RemoteSaves>();
			new DataPersister().Update();
			go.AddComponent<TuningDataManager>();
			go.AddComponent<TournamentDataManager>();
			go.AddComponent<QuestManager>();
			go.AddComponent<ReelSpinManager>();
			go.AddComponent<FreeGiftManager>();
			DataPersister.instance.Start();
			brain._credits = new CreditBalanceModel(CreditBalanceModel.CreditType.Coins, false);
			brain._gems = new CreditBalanceModel(CreditBalanceModel.CreditType.Gems, false);
			go.AddComponent<ExpManager>()._progressBar = new GameObject("Bar").AddComponent<ProgressBar>();
			new ServerTimeManager().SetServerTime(Start);
			new VipManagerModel(brain);
			TuningDataManager.instance.GotTuningData(tuning ?? Tuning());

			var uiGo = new GameObject("UiManager");
			uiGo.SetActive(false);
			UiManager.instance = uiGo.AddComponent<UiManager>();
			if (!machine)
				return;

			var reels = new ReelsConfig { _configuration = ReelsConfig.ReelsConfiguration.Reels3x5, _Reels = new ReelsConfig.Reel[5] };
			for (int i = 0; i < 5; i++) reels._Reels[i] = new ReelsConfig.Reel();
			go.AddComponent<ReelsConfigData>()._configs = new[] { reels };

			_theme = new GameObject("Theme").AddComponent<SlotMachineThemeConfig>();
			_theme._id = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_theme._reelConfigId = ReelsConfig.ReelsConfiguration.Reels3x5;
			_theme._symbols = new Symbol[0];
			string strip = "[\"Low1\",\"Low2\",\"Low3\",\"Low4\",\"Mid1\"]";
			_theme._tuningConfig = new TextAsset("{\"paylines\":[[0,0,0,0,0],[1,1,1,1,1],[2,2,2,2,2],[0,1,2,1,0],[2,1,0,1,2]],"
				+ "\"payouts\":[{\"symbol\":\"Low1\",\"pays\":[0,0,50,100,250]},{\"symbol\":\"Low2\",\"pays\":[0,0,50,100,250]},{\"symbol\":\"Mid1\",\"pays\":[0,0,100,200,500]}],"
				+ "\"reels\":{\"reel\":[" + string.Join(",", Enumerable.Repeat(strip, 5)) + "]}}");

			var viewGo = new GameObject("Machine");
			viewGo.SetActive(false);
			var view = viewGo.AddComponent<SlotMachine>();
			SlotMachine.instance = view;
			QuestManager.instance.StartNewQuest(null);
			brain._slotMachine = view;
			_model = new SlotMachineModel(brain, view);
			view._model = _model;
			view._spinResolver = _model._spinResolver;
			typeof(SlotMachineModel).GetMethod("SetupForTheme", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_model, new object[] { _theme });
			BetAmountManager.LoadTuningData(new TuningData { _bal = "*\t1\t100,200" });
			_model.UpdateBetAmounts();
			DataPersister.instance._data.numCoins = 100000;
		}

		static void At(double minutes)
		{
			ServerTimeManager.instance.SetServerTime(Start.AddMinutes(minutes));
		}

		/// <summary>A gift from the server claimed in the gift box.</summary>
		static void ClaimGift(TreasurePrizeType type, ulong quantity, string extraData = null)
		{
			var gift = new FreeGifts { giftGuid = Guid.NewGuid().ToString(), prizeId = (int)type, quantity = quantity, extraData = extraData };
			new GiftBoxModel(Brain.instance, FreeGiftManager.instance).ProcessGift(gift, ServerTimeManager.instance.GetServerTimeUtcNow());
		}

		/// <summary>
		/// A paid spin whose server spin stops reels 1-3 on Mid1, Low1, Low2 rows: 4000 at a bet of 100.
		/// </summary>
		void SpinPaying4000()
		{
			var record = new List<byte> { 1, 0 };
			record.AddRange(BitConverter.GetBytes(4000));
			record.AddRange(new byte[] { 4, 4, 4, 0, 1 });
			ulong hash = 14695981039346656037UL;
			foreach (byte b in record) { hash ^= b; hash *= 1099511628211UL; }
			record.AddRange(BitConverter.GetBytes(hash));
			ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, _theme, record.ToArray());

			_model.PayCreditsToSpin();
			_model.GenerateAndApplyFinalBoard();
			Assert.Equal(4000, _model._currentSpinResultSummary._totalPayout, 6);
		}

		// ---- promotions ----

		static PromoInfo Promo(string id, PromoInfo.PromoType type, params PromoAction[] actions)
		{
			bool store = type == PromoInfo.PromoType.CoinStore || type == PromoInfo.PromoType.VipData;
			return new PromoInfo
			{
				_id = id, _url = store ? null : id, _promoType = type, _triggerType = PromoInfo.TriggerType.Auto,
				_startDateUTC = Start.AddDays(-1), _endDateUTC = Start.AddHours(3),
				_comboInfo = new[] { new PromoInfo.ComboInfo { _sku = store ? id + "_1" : null, _coinAmount = 1000, _promoActions = actions } },
			};
		}

		/// <summary>An invisible promo: triggering it activates it and starts its double quest-xp buff for 30 minutes.</summary>
		static PromoInfo DoubleXpPromo()
		{
			PromoInfo promo = Promo("double", PromoInfo.PromoType.Sale,
				new PromoAction { _type = (int)PromoAction.ActionType.Invisible },
				new PromoAction { _type = (int)PromoAction.ActionType.PassiveBuff, _giftType = (int)PromoAction.GiftType.QuestExp, _amount = 2, _intData = 30 });
			promo._activeMinutes = 60;
			return promo;
		}

		/// <summary>
		/// The store is up with its skus and the server's promos (with the coin and VIP stores it
		/// always sends) have been taken in once the game is fully loaded.
		/// </summary>
		void StartPromos(params PromoInfo[] promos)
		{
			foreach (string field in new[] { "_storeController", "_storeExtensionProvider" })
				typeof(IapManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			new FCDiskUtility(true).Add(IapManager.SKUS_CACHE, Encoding.UTF8.GetBytes(TuningDataManager._data.skus));
			new GameObject("IapManager").AddComponent<IapManager>().GetSkusFromCache();
			SubscriptionManager.GotTuningData(TuningDataManager._data);
			Brain._fullyLoaded = true;
			_promosStarted = true;
			// No lobby in these tests: the promos wait in Transition, as before the loading screen hides.
			SetStatic(typeof(PromoManager), "_loadingScreenHidden", false);
			PromoManager.ResetState();

			var all = new List<PromoInfo> { Promo("coins", PromoInfo.PromoType.CoinStore), Promo("vip", PromoInfo.PromoType.VipData) };
			all.AddRange(promos);
			PromoManager.GotPromos(all.ToArray());
			EngineLoop.RunFrames(5);
			Assert.False(PromoManager.IsWaitingForData);
		}

		static Quest WinQuest()
		{
			BetAmountManager._smallBetsEnabled = false;
			DataPersister.instance._data._dailyChallengeDate = ServerTimeManager.instance.GetServerTimeLocal();
			Quest quest = Quest.ParseQuest("Sonic\t3\tWinX\t\tWin %m\t100\t200\t300\t5000\t10000\t20000\t1000\t5\t2\t\t");
			QuestManager.instance.StartNewQuest(quest);
			return quest;
		}

		[Fact]
		public void AutoTriggeredInvisiblePromoStartsItsBuffWhichDoublesQuestProgressUntilItRunsOut()
		{
			Game();
			StartPromos(DoubleXpPromo());
			DataPersister.instance._data.numSpins = PromoManager.MIN_SPINS;
			Quest quest = WinQuest();

			Assert.True(PromoManager.TriggerPromo(PromoInfo.TriggerType.Auto));
			quest.AddProgress(10, 5000);
			Assert.Equal(20, quest._progress);
			Assert.Contains(PromoManager.GetActivePromos(), p => p._id == "double");

			At(31);
			quest.AddProgress(10, 5000);
			Assert.Equal(30, quest._progress);
		}

		[Theory]
		[InlineData(40, 0, 0, false, 2f, 2f)]    // shown again once its show window has passed
		[InlineData(39, 0, 0, false, 1f, 1f)]    // auto promos wait for 40 spins
		[InlineData(40, 1, 0, false, 2f, 1f)]    // at its show limit
		[InlineData(40, 0, 120, false, 2f, 1f)]  // still cooling down
		[InlineData(40, 0, 0, true, 1f, 1f)]     // bought: its display group is blocked
		public void AutoTriggerActivatesAPromoOnlyAfterEnoughSpinsWithinItsLimitsAndCooldown(int spins, int maxShows, int cooldown, bool bought, float buffFirst, float buffLater)
		{
			Game();
			PromoInfo promo = DoubleXpPromo();
			promo._maxShows = maxShows;
			promo._cooldownMinutes = cooldown;
			StartPromos(promo);
			DataPersister.instance._data.numSpins = spins;
			if (bought)
				promo.HandlePurchased();

			PromoManager.TriggerPromo(PromoInfo.TriggerType.Auto);
			Assert.Equal(buffFirst, PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp));

			At(61);
			PromoManager.TriggerPromo(PromoInfo.TriggerType.Auto);
			Assert.Equal(buffLater, PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp));
		}

		[Theory]
		[InlineData(60, true, 10, PromoInfo.TriggerType.Active, true)]
		[InlineData(60, true, 10, PromoInfo.TriggerType.Auto, false)]   // shown 10 minutes ago: cooling down
		[InlineData(60, true, 40, PromoInfo.TriggerType.Auto, true)]
		[InlineData(60, true, 70, PromoInfo.TriggerType.Active, false)] // its hour of showing is over
		[InlineData(60, false, 0, PromoInfo.TriggerType.Active, false)] // never shown, so never started
		[InlineData(0, false, 170, PromoInfo.TriggerType.Active, true)] // no show window: its dates
		[InlineData(0, false, 190, PromoInfo.TriggerType.Active, false)] // past its end
		public void PromoIsListedOnlyWhileActiveAndOffCooldown(int activeMinutes, bool shown, int minutesLater, PromoInfo.TriggerType trigger, bool listed)
		{
			Game();
			PromoInfo sale = Promo("sale", PromoInfo.PromoType.Sale);
			sale._activeMinutes = activeMinutes;
			sale._cooldownMinutes = 30;
			StartPromos(sale);
			if (shown)
				sale.SetPromoActiveTimes();

			At(minutesLater);

			Assert.Equal(listed, PromoManager.GetActivePromosOfType(trigger, PromoInfo.PromoType.Sale).Contains(sale));
		}

		[Fact]
		public void SecondBuffOfTheSameKindExtendsTheRunningOneWhichIsDroppedOnceOver()
		{
			Game();
			var buff = new PromoAction { _type = (int)PromoAction.ActionType.PassiveBuff, _giftType = (int)PromoAction.GiftType.QuestExp, _amount = 2, _intData = 30 };
			int updates = 0;
			Action counted = () => updates++;
			PromoAction.OnPassiveActionsUpdated += counted;
			try
			{
				buff.StartPassive();
				buff.StartPassive();
				At(50);
				Assert.Equal(2f, PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp));
				Assert.Equal(1f, PromoAction.GetPassiveBuffMod(PromoAction.GiftType.Exp));
				Assert.Single(DataPersister.instance._data.passivePromoActions);

				At(61);
				Assert.Equal(1f, PromoAction.GetPassiveBuffMod(PromoAction.GiftType.QuestExp));
				PromoAction.VerifyPassives();
				Assert.Empty(DataPersister.instance._data.passivePromoActions);
				Assert.Equal(3, updates);
			}
			finally
			{
				PromoAction.OnPassiveActionsUpdated -= counted;
			}
		}

		// ---- tournaments ----

		static Tournament Running(string theme, string style, double minBet, double ante = 0)
		{
			return new Tournament
			{
				key = "t-1", theme = theme, supportedThemes = theme, type = Tournament.TYPE_TIMED, pointsStyle = style, pointsRatio = 2,
				minBetAmount = minBet, antePercent = ante, startTime = ServerTimeManager.instance.GetServerTimeUtcNow().AddHours(-1), endTime = ServerTimeManager.instance.GetServerTimeUtcNow().AddHours(1),
			};
		}

		/// <summary>The player came into the machine to play its tournament, which the list has.</summary>
		void EnterTournament(Tournament tournament)
		{
			UiManager.instance._state = UiState.SlotMachine;
			UiManager.instance._enterTournament = true;
			SlotMachine.instance._themeLoaded = true;
			TournamentDataManager.instance.GotTournaments(new[] { tournament });
			EngineLoop.RunFrame();
			Assert.Same(tournament, TournamentDataManager._data);
		}

		[Theory]
		[InlineData(Tournament.STYLE_COINS, 0, 8000, 100)]
		[InlineData(Tournament.STYLE_GUAM, 0, 4000, 100)]  // the payout already is points
		[InlineData(Tournament.STYLE_COINS, 200, 0, 0)]    // a bet under the minimum scores nothing
		public void SpinInATournamentScoresItsPayoutByThePointsStyleAndPostsScoreAndBet(string style, double minBet, double points, double bet)
		{
			Game(machine: true);
			EnterTournament(Running(_theme._id, style, minBet));

			SpinPaying4000();
			TournamentDataManager.instance.PostTournamentScore();

			Assert.Equal(points, _model._currentSpinResultSummary._tournamentPoints);
			Assert.Equal(points, TournamentDataManager.instance._model._lastSentScore);
			Assert.Equal(bet, TournamentDataManager.instance._model._lastSentBet);
		}

		[Theory]
		[InlineData(0, 109, true)]    // 100 and its 10% ante
		[InlineData(0, 110, false)]
		[InlineData(200, 100, false)] // a bet under the tournament's minimum pays no ante
		public void TournamentAnteIsOwedOnTopOfABetAtItsMinimum(double minBet, double coins, bool outOfCoins)
		{
			Game(machine: true);
			EnterTournament(Running(_theme._id, Tournament.STYLE_COINS, minBet, 10));
			DataPersister.instance._data.numCoins = coins;

			Assert.Equal(outOfCoins, _model.CheckForOutOfCoins());
		}

		// ---- trophy cards ----

		/// <summary>
		/// Season 1: trophy 10 needs cards 1-5 (one star), trophy 20 card 6 (three stars); season 2:
		/// trophy 30 needs card 7 (two stars). Drop tables weigh star counts from one up.
		/// </summary>
		void StartCards(params int[] owned)
		{
			TuningData tuning = Tuning();
			tuning._tcc = "1\tA\t1\t10\n2\tB\t1\t10\n3\tC\t1\t10\n4\tD\t1\t10\n5\tE\t1\t10\n6\tF\t3\t20\n7\tG\t2\t30";
			tuning._tct = "10\t1\tFirst\t1000\t0\t0\t1,2,3,4,5\n20\t1\tSecond\t5000\t0\t0\t6\n30\t2\tNext\t1000\t0\t0\t7";
			tuning._tcd = "common\t1\nrare\t0\t1\nepic\t0\t0\t1";
			tuning._tcs = "season\t1\nunlockLevel\t1";
			Game(tuning: tuning);
			_cardsStarted = true;
			SetStatic(typeof(CardManagerModel), "_initialized", false);
			CardManagerModel.Init();
			foreach (int card in owned)
				DataPersister.instance._data._collectedCards[card.ToString()] = 1;
			CardManagerModel.ClearLastCardGrant();
			CardManagerModel.ClearLastTrophyGrant();
		}

		[Theory]
		[InlineData("common", "1,2,3,4,5")] // cards not owned yet come first
		[InlineData("rare", "1,2,3,4,5")]   // no two-star card this season: one-star cards instead
		[InlineData("unknown", "")]         // an unknown drop table gives nothing
		public void CardsAreDrawnByStarsFromTheSeasonPreferringNewOnes(string dropTable, string expected)
		{
			StartCards();
			UnityEngine.Random.InitState(3);

			List<CollectableCard> got = CardManagerModel.GetRandomCards(5, dropTable, true);

			Assert.Equal(expected, string.Join(",", got.Select(c => c.Number).OrderBy(n => n)));
			Assert.Equal(got.Count, DataPersister.instance._data._collectedCards.Count);
		}

		// ---- VIP ----

		[Theory]
		[InlineData(99u, 0, 99, 0)]
		[InlineData(350u, 2, 0, 2)]
		[InlineData(5000u, 2, 4650, 2)]  // Gold is the last tier
		public void VipPointsRaiseTheLevelThroughTheTunedTiersAndEachTierGainedUnlocksThemesForADay(ulong points, int level, int pointsInLevel, int tiersGained)
		{
			Game();
			VipManagerModel vip = Brain.instance._vipManagerModel;
			var levelUps = new List<int>();
			vip._onVipLevelUp += levelUps.Add;

			ClaimGift(TreasurePrizeType.VIPPoints, points);

			Assert.Equal(level, vip.GetCurrentLevel());
			Assert.Equal(pointsInLevel, vip.GetCurrentPointsForLevel());
			Assert.Equal(tiersGained == 0 ? new int[0] : new[] { tiersGained }, levelUps);
			Assert.Equal(24 * tiersGained, Brain.instance._pd.vipAllThemesUnlockHours);
			Assert.Equal(tiersGained > 0, vip.AllThemesUnlocked);
		}

		// ---- daily gift ----

		[Theory]
		[InlineData(5, 6, 0, 1000, 0)]   // the seventh day starts the week again
		[InlineData(5, 0, 100, 1500, 1)] // Silver's free gift multiplier is 1.5
		[InlineData(1, 0, 0, 0, 0)]      // first session: the first gift waits a day
		public void DailyGiftIsCollectedOnceADayForTheVipMultipliedBaseAndAdvancesItsWeekStreak(int sessions, int streak, float vipPoints, double paid, int streakAfter)
		{
			Game(machine: true);
			GameSettings.instance._isClassic = true;
			new GameObject("Spew").AddComponent<SpewManager>();
			DailyGiftController daily = new GameObject("DailyGift").AddComponent<DailyGiftController>();
			PersistedData pd = DataPersister.instance._data;
			pd.numSessions = sessions;
			pd.daysPlayedInARow = streak;
			pd.vipPoints = vipPoints;
			pd.numCoins = 0;
			bool ready = paid > 0;

			Assert.Equal(ready, daily.GetGift());
			Assert.False(daily.GetGift());
			Assert.Equal(paid, (double)pd.numCoins);
			Assert.Equal(streakAfter, pd.daysPlayedInARow);

			DateTime next = ready ? ServerTimeManager.instance.GetServerTimeLocal().Date.AddDays(1).ToUniversalTime() : Start.AddDays(1);
			ServerTimeManager.instance.SetServerTime(next.AddSeconds(-5));
			Assert.False(daily._IsGiftReady);
			ServerTimeManager.instance.SetServerTime(next.AddSeconds(5));
			Assert.True(daily._IsGiftReady);
		}

		// ---- bonus games ----

		const string CluePrizes = "prizes\t10\t5\t2\ncomplete\t3\nchests\t15\n";

		[Fact]
		public void SimulatorPaysTheClueGamesWinningPanelTimesTheBet()
		{
			Game(machine: true);
			_model._lastBetAmount = 100;
			var prefab = new GameObject("Clue");
			prefab.SetActive(false);
			ClueBonusGame clue = prefab.AddComponent<ClueBonusGame>();
			clue._configWeights = new TextAsset(CluePrizes + "weights\t0\t1\t0\nwild\t0\nbump\t0");

			Assert.Equal(500, MiniGameBase.GetCalculator(prefab)(1));
		}

		[Fact]
		public void ClueGameEndsWhenAPanelFirstHasItsCluesAndPaysTheBiggestCompletedPrize()
		{
			Game(machine: true);
			_model._lastBetAmount = 100;
			UnityEngine.Random.InitState(5);
			// The middle panel pays most, so a Wild that completes panels together must pick it.
			string weights = "prizes\t5\t10\t2\ncomplete\t3\nchests\t15\nweights\t3\t2\t1\nwild\t1\nbump\t4\t2";

			for (int game = 0; game < 200; game++)
			{
				var clue = new ClueBonusGameModel(weights, false);
				var prizes = new List<double> { 5, 10, 2 };
				var clues = new int[3];
				for (int step = 1; step < clue._steps.Count; step++)
				{
					Assert.All(clues, c => Assert.True(c < 3));
					ClueBonusGameModel.Prize prize = clue._steps[step]._prize;
					if (prize == ClueBonusGameModel.Prize.Bump)
						prizes = prizes.Select(p => p * 2).ToList();
					else if (prize == ClueBonusGameModel.Prize.Wild)
						clues = clues.Select(c => c + 1).ToArray();
					else
						clues[prize - ClueBonusGameModel.Prize.FirstPrize]++;
					Assert.Equal(prizes, clue._steps[step]._prizes);
					Assert.Equal(clues, clue._steps[step]._clues);
				}
				double best = Enumerable.Range(0, 3).Where(i => clues[i] >= 3).Max(i => prizes[i]);
				Assert.Equal(best * 100, clue._totalWinnings);
				// Every pick opens a chest, so the game ends by the board's last chest.
				Assert.InRange(clue._steps.Count - 1, 1, 15);
				Assert.Equal(15 - (clue._steps.Count - 1), clue._unrevealedPrizes.Count);
			}

			ClueBonusGameModel._forcedPrize = ClueBonusGameModel.Prize.ThirdPrize;
			var forced = new ClueBonusGameModel(weights, false);
			Assert.Equal(2, forced.WinIndex(forced._steps[forced._steps.Count - 1]));
			Assert.Equal(ClueBonusGameModel.Prize.None, ClueBonusGameModel._forcedPrize);
		}

		[Theory]
		[InlineData(2, 3)] // the trigger's count picks the number of wheel spins
		[InlineData(9, 1)] // a count the file has no entry for: one spin
		public void LightsWheelSpinsAsTheTriggerSaysAndPaysItsPrizesScaledFromTheBaseBet(int freeSpinCount, int spins)
		{
			Game(machine: true);
			ServerSpinsManager._useServerSpinsOverride = false;
			_theme._usePaytableBet = true;
			_theme._paytableBet = 100;
			_model._lastBetAmount = 250;
			_model._currentSpinResultSummary = new SpinResultSummary();
			_model._currentSpinResultSummary._freeSpinsPaylines.Add(new PaylineResult(_model) { _count = freeSpinCount });

			// Only the first prize has weight: 500 at a base bet of 100.
			var wheel = new LightsWheelSelectionModel("500,100,50\n1,0,0\nCoins,Coins,Coins\n1,2,3");

			Assert.Equal(new int[spins], wheel._winningSelections);
			Assert.Equal(spins * 1250d, wheel._totalWinnings);
		}

		[Theory]
		[InlineData("Coins\t2\t1", 4, false, false, 4, EndGameReason.Unknown, 800)]           // every chest opened
		[InlineData("Skull\t0\t1", 5, false, false, 3, EndGameReason.OutOfLives, 0)]
		[InlineData("Coins\t2\t1\nSkull\t0\t1000000", 5, true, false, 4, EndGameReason.OutOfLives, 200)] // the first pick is never a skull
		[InlineData("Coins\t2\t1\nGrail\t50\t1000000", 5, false, false, 1, EndGameReason.JackpotWin, 5000)]
		[InlineData("Coins\t2\t1\nSkull\t0\t1000\nGrail\t100\t1000", 4, false, true, 4, EndGameReason.JackpotWin, 10600)] // debug: the Grail in the last chest
		public void ProgressivePickEndsWithTheGrailTheLastLifeOrTheLastChest(string weights, int chests, bool firstGood, bool fullGame, int picks, EndGameReason end, double winnings)
		{
			Game(machine: true);
			_model._lastBetAmount = 100;
			ProgressivePickGameModel._fullGameTrigger = fullGame;
			UnityEngine.Random.InitState(7);

			var game = new ProgressivePickGameModel(Brain.instance, weights, chests, 3, firstGood);

			Assert.Equal(picks, game._picks.Count);
			Assert.Equal(end, game._endGameReason);
			Assert.Equal(winnings, game._totalWinnings);
			Assert.False(ProgressivePickGameModel._fullGameTrigger);
		}

		[Fact]
		public void ProgressivePickMultipliersMultiplyWhatTheCoinsPaidSoFar()
		{
			Game(machine: true);
			_model._lastBetAmount = 100;
			UnityEngine.Random.InitState(9);

			for (int i = 0; i < 50; i++)
			{
				var game = new ProgressivePickGameModel(Brain.instance, "Coins\t2\t2\nMultiplier\t3\t1", 5, 3, false);
				double coins = 0;
				foreach (ProgressivePickGameModel.Pick pick in game._picks)
					coins = pick._type == PrizeType.Multiplier ? coins * 3 : coins + 200;
				Assert.Equal(coins, game._totalWinnings);
			}
		}
	}
}
