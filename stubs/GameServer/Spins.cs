// Stand-in for the game's server: deals the spins of the theme the machine has loaded (stops, expected win ratio, the free spins a board starts), each board worked out by the game's own spin resolution.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// Deals a theme's spins as they fall, as blocks ServerSpin and ServerSpinSet read. Every reel
	/// stops at a random position of its strip, and the record's expected ratio is what the game's
	/// own resolution (the machine's model, its resolver and the mechanics hooked to it) pays for
	/// that board, as a multiple of the bet: lines, ways or island pays, substitutions, groups,
	/// combinations, symbols paid anywhere and multipliers alike. A board that wins free spins or
	/// respins (special spins) carries them chained after it (free records, all with its tag, as
	/// the game starts a new sequence at a free record whose tag differs), each dealt on the reels and with the model in the state the game plays it in (the
	/// respins' locked cells on the board), retriggers adding theirs; a board that wins the bonus
	/// game is tagged Bonus. What the dealing changes in the mechanics is put back afterwards. The mechanics resolve a board as they do without
	/// a server spin, and what they draw for it goes in the record (the upgrade wheel's picks, Altered
	/// Beast's symbol, the reel strip pick's symbol on the first free spin). Beside the theme's block comes its feature set
	/// (&lt;id&gt;_Features, paid spins that start a feature) for forced features, and the
	/// Sonic bonus game's sequences (&lt;id&gt;_Bonus, Server.Sonic.cs).
	/// The model is the game's, so the dealing runs on the game's frame loop, between spins, and
	/// only for the theme the machine has loaded; a request for any other theme, or one that the
	/// machine does not come between spins for within 10 game seconds (a bonus game), gets none,
	/// and the game asks again (at its next spin, or once it loads that theme).
	/// </summary>
	public sealed partial class Spins : MonoBehaviour
	{
		private sealed class Request
		{
			public string ThemeId;
			public int Count;
			public Dictionary<string, string> Dealt;
			public float Since = -1f;
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
		}

		/// <summary>Game seconds a request waits for the machine to be between spins; then it gets none.</summary>
		private const float WaitSeconds = 10f;

		private const int FeatureSpins = 10;
		private const int FeatureBoards = 1000;
		/// <summary>Free spins and respins chained after a board at most: far above any round the themes' strips give.</summary>
		private const int ChainCap = 10000;

		private static readonly PropertyInfo FreeSpinning = typeof(SlotMachineModel).GetProperty("_isFreeSpinningOrWonFreeSpins");
		private static readonly MethodInfo RespinsBefore = typeof(CustomRespins).GetMethod("OnBeforeFinalBoardGeneration", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo RespinsBoard = typeof(CustomRespins).GetMethod("OnAfterBoardGeneration", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo BeastBoard = typeof(AlteredBeastMechanic).GetMethod("OnAfterBoardGeneration", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly FieldInfo BeastWeights = typeof(AlteredBeastMechanic).GetField("_swapWeights", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly FieldInfo BeastWeightsFree = typeof(AlteredBeastMechanic).GetField("_swapWeightsFree", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly MethodInfo StripPickBoard = typeof(CustomFreeSpinsReelStripPick).GetMethod("OnBeforeFinalBoardGeneration", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly PropertyInfo StripPicked = typeof(CustomFreeSpinsReelStripPick).GetProperty("_pickedSymbol");
		private static readonly FieldInfo SpecialReelsType = typeof(SymbolCollectionManagerModel).GetField("_specialReelsType", BindingFlags.Instance | BindingFlags.NonPublic);
		private static readonly FieldInfo CurrentThemeSpins = typeof(ServerSpinsManager).GetField("_currentThemeSpins", BindingFlags.Static | BindingFlags.NonPublic);
		private static readonly Queue<Request> _requests = new Queue<Request>();
		private static Spins _instance;

		private readonly System.Random _random = new System.Random();

		/// <summary>Puts the dealer on the game's frame loop; call on the main thread.</summary>
		public static void Attach()
		{
			if (_instance != null)
				return;
			GameObject go = new GameObject("game server spins");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<Spins>();
		}

		/// <summary>
		/// count paid spins of the theme and its feature set, Base64 of each block by id; null when
		/// the machine has another theme (or none), or the frame loop does not come round in a minute.
		/// </summary>
		public static Dictionary<string, string> Deal(string themeId, int count)
		{
			Request request = new Request { ThemeId = themeId, Count = count };
			lock (_requests)
				_requests.Enqueue(request);
			request.Done.Wait(TimeSpan.FromMinutes(1));
			return request.Dealt;
		}

		private void Update()
		{
			SlotMachine machine = SlotMachine.instance;
			bool betweenSpins = machine == null || machine._state == SlotMachine.State.Idle;
			while (true)
			{
				Request request;
				lock (_requests)
				{
					if (_requests.Count == 0)
						return;
					request = _requests.Peek();
					if (request.Since < 0f)
						request.Since = Time.unscaledTime;
					if (!betweenSpins && Time.unscaledTime - request.Since < WaitSeconds)
						return;
					_requests.Dequeue();
				}
				SlotMachineModel model = machine == null ? null : machine._model;
				try
				{
					if (betweenSpins && model != null && model._themeConfig != null && model._themeConfig._serverSpinId == request.ThemeId)
						request.Dealt = DealOn(model, request.ThemeId, request.Count);
				}
				finally
				{
					request.Done.Set();
				}
			}
		}

		/// <summary>The blocks, dealt on the model; its spin state is put back afterwards.</summary>
		private Dictionary<string, string> DealOn(SlotMachineModel model, string themeId, int count)
		{
			bool freeSpinning = model._isFreeSpinningOrWonFreeSpins;
			int freeSpins = model._numFreeSpins;
			SlotMachineModel.SpinType spinType = model._spinType;
			double bet = model._lastBetAmount;
			bool serverSpins = ServerSpinsManager._useServerSpinsOverride;
			Action keep = Keep(model) + KeepStreak(model);
			try
			{
				ServerSpinsManager._useServerSpinsOverride = false;
				model._lastBetAmount = model.GetBetAmount();
				SetState(model, false, 0);
				int width = model._reelsConfig._NumReels + (model._symbolCollectionManagerModel.GetReelsConfig()._useBigSymbols ? 1 : 0);
				Dictionary<string, string> dealt = new Dictionary<string, string>();
				dealt[themeId] = Convert.ToBase64String(Block(model, width, count, count, false, out _));
				int features;
				byte[] featureBlock = Block(model, width, FeatureSpins, FeatureBoards, true, out features);
				if (features > 0)
					dealt[themeId + "_Features"] = Convert.ToBase64String(featureBlock);
				byte[] bonusBlock = Server.SonicBonusBlock(model);
				if (bonusBlock != null)
					dealt[themeId + "_Bonus"] = Convert.ToBase64String(bonusBlock);
				return dealt;
			}
			finally
			{
				SetState(model, freeSpinning, freeSpins);
				model._spinType = spinType;
				model._lastBetAmount = bet;
				ServerSpinsManager._useServerSpinsOverride = serverSpins;
				keep();
			}
		}

		/// <summary>
		/// What resolving dealt boards changes in the mechanics (their fields, a list's or array's
		/// items) and the board's stops, put back by the action returned.
		/// </summary>
		private static Action Keep(SlotMachineModel model)
		{
			SymbolCollectionManagerModel symbols = model._symbolCollectionManagerModel;
			int[] stops = (int[])symbols._lastFinalBoardPositions.Clone();
			bool special = symbols._useSpecialReels;
			object specialType = SpecialReelsType.GetValue(symbols);
			Action restore = () =>
			{
				Array.Copy(stops, symbols._lastFinalBoardPositions, stops.Length);
				symbols.UseSpecialReels(special, (SlotMachineSpinResolverModel.NamedReelsType)specialType);
			};
			foreach (CustomMechanics mechanic in model._customMechanics)
				for (Type type = mechanic.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object value = field.GetValue(mechanic);
						IList list = value is Array && ((Array)value).Rank > 1 ? null : value as IList;
						object[] items = list == null ? null : new object[list.Count];
						if (list != null)
							list.CopyTo(items, 0);
						restore += () =>
						{
							field.SetValue(mechanic, value);
							if (list is Array)
								Array.Copy(items, (Array)list, items.Length);
							else if (list != null)
							{
								list.Clear();
								foreach (object item in items)
									list.Add(item);
							}
						};
					}
			return restore;
		}

		/// <summary>
		/// Up to count paid spins (of boards dealt at most; with featuresOnly the boards that start
		/// no feature are left out), each followed by its free spins, then the block's checksum.
		/// </summary>
		private byte[] Block(SlotMachineModel model, int width, int count, int boards, bool featuresOnly, out int dealt)
		{
			List<byte> bytes = new List<byte>();
			dealt = 0;
			for (int board = 0; board < boards && dealt < count; board++)
			{
				SetState(model, false, 0);
				SpinResultSummary summary;
				byte[] stops = Spin(model, width, out summary);
				ServerSpin.SpecialSpinTag tag = summary._freeSpins > 0 ? ServerSpin.SpecialSpinTag.FreeSpins
					: summary._specialSpins > 0 ? ServerSpin.SpecialSpinTag.Respins
					: summary._minigamePlays > 0 ? ServerSpin.SpecialSpinTag.Bonus : ServerSpin.SpecialSpinTag.None;
				if (featuresOnly && tag == ServerSpin.SpecialSpinTag.None)
					continue;
				Record(bytes, true, tag, model, summary, stops, SymbolValue.None);
				dealt++;
				// the reel strip pick's symbol, drawn by its weights, goes with the first free spin
				CustomFreeSpinsReelStripPick stripPick = Mechanic<CustomFreeSpinsReelStripPick>(model);
				SymbolValue picked = stripPick != null && summary._freeSpins > 0 ? stripPick.GetRandomPickableSymbol() : SymbolValue.None;
				if (picked != SymbolValue.None)
					StripPicked.SetValue(stripPick, picked);
				// free and special spins (respins) as the game plays them: a respin first, leaving
				// the free-spin count alone, and a free spin takes one off the count before its
				// board is resolved; what a board wins adds to them, until they are used up
				bool freeSpinning = summary._freeSpins > 0;
				SpinResultSummary won = summary;
				for (int left = summary._freeSpins, respins = summary._specialSpins, chained = 0; left + respins > 0 && chained < ChainCap; chained++)
				{
					bool respin = respins > 0;
					if (respin)
						respins--;
					else
						left--;
					SetState(model, freeSpinning, left, respin);
					SpinResultSummary free;
					_alternative = chained == 0 && summary._freeSpins > 0;
					byte[] freeStops = Spin(model, width, out free);
					_alternative = false;
					int record = bytes.Count;
					Record(bytes, false, tag, model, free, freeStops, chained == 0 ? picked : SymbolValue.None);
					if (won != null)
						LightsSelections(bytes, record, width, model, won);
					won = !freeSpinning && free._freeSpins > 0 ? free : null;
					left += free._freeSpins;
					respins += free._specialSpins;
					freeSpinning |= free._freeSpins > 0;
				}
			}
			bytes.AddRange(new byte[8]);
			byte[] block = bytes.ToArray();
			byte[] checksum = ServerSpin.CreateChecksumFromBytes(block, block.Length);
			Array.Copy(checksum, 0, block, block.Length - 8, 8);
			return block;
		}

		private static void SetState(SlotMachineModel model, bool freeSpinning, int freeSpinsLeft, bool respin = false)
		{
			FreeSpinning.SetValue(model, freeSpinning);
			model._numFreeSpins = freeSpinsLeft;
			model._spinType = respin ? SlotMachineModel.SpinType.Special : freeSpinning ? SlotMachineModel.SpinType.FreeSpin : SlotMachineModel.SpinType.Paid;
		}

		/// <summary>Random stops on the reels the model spins now, and the summary of that board.</summary>
		private byte[] Spin(SlotMachineModel model, int width, out SpinResultSummary summary)
		{
			// the reel strip pick puts the free spins on the picked symbol's reels as the game's board generation lets it
			CustomFreeSpinsReelStripPick stripPick = Mechanic<CustomFreeSpinsReelStripPick>(model);
			if (stripPick != null)
				StripPickBoard.Invoke(stripPick, null);
			SymbolCollectionManagerModel symbols = model._symbolCollectionManagerModel;
			CustomWinStreak streak = StreakStart(model);
			OrderedReels reels = symbols.GetReelsConfig();
			byte[] stops = new byte[width];
			int[] positions = new int[model._reelsConfig._NumReels];
			for (int reel = 0; reel < width && reel < reels._NumReels; reel++)
				stops[reel] = (byte)_random.Next(reels.GetStripLength(reel));
			for (int reel = 0; reel < positions.Length; reel++)
				positions[reel] = stops[reel];
			Array.Copy(positions, symbols._lastFinalBoardPositions, positions.Length);
			if (streak != null)
				Streak(model, streak, positions, stops);
			// the respins lock their cells on the board as the game's board generation lets them
			CustomRespins respins = Mechanic<CustomRespins>(model);
			if (respins != null)
				RespinsBefore.Invoke(respins, null);
			SymbolSpriteData[][] board = symbols.BuildBoard(positions, reels);
			if (respins != null)
				RespinsBoard.Invoke(respins, new object[] { model._spinType, board, BoardGenerationPhase.Final });
			AlteredBeastMechanic beast = Mechanic<AlteredBeastMechanic>(model);
			if (beast != null)
				Beasts(model, beast, board);
			Draw(model, board, stops);
			BuffaloWilds(model, board);
			summary = Resolve(model, board, streak);
			return stops;
		}

		/// <summary>The theme's mechanic of type T, or null (the model's lookup logs each miss).</summary>
		private static T Mechanic<T>(SlotMachineModel model) where T : CustomMechanics
		{
			return (T)model._customMechanics.Find(m => m is T);
		}

		/// <summary>
		/// Altered Beast's beasts turn into one symbol drawn by its weights, which the record carries
		/// (field 8, as the mechanic reads a server spin): the mechanic swaps them on the board as it
		/// does for that server spin.
		/// </summary>
		private static void Beasts(SlotMachineModel model, AlteredBeastMechanic beast, SymbolSpriteData[][] board)
		{
			WeightedItems<SymbolValue> weights = (WeightedItems<SymbolValue>)(model._spinType == SlotMachineModel.SpinType.FreeSpin ? BeastWeightsFree : BeastWeights).GetValue(beast);
			ServerSpinSet dealt = (ServerSpinSet)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ServerSpinSet));
			dealt._spin = new ServerSpin { _newlyLockedReel = (byte)weights.GetRandomItem() };
			object current = CurrentThemeSpins.GetValue(null);
			CurrentThemeSpins.SetValue(null, dealt);
			ServerSpinsManager._useServerSpinsOverride = true;
			try
			{
				BeastBoard.Invoke(beast, new object[] { model._spinType, board, BoardGenerationPhase.Final });
			}
			finally
			{
				ServerSpinsManager._useServerSpinsOverride = false;
				CurrentThemeSpins.SetValue(null, current);
			}
		}

		/// <summary>
		/// A record: flags (1 paid, 8 extra fields), tag, the win ratio times 100, the stops, and
		/// the upgrade wheel's picks (field 2) when it turned, the reel strip pick's symbol (field 7)
		/// on the first free spin and Altered Beast's symbol (field 8) when beasts landed.
		/// </summary>
		private static void Record(List<byte> bytes, bool paid, ServerSpin.SpecialSpinTag tag, SlotMachineModel model, SpinResultSummary summary, byte[] stops, SymbolValue stripPick)
		{
			CustomUpgradeWheel wheel = Mechanic<CustomUpgradeWheel>(model);
			AlteredBeastMechanic beast = Mechanic<AlteredBeastMechanic>(model);
			bool picks = wheel != null && wheel._wheelPicks.Count > 0;
			bool beasts = beast != null && beast._swapPositions.Count > 0;
			bool strip = stripPick != SymbolValue.None;
			bool drawn = _fields.Count > 0;
			bool seed = _roundSeed >= 0;
			bytes.Add((byte)((paid ? 1 : 0) | (picks || beasts || strip || drawn || seed ? 8 : 0)));
			bytes.Add((byte)tag);
			bytes.AddRange(BitConverter.GetBytes((int)Math.Round(summary._totalPayout / model._lastBetAmount * 100.0)));
			bytes.AddRange(stops);
			if (!picks && !beasts && !strip && !drawn && !seed)
				return;
			bytes.Add((byte)((picks ? 1 : 0) + (beasts ? 1 : 0) + (strip ? 1 : 0) + _fields.Count + (seed ? 1 : 0)));
			_fields.ForEach(bytes.AddRange);
			if (picks)
			{
				bytes.Add(2);
				bytes.Add((byte)wheel._wheelPicks.Count);
				foreach (int pick in wheel._wheelPicks)
					bytes.Add((byte)pick);
			}
			if (strip)
				bytes.AddRange(new byte[] { 7, 1, (byte)stripPick });
			if (beasts)
				bytes.AddRange(new byte[] { 8, 1, (byte)beast._replaceSymbol });
			if (seed)
				bytes.AddRange(new byte[] { 8, 1, (byte)_roundSeed });
		}
	}
}
