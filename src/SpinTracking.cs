/*
 * Collects spin statistics for the current bet (spins, paid bet total, wins, payout, XP,
 * tournament points) and uploads them as one player_spin or player_highlight event through
 * SendAndReset, then clears them. A batch is sent when the bet or tournament key changes, when a
 * forced result is pending, after 20 spins ending on a paid spin, or when a feature win arrives.
 * AddSpinResult runs once per spin: it sends the old batch before counting the new spin, emits
 * change_bet and bet-reduction out_of_coin_v2 events, and feeds AddWinFrequency. _lastBet and
 * _spinsAtLastBet are not cleared by Reset, so AddedCoinsToBank and OnPause can compare them with
 * the bank.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using com.adjust.sdk;
using DeltaDNA;

public class SpinTracking
{
	public float _lastBet;									// Last bet placed by the player, may or may not have been used to spin the reels
	/// <summary>
	/// Number of consecutive positive-bet spins at _lastBet. It restarts at 1 when the bet differs
	/// and is not cleared by Reset.
	/// </summary>
	public int _spinsAtLastBet;
	public float _betPerSpin;								// Bet amount currently in use

	// stats for this bet amount
	private int _betCnt;
	/// <summary>
	/// Sums the bet of Paid spins only, so free spins raise _betCnt but not this total.
	/// </summary>
	private double _betAmt;
	private int _winCnt;
	private double _winAmt;
	/// <summary>
	/// Reset does not clear this; it is zeroed only when the tournament key changes, so each report
	/// carries the running total for the current tournament.
	/// </summary>
	private double _tournamentPoints;
	private double _xpAmt;
	private string _tourneyKey;
	private int _tourneyLength;
	/// <summary>
	/// Cleared by every Paid spin and set from the model's pending forced result; it is reported as
	/// is_forced.
	/// </summary>
	private string _forcedResult;
	private float _timeOfLastBetChange;

	private const int WIN_FREQ_MULTIPLIERS = 8;
	/// <summary>
	/// Slot i counts spins since the last win of at least (i+1)*5 times the bet, covering 5x up to
	/// 40x.
	/// </summary>
	private int[] _winFreqSpins = new int[WIN_FREQ_MULTIPLIERS];

	public SpinTracking()
	{
		Reset();
	}

	/// <summary>
	/// Clears only the per-batch counters; tournament data, the forced label, the last-bet counters
	/// and the win-frequency counters persist. Zeroing _betPerSpin makes the next AddSpinResult
	/// take its first-bet branch.
	/// </summary>
	public void Reset()
	{
		_betPerSpin = 0;
		_betCnt = 0;
		_betAmt = 0;
		_winCnt = 0;
		_winAmt = 0;
		_xpAmt = 0;
	}

	/// <summary>
	/// Order matters: the bet and tournament checks and their SendAndReset calls run before this
	/// spin is added, so the closed batch never contains it.
	/// </summary>
	public void AddSpinResult(float betAmount, SpinResultSummary summary)
	{
		if (summary == null) { return; }

		double winAmt = summary._totalPayout + summary._freeSpinCarryOver;
		double xpAmt = summary._totalXp;
		bool newTournName = false;
		bool newBetAmount = false;

		if (summary._spinType == SlotMachineModel.SpinType.Paid) { _forcedResult = null; }

		// Detects null to key, key to a different key, and key to null, because Equals(null) is
		// false.
		if (_tourneyKey == null && summary._tournamentKey != null || _tourneyKey != null && !_tourneyKey.Equals(summary._tournamentKey))
		{
			newTournName = true;
		}

		float prevBet = _betPerSpin;

		// Because Reset zeroes _betPerSpin, the first spin after any report also lands here and
		// emits change_bet.
		if (_betPerSpin == 0)
		{
			newBetAmount = true; // first bet amount
			_timeOfLastBetChange = Time.time;
		}
		else if (betAmount != _betPerSpin)
		{
			newBetAmount = true;
			SendAndReset("changed bet: " + _betPerSpin.ToString("N0") + " -> " + betAmount.ToString("N0"), TrackingEventType.spin);
		}
		else if (newTournName)
		{
			SendAndReset("new tourney", TrackingEventType.spin);
		}

		// Flushes the earlier spins so that the forced spin is sent below as a one-spin batch
		// tagged with its forced result.
		if (Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedResult.IsNotEmpty())
		{
			SendAndReset("next spin is forced result", TrackingEventType.spin);
		}

		if (newBetAmount)
		{
			TrackingEvent te = new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_bet);
			te.bet = (ulong)betAmount;
			// prevBet holds the bet from before any send above (zero for the first bet after
			// a Reset).
			te.val = prevBet;
			te.secs = Mathf.Min(60f, Time.time - _timeOfLastBetChange); // clamp crazy time jumps (e.g., going to sleep)
			TrackingEngine.UploadEvent(te, true);
			_timeOfLastBetChange = Time.time;
		}

		if (newTournName)
		{
			// The length comes from the tournament data at the moment the key changes, or zero
			// when there is none.
			_tourneyLength = TournamentDataManager._data == null ? 0 : (int)TournamentDataManager._data.durationMinutes;
			_tourneyKey = summary._tournamentKey;
			_tournamentPoints = 0;
		}

		_tournamentPoints += summary._tournamentPoints;

		if (betAmount > 0)
		{
			if (betAmount == _lastBet)
			{
				++_spinsAtLastBet;
			}
			else
			{
				// Example: six spins at 5000, then a bet of 2000, uploads val 2000, val2 5000 and
				// sub3 "6"; raising the bet never reports.
				if (_spinsAtLastBet >= 5 && _lastBet > betAmount) // almost OOC
				{
					TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin_v2)
					{
						val = betAmount,
						val2 = _lastBet,
						sub3 = _spinsAtLastBet.ToString(),
						sub4 = TrackingEventSub2.bet_reduction.ToString(),
					}, true);
				}

				_spinsAtLastBet = 1;
			}

			_lastBet = betAmount;
		}

		_betPerSpin = betAmount;
		++_betCnt;
		if (summary._spinType == SlotMachineModel.SpinType.Paid) { _betAmt += betAmount; }

		// Send any free spin wins too
		if (winAmt > 0)
		{
			++_winCnt;
			_winAmt += winAmt;
		}
		else if (summary._containsAnyWin || (summary._specialSpins > 0 && summary._spinType == SlotMachineModel.SpinType.Paid)) // for regular wins only
		{
			++_winCnt;
		}

		_xpAmt += xpAmt;

		// Should we send report ?
		if (_betCnt >= 20 && summary._spinType == SlotMachineModel.SpinType.Paid)
		{
			SendAndReset("20 spins", TrackingEventType.spin);
		}

		AddWinFrequency(betAmount, winAmt);

		if (Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedResult.IsNotEmpty())
		{
			_forcedResult = Brain.instance._slotMachineModel._symbolCollectionManagerModel._forcedResult;
			SendAndReset(_forcedResult, TrackingEventType.spin);
		}
	}

	/// <summary>
	/// Every spin increments all eight counters. A win of at least 5x reports the counter for its
	/// band and then zeroes that band and every lower one.
	/// </summary>
	public void AddWinFrequency(float betAmount, double winAmt)
	{
		for (int i = 0; i < WIN_FREQ_MULTIPLIERS; i++)
		{
			++_winFreqSpins[i];
		}

		// The multiplier is capped at 40 so the index stays in range; a zero bet divides to
		// infinity or NaN, so the test below skips zero bets and nothing is sent.
		float winMultiplier = Mathf.Min(40, (float)(winAmt / betAmount));

		if (betAmount > 0 && winMultiplier >= 5)
		{
			// Example: bet 100, win 1730 gives 17.3, so index 3 and multiple 15, then index 2. The
			// spins value includes this spin, and slots 0 to 2 are zeroed.
			int index = Mathf.FloorToInt(winMultiplier / 5);
			int multiple = index * 5;
			index--;
			int spins = _winFreqSpins[index];

			if (Brain.instance._slotMachineModel.SimulatorRunning() == false)
			{
				TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.win_freq)
				{
					win_multiple = (ulong)multiple,
					win = (ulong)winAmt,
					bet = (ulong)betAmount,
					spins = (ulong)spins,
					txt_val = BetAmountManager.GetBetDescription(_betPerSpin),
				}, true);
			}

			for (int i = 0; i <= index; i++)
			{
				_winFreqSpins[i] = 0;
			}
		}
	}

	/// <summary>
	/// Sends the pending batch first, so the feature event follows the spins that led to it.
	/// </summary>
	public void AddFeatureWin(TrackingEvent tEvent, UInt64 avgBet)
	{
		SendAndReset("got feature win", TrackingEventType.spin);

		if (!Brain.instance._slotMachineModel.SimulatorRunning())
		{
			tEvent.txt_val = BetAmountManager.GetBetDescription(avgBet);
			tEvent.bet = avgBet;
			ZENLANIX.Debug.LogFormat("SpinTracking.AddFeatureWin: {0}: bet({1:N0}) winAmt({2:N0}) val1({3:N0}) val2({4:N0})", tEvent.feature, tEvent.bet, tEvent.coin_source, tEvent.val, tEvent.val2);

			TrackingEngine.UploadEvent(tEvent, true);
		}
	}

	/// <summary>
	/// Does nothing when no spins are counted. Under the gameplay simulator it returns before
	/// Reset, so the counters keep growing. While the model simulator runs, nothing is uploaded but
	/// the counters are still reset.
	/// </summary>
	public void SendAndReset(string why, TrackingEventType featureWinType = TrackingEventType.spin)
	{
		if (_betCnt == 0) { return; } // no spins since last send

		if (SlotMachine.instance._gameplaySimulator) { return; }

		if (Brain.instance._slotMachineModel.SimulatorRunning() == false)
		{
			if (QuestManager.instance.IsFreeMaxBetQuest())
			{
				_betAmt = 0;
			}

			ZENLANIX.Debug.LogFormat("SpinTracking.SendAndReset: {10}-{0}: betPerSpin({1:N0}) betCnt({2}) betAmt({3:N0}) winCnt({4}) winAmt({5:N0}) xpAmt({6:N0}) tourney({7}) gems({8:N0}) forced({9})", why, _betPerSpin, _betCnt, _betAmt, _winCnt, _winAmt, _xpAmt, _tourneyKey, _tournamentPoints, _forcedResult, featureWinType);

			TrackingEvent te = new TrackingEvent(TrackingEventCategory.play, featureWinType == TrackingEventType.spin ? TrackingEventType.player_spin : TrackingEventType.player_highlight);
			te.feature = featureWinType.ToString();
			te.bet = (ulong)_betPerSpin;
			te.spins = (ulong)_betCnt;
			te.wins = (ulong)_winCnt;
			te.coin_source = (ulong)_winAmt;
			te.coin_sink = (ulong)_betAmt;
			te.exp_source = (ulong)_xpAmt;
			te.tournament_gems_source = (ulong)_tournamentPoints;
			te.tournament = TournamentDataManager.GetTournamentTypeForKey(_tourneyKey);
			// Length is sent only with a non-empty key.
			te.tournament_length = _tourneyKey.IsNotEmpty() ? _tourneyLength : 0;
			te.tournament_key = _tourneyKey;
			te.is_forced = _forcedResult;
			te.txt_val = BetAmountManager.GetBetDescription(_betPerSpin);
			TrackingEngine.UploadEvent(te, true);
		}

		Reset();
	}

	[System.Diagnostics.Conditional("APPSFLYER")]
	public static void SendAppsflyerEvent(TrackingEvent evt)
	{
	}

	/// <summary>
	/// Static entry point; TrackingEngine calls it for IAP events. It does nothing until a slot
	/// machine and its tracker exist.
	/// </summary>
	public static void AddedCoinsToBankEvent(double coins, string what)
	{
		if (SlotMachine.instance != null && SlotMachine.instance._spinTracking != null)
		{
			SlotMachine.instance._spinTracking.AddedCoinsToBank(coins, what);
		}
	}

	void AddedCoinsToBank(double coins, string what)
	{
		ObscuredDouble bank = DataPersister.instance._data.numCoins;
		// The bank already includes the coins, so subtracting them gives the balance before.
		// Example: bank 12000 after 10000 coins gives 2000; a last bet of 5000 exceeds it, so the
		// out-of-coin event fires.
		double prevBank = bank - coins;
		if (_lastBet > prevBank)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin_v2)
			{
				val = _lastBet,
				val2 = prevBank,
				sub3 = _spinsAtLastBet.ToString(),
				sub4 = TrackingEventSub2.ooc.ToString(),
				sub6 = what,
			}, true);
		}
	}

	/// <summary>
	/// Same check against the current bank, tagged as a quit.
	/// </summary>
	public void OnPause()
	{
		ObscuredDouble bank = DataPersister.instance._data.numCoins;
		if (_lastBet > bank)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.out_of_coin_v2)
			{
				val = _lastBet,
				sub3 = _spinsAtLastBet.ToString(),
				sub4 = TrackingEventSub2.ooc.ToString(),
				sub6 = TrackingEventSub2.quit.ToString(),
			}, true);
		}
	}
}
