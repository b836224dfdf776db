// Stand-in for the game's server: the dealing of the win streak (Shinobi) and of the rounds drawn by the jackpot and insta-pay respins (DragonsPearl, SMB1), with the bonus choice's alternative.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameServer
{
	public sealed partial class Spins
	{
		private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
		private static readonly MethodInfo StreakBefore = typeof(CustomWinStreak).GetMethod("OnBeforeFinalBoardGeneration", Hidden);
		private static readonly MethodInfo StreakBoard = typeof(CustomWinStreak).GetMethod("OnBeforeSpinResultsCalculation", Hidden);
		private static readonly MethodInfo StreakEnd = typeof(CustomWinStreak).GetMethod("OnEndOfSpin", Hidden);
		private static readonly MethodInfo StreakReset = typeof(CustomWinStreak).GetMethod("Reset", Hidden);
		private static readonly MethodInfo JackpotClear = typeof(CustomSingleSymbolReelJackpotRespins).GetMethod("OnBeforeFinalBoardGeneration", Hidden);
		private static readonly MethodInfo InstaPayClear = typeof(CustomInstaPayRespins).GetMethod("Clear", Hidden);

		/// <summary>The seed of the round drawn on the board resolved last (field 8), or -1.</summary>
		private static int _roundSeed = -1;
		/// <summary>Whether the board resolved next is a trigger's first free spin, which also deals the bonus choice's alternative.</summary>
		private static bool _alternative;
		private static int[] _streakStops;

		/// <summary>
		/// The win streak's state before a board: a paid spin starts it afresh, and the special
		/// reels it spins on go on as the game's board generation lets it.
		/// </summary>
		private static CustomWinStreak StreakStart(SlotMachineModel model)
		{
			CustomWinStreak streak = Mechanic<CustomWinStreak>(model);
			if (streak == null)
				return null;
			if (model._spinType == SlotMachineModel.SpinType.Paid)
				StreakReset.Invoke(streak, null);
			StreakBefore.Invoke(streak, null);
			_streakStops = (int[])model._symbolCollectionManagerModel._lastFinalBoardPositions.Clone();
			return streak;
		}

		/// <summary>
		/// The streak's board: its locked reels stay where they stopped, then it forces its wilds and
		/// rerolls leftover wild stacks as it does before the payouts; the stops dealt are where the reels end.
		/// </summary>
		private static void Streak(SlotMachineModel model, CustomWinStreak streak, int[] positions, byte[] stops)
		{
			SymbolCollectionManagerModel symbols = model._symbolCollectionManagerModel;
			for (int reel = 0; reel < positions.Length; reel++)
				if (symbols._lockedReels[reel])
					symbols._lastFinalBoardPositions[reel] = _streakStops[reel];
			SymbolSpriteData[][] board = symbols._finalBoard;
			List<SymbolValue>[] reelSymbols = symbols._reelSymbols;
			symbols._finalBoard = null;
			symbols._reelSymbols = Array.ConvertAll(reelSymbols, list => new List<SymbolValue>(list));
			StreakBoard.Invoke(streak, null);
			symbols._finalBoard = board;
			symbols._reelSymbols = reelSymbols;
			for (int reel = 0; reel < positions.Length; reel++)
				stops[reel] = (byte)(positions[reel] = symbols._lastFinalBoardPositions[reel]);
		}

		/// <summary>
		/// The summary of the board. The jackpot and insta-pay respins draw a round as a server spin
		/// has them: from the seed it carries; the win streak locks its reel or ends at the spin's end.
		/// </summary>
		private SpinResultSummary Resolve(SlotMachineModel model, SymbolSpriteData[][] board, CustomWinStreak streak)
		{
			List<PaylineResult> results = model.GetSpinResults(board);
			CustomMechanics drawn = (CustomMechanics)Mechanic<CustomSingleSymbolReelJackpotRespins>(model) ?? Mechanic<CustomInstaPayRespins>(model);
			_roundSeed = -1;
			if (drawn == null)
			{
				SpinResultSummary summary = model.GenerateSpinResultsSummary(model._spinType, results, board);
				if (streak != null)
				{
					model._currentSpinResultSummary = summary;
					StreakEnd.Invoke(streak, null);
				}
				return summary;
			}
			(drawn is CustomInstaPayRespins ? InstaPayClear : JackpotClear).Invoke(drawn, null);
			byte seed = (byte)_random.Next(256);
			ServerSpinSet dealt = (ServerSpinSet)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ServerSpinSet));
			dealt._spin = new ServerSpin { _newlyLockedReel = seed };
			object current = CurrentThemeSpins.GetValue(null);
			CurrentThemeSpins.SetValue(null, dealt);
			ServerSpinsManager._useServerSpinsOverride = true;
			try
			{
				SpinResultSummary summary = model.GenerateSpinResultsSummary(model._spinType, results, board);
				if (drawn._triggered)
					_roundSeed = seed;
				if (_alternative && drawn is CustomSingleSymbolReelJackpotRespins)
					Alternative(model, (CustomSingleSymbolReelJackpotRespins)drawn, board, seed);
				return summary;
			}
			finally
			{
				ServerSpinsManager._useServerSpinsOverride = false;
				CurrentThemeSpins.SetValue(null, current);
			}
		}

		/// <summary>
		/// What the first free spin pays when the bonus choice trades the free spins for the respin
		/// on the bonus reels (field 11, the ratio times 100), its round drawn from the same seed.
		/// </summary>
		private static void Alternative(SlotMachineModel model, CustomSingleSymbolReelJackpotRespins jackpot, SymbolSpriteData[][] board, byte seed)
		{
			JackpotClear.Invoke(jackpot, null);
			jackpot._useBonusRespinReels = true;
			SpinResultSummary alternative = model.GenerateSpinResultsSummary(model._spinType, model.GetSpinResults(board), board);
			Field(11, BitConverter.GetBytes((int)Math.Round(alternative._totalPayout / model._lastBetAmount * 100.0)));
			_roundSeed = seed;
		}

		/// <summary>The streak's locked reels and the model's summary, put back by the action returned.</summary>
		private static Action KeepStreak(SlotMachineModel model)
		{
			bool[] locked = (bool[])model._symbolCollectionManagerModel._lockedReels.Clone();
			SpinResultSummary summary = model._currentSpinResultSummary;
			return () =>
			{
				Array.Copy(locked, model._symbolCollectionManagerModel._lockedReels, locked.Length);
				model._currentSpinResultSummary = summary;
			};
		}
	}
}
