// Stand-in for the game's server: deals the Sonic bonus game's sequences (<id>_Bonus), each round's three picks drawn from the theme's own prize table.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Server
	{
		private const int SonicBonusGames = 50;

		/// <summary>
		/// The bonus block of a theme that carries the Sonic mechanic, or null: each game is a paid
		/// record (round 1) with the later rounds chained after it as free records, all tagged Bonus;
		/// a record's stops are the three picks' prize types, its ratio what they pay against the bet.
		/// Rounds go on, as the game plays them, until the strikes take the lives or the Eggman hits
		/// reach the jackpot; a game longer than the round multipliers, or one whose last board passes
		/// the jackpot's hits (the game shows each hit on one of its Eggman health slots), is drawn again.
		/// </summary>
		internal static byte[] SonicBonusBlock(SlotMachineModel model)
		{
			CustomSonicSpins sonic = model.GetCustomMechanics<CustomSonicSpins>();
			if (sonic == null || sonic._tuning._rounds.Length == 0)
				return null;
			SonicTuning tuning = sonic._tuning;
			NPack.MersenneTwister random = new NPack.MersenneTwister();
			// a full bar holds animals worth the bet times the bet mod each, which the game divides back out
			double average = model._lastBetAmount;
			Dictionary<SonicBonusGame.PrizeType, double> values = new Dictionary<SonicBonusGame.PrizeType, double>();
			values[SonicBonusGame.PrizeType.Rabbit] = Math.Round(average * tuning._rabbitPrizeMod / 10) * 10;
			values[SonicBonusGame.PrizeType.Squirrel] = Math.Round(average * tuning._squirrelPrizeMod / 10) * 10;
			values[SonicBonusGame.PrizeType.Chicken] = Math.Round(average * tuning._chickenPrizeMod / 10) * 10;
			values[SonicBonusGame.PrizeType.AnimalGroup] = values[SonicBonusGame.PrizeType.Rabbit] + values[SonicBonusGame.PrizeType.Squirrel] + values[SonicBonusGame.PrizeType.Chicken];
			List<byte> bytes = new List<byte>();
			for (int game = 0; game < SonicBonusGames; game++)
			{
				List<byte[]> rounds = new List<byte[]>();
				List<double> pays = new List<double>();
				int lives = tuning._sonicLives, hits = 0;
				while (lives > 0 && hits < tuning._hitsForJackpot)
				{
					if (rounds.Count == tuning._roundMultipliers.Length)
					{
						rounds.Clear();
						pays.Clear();
						lives = tuning._sonicLives;
						hits = 0;
					}
					URandom.ShuffleBagCollection<SonicBonusGame.PrizeType> bag = new URandom.ShuffleBagCollection<SonicBonusGame.PrizeType>(random);
					foreach (SonicTuning.BonusPrize prize in tuning._rounds[0]._prizes)
						bag.Add(prize._type, prize._numPrizes);
					byte[] picks = new byte[3];
					double pay = 0;
					for (int i = 0; i < picks.Length; i++)
					{
						SonicBonusGame.PrizeType type = bag.Next();
						picks[i] = (byte)type;
						double value;
						if (values.TryGetValue(type, out value))
							pay += value * tuning._roundMultipliers[rounds.Count];
						if (type == SonicBonusGame.PrizeType.Strike)
							lives--;
						else if (type == SonicBonusGame.PrizeType.Eggman)
							hits++;
					}
					rounds.Add(picks);
					pays.Add(pay);
				}
				if (hits > tuning._hitsForJackpot)
				{
					game--;
					continue;
				}
				if (hits >= tuning._hitsForJackpot)
					pays[pays.Count - 1] += tuning._jackpotAmount * average;
				for (int r = 0; r < rounds.Count; r++)
				{
					bytes.Add((byte)(r == 0 ? 1 : 0));
					bytes.Add((byte)ServerSpin.SpecialSpinTag.Bonus);
					bytes.AddRange(BitConverter.GetBytes((int)Math.Round(pays[r] / model._lastBetAmount * 100.0)));
					bytes.AddRange(rounds[r]);
				}
			}
			bytes.AddRange(new byte[8]);
			byte[] block = bytes.ToArray();
			Array.Copy(ServerSpin.CreateChecksumFromBytes(block, block.Length), 0, block, block.Length - 8, 8);
			return block;
		}
	}
}
