// Stand-in for the game's server: what the mechanics draw for a dealt board as they do without a server spin, put in the record's extra fields.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameServer
{
	public sealed partial class Spins
	{
		private const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>The extra fields (id, length, payload) of the board dealt last.</summary>
		private static readonly List<byte[]> _fields = new List<byte[]>();

		/// <summary>
		/// The mechanics that change the board from their own draw, in the model's order (as the
		/// game calls them): the fruit fall (field 1), random symbols (field 3), the reel shift
		/// (fields 10, 9), then Hospital's.
		/// </summary>
		private static void Draw(SlotMachineModel model, SymbolSpriteData[][] board, byte[] stops)
		{
			_fields.Clear();
			object[] args = { model._spinType, board, BoardGenerationPhase.Final };
			List<CustomMechanics> drawing = model._customMechanics.FindAll(m => m is CustomAllSymbolTypeReplace || m is CustomRandomSymbols || m is CustomReelShift);
			// what their draws' own resolving of the board changes in the mechanics (the respins' start) is put back
			Action undo = drawing.Count > 0 ? Keep(model) : null;
			foreach (CustomMechanics mechanic in drawing)
				(mechanic is CustomRandomSymbols ? typeof(CustomRandomSymbols) : mechanic.GetType()).GetMethod("OnAfterBoardGeneration", Own).Invoke(mechanic, args);
			foreach (CustomMechanics mechanic in drawing)
			{
				CustomAllSymbolTypeReplace replace = mechanic as CustomAllSymbolTypeReplace;
				CustomRandomSymbols random = mechanic as CustomRandomSymbols;
				if (replace != null && replace._currentReplacement != null)
					Field(1, (byte)replace._currentReplacement._value);
				else if (random != null && random._triggered)
				{
					List<SymbolPosition> cells = new List<SymbolPosition>();
					for (int reel = 0; reel < random._changedSymbols.Length; reel++)
						for (int row = 0; row < random._changedSymbols[reel].Length; row++)
							if (random._changedSymbols[reel][row] != null)
								cells.Add(new SymbolPosition(reel, row));
					Field(3, Cells(cells));
				}
				else if (mechanic is CustomReelShift && mechanic._triggered)
				{
					Field(10, (byte)(int)typeof(CustomReelShift).GetField("_triggeredReel", Own).GetValue(mechanic));
					Field(9, Array.ConvertAll((SymbolSpriteData[])typeof(CustomReelShift).GetField("_triggeredReplacementSymbols", Own).GetValue(mechanic), s => (byte)s._symbolValue));
				}
			}
			if (undo != null)
				undo();
			if (model._customMechanics.Exists(m => m is HospitalWildReveal || m is WildReelNudge))
				Before(model, board, stops);
		}

		/// <summary>
		/// Hospital's wild reveal and reel nudge on the board as the game's final board, in the
		/// model's order: the landed wilds open as scatters first then credits with their prizes
		/// (fields 3, 1, 9), or all into the collection meter (fields 3, 8 255); the nudged reels'
		/// stops go in the record, the nudges (reel, distance) in field 5, their reels' wilds in
		/// field 6 and the negative distances' bits in field 4.
		/// </summary>
		private static void Before(SlotMachineModel model, SymbolSpriteData[][] board, byte[] stops)
		{
			SymbolCollectionManagerModel symbols = model._symbolCollectionManagerModel;
			SymbolSpriteData[][] finalBoard = symbols._finalBoard;
			List<SymbolValue>[] reelSymbols = Array.ConvertAll(symbols._reelSymbols, r => new List<SymbolValue>(r));
			symbols._finalBoard = board;
			try
			{
				foreach (CustomMechanics mechanic in model._customMechanics)
				{
					if (mechanic is WildReelNudge)
						typeof(WildReelNudge).GetField("_nudgeBoardGenerated", Own).SetValue(mechanic, false);
					if (mechanic is HospitalWildReveal || mechanic is WildReelNudge)
						mechanic.GetType().GetMethod("OnBeforeSpinResultsCalculation", Own).Invoke(mechanic, null);
				}
			}
			finally
			{
				symbols._finalBoard = finalBoard;
				for (int reel = 0; reel < reelSymbols.Length; reel++)
				{
					symbols._reelSymbols[reel].Clear();
					symbols._reelSymbols[reel].AddRange(reelSymbols[reel]);
				}
			}
			HospitalWildReveal reveal = Mechanic<HospitalWildReveal>(model);
			if (reveal != null && reveal._doCreditReveal)
			{
				List<SymbolPosition> cells = new List<SymbolPosition>(reveal._scatterPositions);
				cells.AddRange(reveal._creditPositions);
				Field(3, Cells(cells));
				Field(1, (byte)reveal._scatterPositions.Count);
				Field(9, reveal._creditPrizeIndicies.ConvertAll(i => (byte)i).ToArray());
			}
			else if (reveal != null && reveal._doCollectionReveal)
			{
				Field(3, Cells(reveal._collectionPositions));
				Field(8, 255);
			}
			WildReelNudge nudge = Mechanic<WildReelNudge>(model);
			if (nudge == null || nudge._reelNudges.Count == 0)
				return;
			List<byte> nudges = new List<byte> { (byte)nudge._reelNudges.Count };
			byte negative = 0;
			for (int i = 0; i < nudge._reelNudges.Count; i++)
			{
				nudges.AddRange(new[] { (byte)nudge._reelNudges[i]._reel, (byte)Math.Abs(nudge._reelNudges[i]._nudgeDistance) });
				negative |= (byte)(nudge._reelNudges[i]._nudgeDistance < 0 ? 1 << i : 0);
			}
			Field(5, nudges.ToArray());
			Field(6, nudge._reelNudges.ConvertAll(n => (byte)n._reelStatus).ToArray());
			Field(4, negative);
			for (int reel = 0; reel < model._reelsConfig._NumReels; reel++)
				stops[reel] = (byte)symbols._lastFinalBoardPositions[reel];
		}

		/// <summary>
		/// Buffalo's wilds, which only the server draws: a board in ten gets a wild reel (not the
		/// first), another in ten three extra wild cells; the spin type goes in field 10, the wild
		/// reels in field 9, the cells in field 3, and the mechanic puts them on the board as it
		/// does for that server spin.
		/// </summary>
		private void BuffaloWilds(SlotMachineModel model, SymbolSpriteData[][] board)
		{
			CustomBuffaloWilds buffalo = Mechanic<CustomBuffaloWilds>(model);
			int draw = _random.Next(10);
			if (buffalo == null || draw > 1)
				return;
			ServerSpin spin = new ServerSpin { _reelShiftRemovedReel = (int)(draw == 0 ? CustomBuffaloWilds.SpinType.WildReels : CustomBuffaloWilds.SpinType.ExtraWilds) };
			if (draw == 0)
				spin._reelShiftNewReelSymbols = new[] { (SymbolValue)(1 + _random.Next(board.Length - 1)) };
			else
			{
				List<SymbolPosition> cells = new List<SymbolPosition>();
				while (cells.Count < 3)
				{
					SymbolPosition cell = new SymbolPosition(_random.Next(board.Length), _random.Next(board[0].Length));
					if (!cells.Exists(c => c._reel == cell._reel && c._position == cell._position))
						cells.Add(cell);
				}
				spin._changedSymbols = cells.ToArray();
				Field(3, Cells(cells));
			}
			Field(10, (byte)spin._reelShiftRemovedReel);
			if (spin._reelShiftNewReelSymbols != null)
				Field(9, (byte)spin._reelShiftNewReelSymbols[0]);
			ServerSpinSet dealt = (ServerSpinSet)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ServerSpinSet));
			dealt._spin = spin;
			object current = CurrentThemeSpins.GetValue(null);
			CurrentThemeSpins.SetValue(null, dealt);
			ServerSpinsManager._useServerSpinsOverride = true;
			try
			{
				typeof(CustomBuffaloWilds).GetMethod("OnAfterBoardGeneration", Own).Invoke(buffalo, new object[] { model._spinType, board, BoardGenerationPhase.Final });
			}
			finally
			{
				ServerSpinsManager._useServerSpinsOverride = false;
				CurrentThemeSpins.SetValue(null, current);
			}
		}

		private static byte[] Cells(List<SymbolPosition> cells)
		{
			List<byte> bytes = new List<byte>();
			foreach (SymbolPosition cell in cells)
				bytes.AddRange(new[] { (byte)cell._reel, (byte)cell._position });
			return bytes.ToArray();
		}

		private static void Field(byte id, params byte[] payload)
		{
			byte[] field = new byte[payload.Length + 2];
			field[0] = id;
			field[1] = (byte)payload.Length;
			payload.CopyTo(field, 2);
			_fields.Add(field);
		}
	}
}
