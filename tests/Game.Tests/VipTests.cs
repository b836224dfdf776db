using System;
using Example;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// VIP through the start: the bottom bar's VIP button and a tier gained.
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
				Assert.Equal("0/100", UnityEngine.GameObject.Find("vip-main(Clone)/Points").GetComponent<TextBoxProxy>().text);
				Assert.True(GameStart.Tap("vip-main(Clone)/Close Button"));

				// the points a quest level-up awards
				VipManagerModel vip = Brain.instance._vipManagerModel;
				double coins = (double)DataPersister.instance._data.numCoins;
				vip.AddPointsNoMult(150, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow());
				Assert.True(GameStart.RunUntil(() => UnityEngine.GameObject.Find("vip-level-up(Clone)/Root/Close Button") != null, 30f));
				Assert.Equal("Silver", vip.GetCurrentVipLevelName());
				Assert.Equal(coins + vip.GetCurrentVipLevelInfo()._vipLevelUpCoinReward * LevelTuningManager.GetCoinMultiplierForLevel() * vip.GetCurrentCoinPackageMultiplier(), (double)DataPersister.instance._data.numCoins, 0);
				Assert.True(vip.AllThemesUnlocked);
				Assert.Equal(1.1f, vip.GetCurrentDailyGiftMultiplier(), 3);
			});
		}
	}
}
