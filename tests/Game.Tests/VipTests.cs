/*
 * Checks VIP from a fresh boot. It covers a new player's tier, points and bonus text on the VIP
 * screen, the level-up that 150 points bring with its coin reward and unlocks, tuning parsed under
 * a German culture, and the subscription offers. Points go straight into
 * Brain.instance._vipManagerModel, and results are read from that model and the saved coins.
 */
using System;
using System.Globalization;
using System.Reflection;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// VIP through the start: the bottom bar's VIP button, a tier gained, the subscriptions.
	/// </summary>
	public class VipTests : TestEngine
	{
		[Fact]
		public void VipButtonShowsTheTierAndATierGainedShowsItsLevelUpAndUnlocksAllMachines()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.Tap("bottom-bar(Clone)/VIP Button"));
				Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("vip-main(Clone)/Level") != null, 10f));
				GameStart.Wait(1f);
				Assert.Equal("Bronze", UnityEngine.GameObject.Find("vip-main(Clone)/Level").GetComponent<TextBoxProxy>().text);
				// A new player is Bronze with 0 of 100 points and no coin bonus.
				Assert.Equal("0/100", UnityEngine.GameObject.Find("vip-main(Clone)/Points").GetComponent<TextBoxProxy>().text);
				Assert.Equal("+0% Coin Bonus", UnityEngine.GameObject.Find("vip-main(Clone)/Coin Bonus").GetComponent<TextBoxProxy>().text);
				Assert.True(GameStart.Tap("vip-main(Clone)/Close Button"));

				// the points a quest level-up awards
				VipManagerModel vip = Brain.instance._vipManagerModel;
				double coins = (double)DataPersister.instance._data.numCoins;
				// 150 points pass the 100 shown for Bronze, so the tier becomes Silver.
				vip.AddPointsNoMult(150, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow());
				Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("vip-level-up(Clone)/Root/Close Button") != null, 30f));
				Assert.Equal("Silver", vip.GetCurrentVipLevelName());
				// The coins gained equal the new tier's level-up reward times the level coin
				// multiplier and the tier's package multiplier, compared to whole coins.
				Assert.Equal(coins + vip.GetCurrentVipLevelInfo()._vipLevelUpCoinReward * LevelTuningManager.GetCoinMultiplierForLevel() * vip.GetCurrentCoinPackageMultiplier(), (double)DataPersister.instance._data.numCoins, 0);
				Assert.True(vip.AllThemesUnlocked);
				Assert.Equal(1.1f, vip.GetCurrentDailyGiftMultiplier(), 3);

				// Zeus unlocks at level 2: it opens at level 1 while all machines are unlocked
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("vip-level-up(Clone)/Root/Close Button"));
				Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("lobbycard-Zeus(Clone)") != null, 10f));
				Assert.True(GameStart.Tap("lobbycard-Zeus(Clone)"));
				Assert.True(GameStart.RunUntil(() => SlotMachine.instance._themeLoaded && SlotMachine.instance._themeConfig._id == "Zeus", 60f));
			});
		}

		[Fact]
		public void UnderADecimalCommaLocaleTheTierTableAndCardChanceReadTheTuningsDotDecimals()
		{
			Fresh.Run(() =>
			{
				CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
				// de-DE writes decimals with a comma, so the tuning's dot decimals must still read
				// as 0.1 and 0.3.
				CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
				try
				{
					Assert.True(BootPastGates());
					Assert.True(GameStart.RunUntil(() => Brain.instance._vipManagerModel._allDataLoaded, 30f));
					// Silver's row in tuning.json: "Silver,500,0.1,1.1,..." and spinCardChance 0.3
					Assert.Equal(0.1f, Brain.instance._vipManagerModel._vipLevels[1]._coinPackageMultiplier, 3);
					// GetDouble is private and static, so it is called by reflection with the key
					// and a default of 0.0.
					Assert.Equal(0.3, (double)typeof(CardManagerModel).GetMethod("GetDouble", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "spinCardChance", 0.0 }), 3);
				}
				finally
				{
					// Restored in finally so the German culture cannot leak into later tests, even
					// when an assert fails.
					CultureInfo.CurrentCulture = culture;
					CultureInfo.CurrentUICulture = uiCulture;
				}
			});
		}

		[Fact]
		public void VipScreenOffersTheSubscriptionsWhoseBuyButtonsRequestThePurchase()
		{
			Fresh.Run(() =>
			{
				Assert.True(BootPastGates());
				FirstSession.ToLobby();
				Assert.True(GameStart.RunUntil(() => SubscriptionManager.GetDataForSku("sub2") != null, 30f));
				// The three tiers carry sub1, sub2 and no sku.
				Assert.Equal(new[] { "sub1", "sub2", null }, Array.ConvertAll(Brain.instance._vipManagerModel._vipLevels, l => l._subscriptionSku));
				Assert.True(GameStart.Tap("bottom-bar(Clone)/VIP Button"));
				GameStart.Wait(1f);
				Assert.True(GameStart.Tap("vip-main(Clone)/Subscriptions Button"));
				Assert.True(GameStart.RunUntil(() => UnityEngine.Object.FindObjectOfType<VipSubscriptionWindow>() != null, 10f));
				GameStart.Wait(1f);
				string node = "vip-subscription-window(Clone)/Root/Nodes/vip-subscription-node(Clone)/";
				Assert.Equal("$4.99 per month", UnityEngine.GameObject.Find(node + "Info/Price").GetComponent<TextBoxProxy>().text);
				Assert.True(GameStart.Tap(node + "Unlocked/Subscribe Button"));
				// The spinner shows the purchase was requested and is awaiting an answer.
				Assert.True(UnityEngine.Object.FindObjectOfType<VipSubscriptionWindow>()._spinner.activeSelf);
				GameStart.Wait(3f);
				Assert.True(GameStart.Tap("vip-subscription-window(Clone)/Root/Close Button"));
				GameStart.Wait(1f);

				// the VIP screen's own offer goes through the purchase popup
				Assert.True(GameStart.Tap("vip-main(Clone)/Subscription/Available/Subscribe Button"));
				Assert.True(GameStart.Tap("vip-subscription-purchase-popup(Clone)/Root/Buy Button"));
				Assert.True(UnityEngine.Object.FindObjectOfType<VipSubscriptionPurchasePopup>()._spinner.activeSelf);
			});
		}
	}
}
