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
		/// (fields 10, 9) and Hospital's wild reveal (fields 3 and 1, 9 or 8).
		/// </summary>
		private static void Draw(SlotMachineModel model, SymbolSpriteData[][] board)
		{
			_fields.Clear();
			object[] args = { model._spinType, board, BoardGenerationPhase.Final };
			// what their draws' own resolving of the board changes in the mechanics (the respins' start) is put back
			Action undo = Keep(model);
			foreach (CustomMechanics mechanic in model._customMechanics)
				if (mechanic is CustomAllSymbolTypeReplace || mechanic is CustomRandomSymbols || mechanic is CustomReelShift)
					(mechanic is CustomRandomSymbols ? typeof(CustomRandomSymbols) : mechanic.GetType()).GetMethod("OnAfterBoardGeneration", Own).Invoke(mechanic, args);
			foreach (CustomMechanics mechanic in model._customMechanics)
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
			undo();
			HospitalWildReveal reveal = Mechanic<HospitalWildReveal>(model);
			if (reveal != null)
				Reveal(model, reveal, board);
		}

		/// <summary>
		/// Hospital's landed wilds open as the reveal draws them: scatters first then credits with
		/// their prizes, or all into the collection meter (field 8 255).
		/// </summary>
		private static void Reveal(SlotMachineModel model, HospitalWildReveal reveal, SymbolSpriteData[][] board)
		{
			SymbolCollectionManagerModel symbols = model._symbolCollectionManagerModel;
			SymbolSpriteData[][] finalBoard = symbols._finalBoard;
			symbols._finalBoard = board;
			try
			{
				typeof(HospitalWildReveal).GetMethod("OnBeforeSpinResultsCalculation", Own).Invoke(reveal, null);
			}
			finally
			{
				symbols._finalBoard = finalBoard;
			}
			if (reveal._doCreditReveal)
			{
				List<SymbolPosition> cells = new List<SymbolPosition>(reveal._scatterPositions);
				cells.AddRange(reveal._creditPositions);
				Field(3, Cells(cells));
				Field(1, (byte)reveal._scatterPositions.Count);
				Field(9, reveal._creditPrizeIndicies.ConvertAll(i => (byte)i).ToArray());
			}
			else if (reveal._doCollectionReveal)
			{
				Field(3, Cells(reveal._collectionPositions));
				Field(8, 255);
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
