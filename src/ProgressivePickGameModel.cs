using System;
using System.Collections.Generic;
using ProgressivePick;
using UnityEngine;

/// <summary>
/// A progressive pick game decided up front: each pick opens one chest, drawn by weight. Coins
/// pay their value times the bet, a Multiplier multiplies what the coins paid so far, a Skull
/// costs a life and the Grail pays the jackpot and ends the game. The game ends with the Grail,
/// when the lives run out or when every chest is open.
///
/// Weights text: one tab-separated row per prize, "type  value  weight" (type a PrizeType name;
/// value a bet multiple, a multiplier factor, or unused).
/// </summary>
public class ProgressivePickGameModel
{
	public struct Pick
	{
		public PrizeType _type;
		public double _value;
	}

	/// <summary>
	/// Debug: the next game runs until the Grail is found. Cleared once used.
	/// </summary>
	public static bool _fullGameTrigger;

	public List<Pick> _picks = new List<Pick>();
	public double _totalWinnings;
	public EndGameReason _endGameReason = EndGameReason.Unknown;
	public int _livesLeft;

	private struct Entry
	{
		public PrizeType _type;
		public double _value;
		public int _weight;
	}

	private readonly List<Entry> _entries = new List<Entry>();

	public ProgressivePickGameModel(Brain brain, string configWeights, int numChests, int lives, bool forceFirstGoodPick)
	{
		Parse(configWeights);
		double bet = brain._slotMachineModel._lastBetAmount;
		bool full = _fullGameTrigger;
		_fullGameTrigger = false;
		_livesLeft = lives;

		double coins = 0;
		for (int pick = 0; pick < numChests; pick++)
		{
			// A full game loses no lives and finds the Grail with the last chest.
			bool noSkull = full || (pick == 0 && forceFirstGoodPick);
			Entry entry;
			if (!(full && pick == numChests - 1 && Find(PrizeType.Grail, out entry)))
			{
				entry = Draw(noSkull, full);
			}
			_picks.Add(new Pick { _type = entry._type, _value = entry._value });

			switch (entry._type)
			{
				case PrizeType.Coins:
				case PrizeType.Diamonds:
					coins += entry._value * bet;
					break;
				case PrizeType.Multiplier:
					coins *= entry._value;
					break;
				case PrizeType.Skull:
					_livesLeft--;
					break;
				case PrizeType.Grail:
					coins += entry._value * bet;
					_endGameReason = EndGameReason.JackpotWin;
					break;
			}
			if (_endGameReason == EndGameReason.JackpotWin)
			{
				break;
			}
			if (_livesLeft <= 0)
			{
				_endGameReason = EndGameReason.OutOfLives;
				break;
			}
		}
		_totalWinnings = coins;
	}

	private void Parse(string config)
	{
		foreach (var line in config.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries))
		{
			if (line.StartsWith("#"))
			{
				continue;
			}
			var tokens = line.Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length < 3)
			{
				continue;
			}
			_entries.Add(new Entry
			{
				_type = (PrizeType)Enum.Parse(typeof(PrizeType), tokens[0].Trim(), true),
				_value = double.Parse(tokens[1]),
				_weight = int.Parse(tokens[2]),
			});
		}
		if (_entries.Count == 0)
		{
			throw new FormatException("ProgressivePickGameModel: no prizes in the weights");
		}
	}

	private bool Find(PrizeType type, out Entry entry)
	{
		for (int i = 0; i < _entries.Count; i++)
		{
			if (_entries[i]._type == type)
			{
				entry = _entries[i];
				return true;
			}
		}
		entry = default(Entry);
		return false;
	}

	private Entry Draw(bool noSkull, bool noGrail)
	{
		int total = 0;
		for (int i = 0; i < _entries.Count; i++)
		{
			if (Allowed(_entries[i], noSkull, noGrail))
			{
				total += Mathf.Max(0, _entries[i]._weight);
			}
		}
		if (total <= 0)
		{
			return _entries[0];
		}
		int roll = UnityEngine.Random.Range(0, total);
		for (int i = 0; i < _entries.Count; i++)
		{
			if (!Allowed(_entries[i], noSkull, noGrail))
			{
				continue;
			}
			int w = Mathf.Max(0, _entries[i]._weight);
			if (roll < w)
			{
				return _entries[i];
			}
			roll -= w;
		}
		return _entries[_entries.Count - 1];
	}

	private static bool Allowed(Entry entry, bool noSkull, bool noGrail)
	{
		return !(noSkull && entry._type == PrizeType.Skull) && !(noGrail && entry._type == PrizeType.Grail);
	}
}
