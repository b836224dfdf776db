using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Spins of a 3x5 machine built as the game builds it (model, theme tuning config, reel
	/// strips), resolved through the model's own entry points. Boards are written as rows, top
	/// first, one letter per reel: A Low1, B Low2, C Low3, D Low4, M Mid1, W Hi_Wild, S Hi_Scatter.
	/// </summary>
	public class SlotMachineTests : TestEngine
	{
		static readonly Dictionary<char, SymbolValue> Letters = new Dictionary<char, SymbolValue>
		{
			{ 'A', SymbolValue.Low1 }, { 'B', SymbolValue.Low2 }, { 'C', SymbolValue.Low3 }, { 'D', SymbolValue.Low4 },
			{ 'M', SymbolValue.Mid1 }, { 'W', SymbolValue.Hi_Wild }, { 'S', SymbolValue.Hi_Scatter },
		};

		// Five lines, so a table value pays a fifth of itself per unit bet.
		const string Pays = "{\"symbol\":\"Low1\",\"pays\":[0,0,50,100,250]},{\"symbol\":\"Low2\",\"pays\":[0,0,50,100,250]},"
			+ "{\"symbol\":\"Mid1\",\"pays\":[0,0,100,200,500]},{\"symbol\":\"Hi_Wild\",\"pays\":[0,0,50,300,1000]},"
			+ "{\"symbol\":\"Hi_Scatter\",\"pays\":[0,0,100,500,1000],\"mode\":\"OnAny\"}";
		const string Lines = "\"paylines\":[[0,0,0,0,0],[1,1,1,1,1],[2,2,2,2,2],[0,1,2,1,0],[2,1,0,1,2]]";
		const string Strip = "[\"Low1\",\"Low2\",\"Low3\",\"Low4\",\"Mid1\"]";

		SlotMachineModel _model;
		SlotMachineThemeConfig _theme;

		void Machine(string pays = Pays, string extra = "", Action<SlotMachineThemeConfig> setup = null)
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
			DataPersister.instance.Start();
			brain._credits = new CreditBalanceModel(CreditBalanceModel.CreditType.Coins, false);
			go.AddComponent<ExpManager>()._progressBar = new GameObject("Bar").AddComponent<ProgressBar>();
			var reels = new ReelsConfig { _configuration = ReelsConfig.ReelsConfiguration.Reels3x5, _Reels = new ReelsConfig.Reel[5] };
			for (int i = 0; i < 5; i++) reels._Reels[i] = new ReelsConfig.Reel();
			go.AddComponent<ReelsConfigData>()._configs = new[] { reels };

			_theme = new GameObject("Theme").AddComponent<SlotMachineThemeConfig>();
			_theme._id = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_theme._reelConfigId = ReelsConfig.ReelsConfiguration.Reels3x5;
			_theme._symbols = new Symbol[0];
			string strips = string.Join(",", Enumerable.Repeat(Strip, 5));
			_theme._tuningConfig = new TextAsset("{" + Lines + ",\"payouts\":[" + pays + "],\"reels\":{\"reel\":[" + strips + "]}" + extra + "}");
			if (setup != null) setup(_theme);

			var viewGo = new GameObject("Machine");
			viewGo.SetActive(false);
			var view = viewGo.AddComponent<SlotMachine>();
			SlotMachine.instance = view;
			UiManager.instance = viewGo.AddComponent<UiManager>();
			QuestManager.instance.StartNewQuest(null);
			brain._slotMachine = view;
			_model = new SlotMachineModel(brain, view);
			view._model = _model;
			view._spinResolver = _model._spinResolver;
			Internal("SetupForTheme", _theme);
		}

		object Internal(string method, params object[] args)
		{
			return typeof(SlotMachineModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_model, args);
		}

		SymbolSpriteData[][] Board(params string[] rows)
		{
			var board = new SymbolSpriteData[rows[0].Length][];
			for (int reel = 0; reel < board.Length; reel++)
			{
				board[reel] = new SymbolSpriteData[rows.Length];
				for (int row = 0; row < rows.Length; row++)
					board[reel][row] = _model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(Letters[rows[row][reel]]);
			}
			return board;
		}

		/// <summary>The model's own resolve step (it picks lines, ways or islands from the theme).</summary>
		List<PaylineResult> Resolve(params string[] rows)
		{
			return (List<PaylineResult>)Internal("GetSpinResults", new object[] { Board(rows) });
		}

		static byte[] Record(byte flags, byte tag, int winRatio100, byte[] stops, params byte[] rest)
		{
			var r = new List<byte> { flags, tag };
			r.AddRange(BitConverter.GetBytes(winRatio100));
			r.AddRange(stops);
			r.AddRange(rest);
			return r.ToArray();
		}

		/// <summary>Records followed by the 64-bit FNV-1a hash of them, as the server sends a block.</summary>
		static byte[] Block(params byte[][] records)
		{
			var bytes = records.SelectMany(r => r).ToList();
			ulong hash = 14695981039346656037UL;
			foreach (byte b in bytes) { hash ^= b; hash *= 1099511628211UL; }
			bytes.AddRange(BitConverter.GetBytes(hash));
			return bytes.ToArray();
		}

		static byte[] Stops(int stop) { return new[] { (byte)stop, (byte)stop, (byte)stop, (byte)stop, (byte)stop }; }

		void LoadSpins(byte[] block)
		{
			ServerSpinsManager.LoadNextSpinsFile(DataPersister.instance._data, _theme, block);
		}

		public override void Dispose()
		{
			// Leaves no spins, bets or hand-set singletons behind for the tests that follow.
			if (_model != null)
			{
				_theme._id += "-unloaded";
				ServerSpinsManager.OnSlotMachineLoad(_theme);
			}
			ServerSpinsManager.ResetNeedSpinsThemeId();
			BetAmountManager.LoadTuningData(new TuningData());
			SlotMachine.instance = null;
			UiManager.instance = null;
			base.Dispose();
		}

		// ---- A paid spin, as SlotMachine runs it ----

		[Fact]
		public void PaidSpin_TakesTheBetStopsReelsAtTheServerSpinAndCreditsTheLineWins()
		{
			Machine();
			BetAmountManager.LoadTuningData(new TuningData { _bal = "*\t1\t100,200" });
			_model.UpdateBetAmounts();
			DataPersister.instance._data.numCoins = 1000;
			// Reels 1-3 stop on the strip's last entry and wrap: Mid1, Low1, Low2 lines pay 20 + 10 + 10.
			LoadSpins(Block(Record(1, 0, 4000, new byte[] { 4, 4, 4, 0, 1 })));

			_model.PayCreditsToSpin();
			_model.GenerateAndApplyFinalBoard();

			Assert.Equal(new[] { SymbolValue.Mid1, SymbolValue.Low1, SymbolValue.Low2 }, _model._symbolCollectionManagerModel._finalBoard[2].Select(s => s._symbolValue));
			Assert.Equal(4000, _model._currentSpinResultSummary._totalPayout, 6);
			Assert.Equal(1000 - 100 + 4000, (double)DataPersister.instance._data.numCoins, 6);
		}

		// ---- Lines: runs, wilds, best result ----

		[Theory]
		[InlineData("AAACD", 3, 10)]
		[InlineData("CAAAA", 0, 0)] // a run starts on the first reel
		[InlineData("AACAA", 0, 0)] // and stops at the first other symbol: two pay nothing
		public void Paylines_PayTheRunFromTheFirstReel(string top, int count, double payout)
		{
			Machine();
			var win = Resolve(top, "CDCDC", "DCDCD").SingleOrDefault();
			Assert.Equal(count, win == null ? 0 : win._count);
			Assert.Equal(payout, win == null ? 0 : win._payOut, 6);
		}

		[Theory]
		[InlineData("", "WAACD", SymbolValue.Low1, 3)]
		[InlineData("", "AWWCD", SymbolValue.Low1, 3)]
		[InlineData("", "WWWCD", SymbolValue.Hi_Wild, 3)] // wilds alone pay only as wilds
		[InlineData("reels", "WAACD", SymbolValue.None, 0)] // wild limited to reels 2-5
		[InlineData("reels", "AWACD", SymbolValue.Low1, 3)]
		[InlineData("ignored", "WMMCD", SymbolValue.None, 0)] // the theme's ignored symbols take no wild
		public void Wilds_StandInForTheRunSymbolWithinTheThemeLimits(string limit, string top, SymbolValue symbol, int count)
		{
			Machine(extra: limit == "reels" ? ",\"substitutions\":[{\"wild\":\"Hi_Wild\",\"reels\":[1,2,3,4]}]" : "",
				setup: t => { if (limit == "ignored") t._ignoredSubstituteSymbols.Add(SymbolValue.Mid1); });
			var win = Resolve(top, "CDCDC", "DCDCD").SingleOrDefault();
			Assert.Equal(symbol, win == null ? SymbolValue.None : win._symbol);
			Assert.Equal(count, win == null ? 0 : win._count);
		}

		[Theory]
		[InlineData("WWWWA", SymbolValue.Hi_Wild, 4)] // four wilds (60) beat five Low1 (50)
		[InlineData("WWWAB", SymbolValue.Low1, 4)] // four Low1 (20) beat three wilds (10)
		public void Paylines_KeepTheBestPayingResultOfEachLine(string top, SymbolValue symbol, int count)
		{
			Machine();
			var win = Assert.Single(Resolve(top, "CDCDC", "DCDCD"));
			Assert.Equal(symbol, win._symbol);
			Assert.Equal(count, win._count);
		}

		// ---- Other pay modes and scatters ----

		[Fact]
		public void WaysToPay_CountsEveryCellPerReelAndScalesByTheWays()
		{
			Machine(pays: "{\"symbol\":\"Low1\",\"pays\":[0,0,60,120,300]}", setup: t => t._use1024Paylines = true);
			// Low1 twice on reel 1, a wild on reel 2, once on reel 3: 3 of a kind, 2 ways, 60 * 2 / 30.
			var win = Assert.Single(Resolve("AWCDC", "ACADC", "CDDCD"));
			Assert.Equal(3, win._count);
			Assert.Equal(2, win._accumulate);
			Assert.Equal(4, win._payOut, 6);
		}

		[Theory]
		[InlineData("AAACD", "CWDCD", 4)] // the wild joins the island
		[InlineData("AAAAA", "CDDCA", 6)] // above the table's sizes: its last value
		public void IslandPays_PayTouchingCellsBySize(string top, string middle, int size)
		{
			Machine(pays: "{\"symbol\":\"Low1\",\"pays\":[0,0,0,120]}", setup: t => t._useIslandPays = true);
			var win = Assert.Single(Resolve(top, middle, "DCDCD"));
			Assert.Equal(size, win._count);
			Assert.Equal(4, win._payOut, 6); // 120 / 30
		}

		[Theory]
		[InlineData("SCDCD", "CDCDC", "DCDCS", false, 0, 0)]
		[InlineData("SCDCD", "CDSDC", "DCDCS", false, 20, 5)]
		[InlineData("SCDCS", "CDSDC", "DCDCS", false, 100, 6)] // one spin more per scatter over the count
		[InlineData("SCDCD", "CDCDC", "DCDCS", true, 0, 5)] // free spins need two here
		public void Scatters_CountAnywhereAndAwardFreeSpinsFromTheWinCount(string top, string middle, string bottom, bool freeSpinning, double payout, int freeSpins)
		{
			Machine(setup: t => t._scatterWinCountFreeSpins = 2);
			_model._lastBetAmount = 1;
			if (freeSpinning)
			{
				_model._numFreeSpins = 3;
				_model.EnableFreeSpinMode(true);
			}
			var results = Resolve(top, middle, bottom);
			var summary = _model.GenerateSpinResultsSummary(SlotMachineModel.SpinType.Paid, results, Board(top, middle, bottom));
			Assert.Equal(payout, summary._totalPayout, 6);
			Assert.Equal(freeSpins, summary._freeSpins);
		}

		// ---- Server spins ----

		[Fact]
		public void ServerSpin_ReadsEveryPartOfARecordAndTheNextRecordAfterIt()
		{
			Machine();
			byte[] rich = Record(1 | 2 | 4 | 8, 3, 1234, new byte[] { 1, 2, 3, 4, 5 },
				7, 0,                   // reel spin sequence 7
				5, 4, 3, 2, 1,          // mid-spin stops
				3,                      // three extra fields:
				3, 4, 0, 1, 4, 2,       // changed cells (0,1) (4,2)
				99, 2, 9, 9,            // unknown: skipped by its length
				11, 4, 250, 0, 0, 0);   // alternative win ratio 2.50
			LoadSpins(Block(rich, Record(1, 0, 0, new byte[] { 9, 8, 7, 6, 5 })));

			var spin = ServerSpinsManager.GetSpinAtIndex(0);
			Assert.Equal(ServerSpin.SpecialSpinTag.Respins, spin._specialSpinTag);
			Assert.Equal(12.34, spin._winRatio, 6);
			Assert.Equal(7, spin._rsmSpinIndex);
			Assert.Equal(new[] { 5, 4, 3, 2, 1 }, spin._rsmMidSpinOutcomeIndexes);
			Assert.Equal(new[] { 0, 1, 4, 2 }, spin._changedSymbols.SelectMany(p => new[] { p._reel, p._position }));
			Assert.Equal(2.5, spin._altWinRatio, 6);
			Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, ServerSpinsManager.GetSpinAtIndex(1)._reelIndexes);
		}

		[Theory]
		[InlineData(-1, true)]
		[InlineData(2, false)] // a record byte
		public void ServerSpins_ABlockWithABadChecksumIsRefused(int corrupt, bool loaded)
		{
			Machine();
			byte[] block = Block(Record(1, 0, 100, Stops(0)));
			if (corrupt >= 0) block[corrupt] ^= 0x40;
			LoadSpins(block);
			Assert.Equal(loaded, ServerSpinsManager.HasSpinsForTheme);
		}

		[Fact]
		public void ServerSpins_DealChainedFreeSpinsAfterTheirPaidSpinAndCountPaidSpins()
		{
			Machine();
			// Paid 0, free 1 (chained to it), free 2 with a new tag (its own entry), paid 3.
			LoadSpins(Block(Record(1, 0, 0, Stops(0)), Record(0, 0, 0, Stops(1)), Record(0, 2, 0, Stops(2)), Record(1, 0, 0, Stops(3))));
			var dealt = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				ServerSpinsManager.GetNextSpin();
				dealt.Add(ServerSpinsManager.GetNextSetOfReelIndexes(0));
			}
			Assert.Equal(new[] { 0, 1, 2, 3 }, dealt);
			Assert.Equal(2, DataPersister.instance._data.themeSpins[_theme._id][0]);
			Assert.False(ServerSpinsManager.HasSpinsForTheme);
		}

		// ---- Bets ----

		[Theory]
		[InlineData(9, false, "", new double[] { 100, 200, 500 })]
		[InlineData(10, false, "", new double[] { 1000, 2000 })]
		[InlineData(10, false, "10,20", new double[] { 10, 20, 1000, 2000 })] // small bets go first
		[InlineData(10, true, "", new double[] { 7, 8 })] // the theme's own rows replace the "*" rows
		public void Bets_FollowThePlayersLevel(int level, bool themeRow, string smallBets, double[] bets)
		{
			Machine();
			BetAmountManager.LoadTuningData(new TuningData
			{
				_bal = "*\t1\t100,200,500\n*\t10\t1000,2000" + (themeRow ? "\n" + _theme._id + "\t1\t7,8" : ""),
				_sbs = smallBets,
			});
			DataPersister.instance._data.xpLevel = level;
			_model.UpdateBetAmounts();
			Assert.Equal(bets, _model._betAmounts);
		}

		// ---- A custom mechanic ----

		[Theory]
		[InlineData("ABABA", false, 20)]
		[InlineData("ABWBA", false, 20)] // a wild fills a place
		[InlineData("WWWWW", false, 0)] // a line of wilds only with _allowFullWilds
		[InlineData("WWWWW", true, 20)]
		[InlineData("WWWWW", false, 0, true)] // groups of two: a wild still counts once per place
		public void CombinationPayouts_PayALineOfTheCombinationsGroups(string top, bool allowFullWilds, double payout, bool pairs = false)
		{
			Machine(pays: "{\"symbol\":\"Low1\",\"pays\":[0,0,50,100,250]},{\"symbol\":\"Low2\",\"pays\":[0,0,50,100,250]}");
			var a = new CustomCombinationPayouts.Combination.SymbolGroup { _s = new List<SymbolValue> { SymbolValue.Low1 } };
			var b = new CustomCombinationPayouts.Combination.SymbolGroup { _s = new List<SymbolValue> { SymbolValue.Low2 } };
			if (pairs) { a._s.Add(SymbolValue.Low2); b._s.Add(SymbolValue.Low1); }
			var mechanic = new GameObject("Mechanics").AddComponent<CustomCombinationPayouts>();
			mechanic._combinations.Add(new CustomCombinationPayouts.Combination
			{
				_name = "ABABA",
				_payouts = new CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble[] { 0, 0, 0, 0, 100 },
				_symbols = new List<CustomCombinationPayouts.Combination.SymbolGroup> { a, b, a, b, a },
				_allowFullWilds = allowFullWilds,
			});
			mechanic.Init(Brain.instance);
			Assert.Equal(payout, Resolve(top, "CDCDC", "DCDCD").Sum(r => r._payOut), 6);
		}
	}
}
