/*
 * Boots the whole game through Fresh.Run and drives it by tapping scene paths and running frames
 * until a condition holds, with every wait bounded in seconds. The tests check that both buy
 * buttons open the coin-store promo and that its offers come back declined. They also check that
 * server promos and subscriptions load, that spins fill the piggy bank by a tenth of the bet, and
 * that an empty balance makes a spin open the coin store. Saved balances are read before and after
 * to show no purchase went through.
 */
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The store, promotions and piggy bank through the start: every purchase is answered unpaid.</summary>
	public class StoreTests : TestEngine
	{
		[Fact]
		public void BuyButtonsOpenTheStoreWhosePackagesAreDeclinedUnpaid()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				// The coin-store promo must have arrived before the buy buttons are tapped.
				Assert.True(GameStart.RunUntil(() => PromoManager.GetCoinStorePromo() != null, 30f));
				Assert.Equal("$0.99", IapManager.instance.GetPriceForSku("coins1"));
				double coins = (double)DataPersister.instance._data.numCoins;
				foreach (string button in new[] { "bottom-bar(Clone)/Buy Button", "top-bar(Clone)/Buy Button" })
				{
					Assert.True(GameStart.Tap(button));
					Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<PromoV2>() != null && Object.FindObjectOfType<PromoV2>()._isShown, 10f));
					PromoV2 store = Object.FindObjectOfType<PromoV2>();
					Assert.Equal("coin-store", store._info._id);
					// a Bronze player's packages carry the promo's coins
					Assert.Equal("10,000", GameObject.Find("promo-coin-store(Clone)/Root/Offer 1/Coins").GetComponent<CustomFont>()._text);
					Assert.Equal("60,000", GameObject.Find("promo-coin-store(Clone)/Root/Offer 2/Coins").GetComponent<CustomFont>()._text);
					for (int i = 0; i < 2; i++)
					{
						// Each offer tap blocks the store while the purchase is pending and
						// unblocks it after the unpaid answer. Tapping twice shows the store stays
						// usable after a decline.
						Assert.True(GameStart.Tap("promo-coin-store(Clone)/Root/Offer 1/Buy Button"));
						Assert.True(store.IsBlocked());
						Assert.True(GameStart.RunUntil(() => !store.IsBlocked(), 10f));
					}
					Assert.True(GameStart.Tap("promo-coin-store(Clone)/Root/Close Button"));
					Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<PromoV2>() == null, 10f));
				}
				// Coins and the purchase count are unchanged after four declined offers.
				Assert.Equal(coins, (double)DataPersister.instance._data.numCoins);
				Assert.Equal(0, DataPersister.instance._data.numPurchases);
			});
		}

		[Fact]
		public void PromosArriveFromTheServerAndTheLobbyShowsTheTilePromo()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				Assert.True(GameStart.RunUntil(() => PromoManager.GetAllPromos() != null, 30f));
				GameStart.Command("promo list");
				Assert.Equal("vip-data", PromoManager.GetVipDataPromo()._id);
				Assert.Contains(PromoManager.GetActivePromos(), p => p._id == "sale" && p.InActiveTime());
				Assert.Equal(9.99f, SubscriptionManager.GetDataForSku("sub2").GetIAPPackageData().dollarPrice);
				GameObject tile = GameObject.Find("Canvas/tiled-lobby(Clone)/Scroll/lobby-promo-tile(Clone)");
				Assert.Equal("gold-rush", tile.GetComponent<TimedEventQuestPromoTile>().eventName);
			});
		}

		[Fact]
		public void SpinsFillThePiggyBankWhoseWindowShowsTheTotalAndBreakingItIsDeclined()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				// the tutorial's spin filled the bank's start amount by its share of the bet
				PersistedData data = DataPersister.instance._data;
				double total = data.piggyBankTotal;
				// The bank starts at 5000 and gains a tenth of each bet; for example, a bet of
				// 1,000 adds 100. The share is computed with 0.1f and compared to six decimals.
				Assert.Equal(5000 + (double)SlotMachine.instance._model._lastBetAmount * 0.1f, total, 6);
				Assert.True(GameStart.Tap("Canvas/tiled-lobby(Clone)/Scroll/lobby-tile(Clone)"));
				SlotMachine machine = SlotMachine.instance;
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId), 60f));
				SpinsTests.NextPlainSpin();
				Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
				Assert.True(GameStart.RunUntil(() => machine._state == SlotMachine.State.Idle, 60f));
				total += (double)machine._model._lastBetAmount * 0.1f;
				Assert.Equal(total, (double)data.piggyBankTotal, 6);

				Assert.True(GameStart.Tap("bottom-bar(Clone)/Piggy Bank"));
				Assert.True(GameStart.RunUntil(() => PiggyBankWindow.instance != null && PiggyBankWindow.instance._isShown, 120f));
				// The text is a TextMeshPro sprite tag followed by the total with thousands
				// separators and no decimals.
				Assert.Equal("<sprite=0>" + total.ToString("N0"), PiggyBankWindow.instance._coinText.text);
				double coins = (double)data.numCoins;
				// Breaking is declined like every purchase here, so the total, the break count and
				// the coins stay as they were.
				Assert.True(GameStart.Tap("PiggyBankWindow - mobius(Clone)/Root/Break Button"));
				GameStart.Wait(3f);
				Assert.Equal(total, (double)data.piggyBankTotal, 6);
				Assert.Equal(0, data.piggyBankBreaks);
				Assert.Equal(coins, (double)data.numCoins);
			});
		}

		[Fact]
		public void OutOfCoinsASpinOpensTheCoinStoreAndTheBalanceShownFollowsTheGrants()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueLobbyTutorial>() != null && Object.FindObjectOfType<FtueLobbyTutorial>()._isShown, 30f));
				FirstSession.LobbyTutorial(0);
				Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<FtueSlotMachineTutorial>() != null && Object.FindObjectOfType<FtueSlotMachineTutorial>()._isShown, 60f));
				GameStart.Wait(1.5f);
				Assert.True(GameStart.Tap("Canvas/Window Manager/Back Click Block"));
				Assert.True(GameStart.RunUntil(() => MachineReady(Prefabs.ThemeId) && !WindowManager.instance.IsShowingWindow(), 30f));
				PersistedData data = DataPersister.instance._data;
				// The first grant removes the whole balance to reach 0, and the second adds 550.
				// Each grant shows a reward dialog that has to be collected.
				foreach (double grant in new[] { -(double)data.numCoins, 550d })
				{
					GameStart.Command("grant coins " + grant.ToString(System.Globalization.CultureInfo.InvariantCulture));
					Assert.True(GameStart.RunUntil(() => GameObject.Find("reward-dialog(Clone)/Root/Collect Button") != null, 10f));
					GameStart.Wait(1f);
					Assert.True(GameStart.Tap("reward-dialog(Clone)/Root/Collect Button"));
					// Once the dialog is gone and the counter has stopped updating, the shown
					// credits must equal the saved balance.
					Assert.True(GameStart.RunUntil(() => !CreditBalance.instanceTotalCredits._uiIsUpdating && GameObject.Find("reward-dialog(Clone)") == null, 10f));
					Assert.Equal((double)data.numCoins, CreditBalance.instanceTotalCredits._displayedCredits);
					if (grant < 0)
					{
						Assert.Equal(0d, (double)data.numCoins);
						// At zero coins, tapping spin opens the coin-store promo instead.
						Assert.True(GameStart.Tap("Root/slot-machine(Clone)/slot-machine-ui(Clone)/Spin Button"));
						Assert.True(GameStart.RunUntil(() => Object.FindObjectOfType<PromoV2>() != null && Object.FindObjectOfType<PromoV2>()._isShown, 30f));
						Assert.Equal("coin-store", Object.FindObjectOfType<PromoV2>()._info._id);
					}
				}
				Assert.Equal(550d, (double)data.numCoins);
			});
		}
}
}
