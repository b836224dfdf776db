using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The whole clue bonus game, decided up front. Each panel holds a prize (a multiplier of the
/// prize base); every pick reveals a clue for one panel, a Wild (a clue for every panel) or a
/// Bump (every panel's prize grows). The first panel to collect _numToComplete clues wins its
/// prize. _steps[0] holds the starting prizes; step i is what pick i reveals.
///
/// Weights text, one tab-separated row per key:
///   prizes   multiplier of each panel, first (top) prize first
///   weights  weight of a clue for each panel
///   wild     weight of a Wild
///   bump     weight of a Bump, then the factor it multiplies every prize by
///   complete clues needed to win a panel
///   chests   chests on the board (the ones not picked are revealed at the end)
/// </summary>
public class ClueBonusGameModel
{
	public enum Prize
	{
		None,
		FirstPrize,
		SecondPrize,
		ThirdPrize,
		FourthPrize,
		FifthPrize,
		Wild,
		Bump,
	}

	public class Step
	{
		public Prize _prize;
		public List<double> _prizes;
		public int[] _clues;
	}

	/// <summary>
	/// Debug: the next game built is won by this prize. Cleared once used.
	/// </summary>
	public static Prize _forcedPrize = Prize.None;

	private const int MAX_PICKS = 1000;

	public readonly List<double> INITIAL_PRIZES = new List<double>();
	public List<Step> _steps = new List<Step>();
	public List<Prize> _unrevealedPrizes = new List<Prize>();
	public int _numToComplete = 3;
	public double _totalWinnings;

	public double PrizeBase { get; private set; }

	private List<int> _clueWeights = new List<int>();
	private int _wildWeight;
	private int _bumpWeight;
	private double _bumpFactor = 1.5;
	private int _numChests = 15;

	public ClueBonusGameModel(string configWeights, bool useCustomBonusFromSymbolsPrizeBase)
	{
		Parse(configWeights);
		PrizeBase = GetPrizeBase(useCustomBonusFromSymbolsPrizeBase);
		Play();
		_totalWinnings = _steps[_steps.Count - 1]._prizes[WinIndex(_steps[_steps.Count - 1])] * PrizeBase;
	}

	private static double GetPrizeBase(bool useCustomBonusFromSymbols)
	{
		var model = SlotMachine.instance._model;
		if (useCustomBonusFromSymbols)
		{
			var bonusFromSymbols = model.GetCustomMechanics<CustomBonusFromSymbols>();
			if (bonusFromSymbols != null && bonusFromSymbols._bonusAmount > 0)
			{
				return bonusFromSymbols._bonusAmount;
			}
		}
		return model._lastBetAmount;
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
			if (tokens.Length < 2)
			{
				continue;
			}
			switch (tokens[0].Trim().ToLower())
			{
				case "prizes":
					for (int i = 1; i < tokens.Length; i++)
					{
						INITIAL_PRIZES.Add(double.Parse(tokens[i]));
					}
					break;
				case "weights":
					for (int i = 1; i < tokens.Length; i++)
					{
						_clueWeights.Add(int.Parse(tokens[i]));
					}
					break;
				case "wild":
					_wildWeight = int.Parse(tokens[1]);
					break;
				case "bump":
					_bumpWeight = int.Parse(tokens[1]);
					if (tokens.Length > 2)
					{
						_bumpFactor = double.Parse(tokens[2]);
					}
					break;
				case "complete":
					_numToComplete = Mathf.Max(1, int.Parse(tokens[1]));
					break;
				case "chests":
					_numChests = int.Parse(tokens[1]);
					break;
			}
		}
		if (INITIAL_PRIZES.Count == 0 || INITIAL_PRIZES.Count > 5)
		{
			throw new FormatException("ClueBonusGameModel: between 1 and 5 prizes are needed, got " + INITIAL_PRIZES.Count);
		}
		while (_clueWeights.Count < INITIAL_PRIZES.Count)
		{
			_clueWeights.Add(1);
		}
	}

	private static Prize PrizeForPanel(int panel)
	{
		return Prize.FirstPrize + panel;
	}

	private void Play()
	{
		var first = new Step
		{
			_prize = Prize.None,
			_prizes = new List<double>(INITIAL_PRIZES),
			_clues = new int[INITIAL_PRIZES.Count],
		};
		_steps.Add(first);

		int forced = _forcedPrize == Prize.None ? -1 : (int)_forcedPrize - (int)Prize.FirstPrize;
		if (forced >= INITIAL_PRIZES.Count)
		{
			forced = -1;
		}
		_forcedPrize = Prize.None;

		var last = first;
		for (int pick = 0; WinIndex(last) < 0; pick++)
		{
			// Once the chests left are just enough for the leading panel (the forced one, when
			// set) to complete, or past MAX_PICKS, that panel is given clues until it completes,
			// so the game ends by the board's last chest.
			int leader = forced >= 0 ? forced : LeadingPanel(last);
			bool lastChests = _numChests - pick <= _numToComplete - last._clues[leader];
			var prize = pick < MAX_PICKS && !lastChests ? Draw(last, forced) : PrizeForPanel(leader);
			var step = new Step
			{
				_prize = prize,
				_prizes = new List<double>(last._prizes),
				_clues = (int[])last._clues.Clone(),
			};
			if (prize == Prize.Bump)
			{
				for (int i = 0; i < step._prizes.Count; i++)
				{
					step._prizes[i] *= _bumpFactor;
				}
			}
			else if (prize == Prize.Wild)
			{
				for (int i = 0; i < step._clues.Length; i++)
				{
					step._clues[i]++;
				}
			}
			else
			{
				step._clues[prize - Prize.FirstPrize]++;
			}
			_steps.Add(step);
			last = step;
		}

		int unpicked = _numChests - (_steps.Count - 1);
		var open = new Step { _clues = new int[INITIAL_PRIZES.Count] };
		for (int i = 0; i < unpicked; i++)
		{
			_unrevealedPrizes.Add(Draw(open, -1));
		}
	}

	private static int LeadingPanel(Step step)
	{
		int leader = 0;
		for (int i = 1; i < step._clues.Length; i++)
		{
			if (step._clues[i] > step._clues[leader])
			{
				leader = i;
			}
		}
		return leader;
	}

	/// <summary>
	/// A weighted draw. With a forced winner, nothing may complete another panel first.
	/// </summary>
	private Prize Draw(Step last, int forced)
	{
		var options = new List<KeyValuePair<Prize, int>>();
		for (int i = 0; i < _clueWeights.Count && i < INITIAL_PRIZES.Count; i++)
		{
			if (forced < 0 || i == forced || last._clues[i] + 1 < _numToComplete)
			{
				options.Add(new KeyValuePair<Prize, int>(PrizeForPanel(i), _clueWeights[i]));
			}
		}
		bool wildAllowed = true;
		if (forced >= 0)
		{
			for (int i = 0; i < last._clues.Length; i++)
			{
				if (i != forced && last._clues[i] + 1 >= _numToComplete)
				{
					wildAllowed = false;
				}
			}
		}
		if (wildAllowed && _wildWeight > 0)
		{
			options.Add(new KeyValuePair<Prize, int>(Prize.Wild, _wildWeight));
		}
		if (_bumpWeight > 0)
		{
			options.Add(new KeyValuePair<Prize, int>(Prize.Bump, _bumpWeight));
		}

		int total = 0;
		foreach (var option in options)
		{
			total += Mathf.Max(0, option.Value);
		}
		if (total <= 0)
		{
			return PrizeForPanel(forced >= 0 ? forced : 0);
		}
		int roll = UnityEngine.Random.Range(0, total);
		foreach (var option in options)
		{
			int w = Mathf.Max(0, option.Value);
			if (roll < w)
			{
				return option.Key;
			}
			roll -= w;
		}
		return options[options.Count - 1].Key;
	}

	/// <summary>
	/// The panel the step completes, or -1 when none is complete. When a Wild completes several at
	/// once, the biggest prize wins.
	/// </summary>
	public int WinIndex(Step step)
	{
		int winner = -1;
		for (int i = 0; i < step._clues.Length; i++)
		{
			if (step._clues[i] >= _numToComplete && (winner < 0 || step._prizes[i] > step._prizes[winner]))
			{
				winner = i;
			}
		}
		return winner;
	}
}
