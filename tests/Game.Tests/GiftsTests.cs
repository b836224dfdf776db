/*
 * Drives the lobby's bonus buttons through GameStart taps, commands and waits, and checks each
 * payout against the persisted coin count. Every balance read goes through Coins, which also
 * asserts that the credit display's actual credits match, so a payout that reaches only one side
 * fails at the next read. Each scenario boots inside Fresh.Run, passes the gates and reaches the
 * lobby, then moves the client or server clock by command to make the next claim ready. Expected
 * sums come from tuning data, the dialog's multipliers, pinata rank totals, the controller's
 * totals or fixed amounts the scenarios assert.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The lobby's bonuses through the start: each pays once when ready, into the model and the
	/// view alike, refuses a second claim before its timer and pays again once the clock has moved.
	/// </summary>
	public class GiftsTests : TestEngine
	{
		/// <summary>
		/// Reads the persisted coins as a double and asserts that CreditBalance's total-credits
		/// instance holds the same actual credits, so every baseline or comparison taken through it
		/// is also a model-and-view check.
		/// </summary>
		static double Coins()
		{
			double coins = (double)DataPersister.instance._data.numCoins;
			Assert.Equal(coins, (double)CreditBalance.instanceTotalCredits._actualCredits);
			return coins;
		}

		[Fact]
		public void DailyBonusAndWheelPayOnceADayAndRefuseASecondClaim()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				// Straight after the lobby the daily gift is not claimable, so the tap returns
				// false until the client time is moved by 24.
				Assert.False(GameStart.Tap("bottom-bar(Clone)/Daily Gift/Collect Button"));
				GameStart.Command("change client time 24");
				GameStart.Wait(2f);
				// Baseline for every later sum in this scenario: the daily claim, the wheel tap
				// and the spun wheel are all added to it.
				double coins = Coins();
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Daily Gift/Collect Button"));
				Assert.True(GameStart.RunUntil(() => DailyBonusDialog.instance == null, 30f));
				// The first day's pay is dailyBase times the multiplier at index 0; with dailyBase
				// 1000 and a multiplier of 2 the balance must rise by exactly 2000.
				Assert.Equal(coins + TuningDataManager._data.dailyBase * DailyBonusDialog._dayToMultplier[0], Coins());

				// before the next day the gift is not ready: the code's own check refuses both
				Assert.False(DailyGiftController.instance._IsGiftReady);
				Assert.False(DailyGiftController.instance.GetGift());
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Bonuses/Wheel Button"));
				GameStart.Wait(1f);
				// The wheel tap while the gift is not ready must leave the balance exactly 20000
				// above the baseline.
				Assert.Equal(coins + 20000, Coins());

				GameStart.Command("change client time 24");
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Bonuses/Wheel Button"));
				GameStart.Wait(1f);
				// The six-second wait after Spin lets the wheel stop before its Collect button is
				// tapped.
				Assert.True(GameStart.Tap("daily-bonus(Clone)/Root/Wheel/Spin Button"));
				GameStart.Wait(6f);
				Assert.True(GameStart.Tap("daily-bonus(Clone)/Root/Wheel/Collect Button"));
				// The wheel's pay is read back from _totalBonus, so the sum holds wherever the
				// wheel lands; the next assertion only bounds it below by dailyBase.
				Assert.Equal(coins + 20000 + DailyGiftController.instance._totalBonus, Coins());
				Assert.True(DailyGiftController.instance._totalBonus >= TuningDataManager._data.dailyBase);
			});
		}

		[Fact]
		public void HourlyBonusAndItsPinataPayOnceAnHour()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				// the lobby tutorial collected the first hourly bonus: the next waits an hour
				double coins = Coins();
				// The tap succeeds; only the unchanged balance three seconds later shows that the
				// claim paid nothing.
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Hourly Bonus/Collect Button"));
				GameStart.Wait(3f);
				Assert.Equal(coins, Coins());

				// The pinata is set to 1, the rank whose normal and epic totals the payout check
				// below accepts.
				GameStart.Command("set pinata 1");
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Bonuses/Pinata Button"));
				GameStart.Wait(1f);
				for (int i = 0; i < 3; i++)
					Assert.True(GameStart.Tap("hourly-bonus-window(Clone)/Root/Pinata/hourly-bonus-pinata(Clone)"));
				GameStart.Wait(4f);
				// The pinata's share is what remains after the baseline and hourlyBase: baseline
				// 100000, hourlyBase 500 and a balance of 105500 leave 5000, which must equal one
				// of the two rank-1 totals.
				double pinata = Coins() - coins - TuningDataManager._data.hourlyBase;
				Assert.True(pinata == PinataUpgradeManager.GetNormalCoinTotalForRank(1) || pinata == PinataUpgradeManager.GetEpicCoinTotalForRank(1));
				// The displayed credits must also have counted up to the balance, not only the
				// actual credits that Coins compares.
				Assert.Equal(Coins(), CreditBalance.instanceTotalCredits._displayedCredits);
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Bonuses/Pinata Button"));
				Assert.Null(GameObject.Find("hourly-bonus-window(Clone)"));

				coins = Coins();
				GameStart.Command("change client time 1.1");
				GameStart.Wait(2f);
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Hourly Bonus/Collect Button"));
				GameStart.Wait(3f);
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Hourly Bonus/Collect Button"));
				GameStart.Wait(3f);
				// After 1.1 of client time, the two collect taps together must raise the balance
				// by dailyBase in all.
				Assert.Equal(coins + TuningDataManager._data.dailyBase, Coins());
			});
		}

		[Fact]
		public void MysteryGiftPaysOnceAtItsLevelAndThenShowsTheNextOne()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				GameStart.Wait(3f);
				double coins = Coins();
				// Raising the level to 4 by command opens the mystery gift window without a tap;
				// RunUntil polls up to 10 for its Collect button.
				GameStart.Command("set level 4");
				Assert.True(GameStart.RunUntil(() => GameObject.Find("mystery-gift-window(Clone)/Collect/Collect Button") != null, 10f));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("mystery-gift-window(Clone)/Collect/Collect Button"));
				GameStart.Wait(4f);
				Assert.Equal(coins + 50000, Coins());

				// until level 8 the button shows the next gift, and nothing can be collected
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Mystery Gift Button"));
				Assert.True(GameStart.RunUntil(() => GameObject.Find("mystery-gift-window(Clone)/Next Gift/Level") != null, 10f));
				GameStart.Wait(1f);
				Assert.Equal("8", GameObject.Find("mystery-gift-window(Clone)/Next Gift/Level").GetComponent<TMPro.TextMeshProUGUI>().text);
				Assert.Null(GameObject.Find("mystery-gift-window(Clone)/Collect"));
				// Reopening through the bottom bar shows only the next gift, and the unchanged
				// balance proves that the reopen paid nothing.
				Assert.Equal(coins + 50000, Coins());
			});
		}

		[Fact]
		public void ServerGiftsWaitInTheGiftBoxUntilClaimed()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				double coins = Coins();
				GameStart.Command("change server time 1");
				// the tutorial's saves asked for gifts: a save asks again ten minutes later
				Assert.True(GameStart.RunUntil(() => FreeGiftManager.instance._freeGifts.Count == 2, 900f));
				Assert.True(GameStart.Tap("bottom-bar(Clone)/Gift Box Button"));
				// Both the manager's list and the window's rows must reach two before a row is
				// tapped, so the tap lands on a filled list.
				Assert.True(GameStart.RunUntil(() => GiftBoxWindow.instance != null && GiftBoxWindow.instance._viewContent.childCount == 2, 30f));
				GameStart.Wait(1f);
				// GameObject.Find returns one matching row, so exactly one gift is claimed: the
				// balance rises by 25000 and one gift remains.
				Assert.True(GameStart.Tap("gift-box(Clone)/Root/Gifts/gift-box-row(Clone)/Collect Button"));
				GameStart.Wait(1f);
				Assert.Equal(coins + 25000, Coins());
				Assert.Single(FreeGiftManager.instance._freeGifts);
			});
		}
	}
}
