using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// VIP: the bottom bar's VIP button carries the VIP badge (VipManagerView) and the level-up
	/// watcher, and opens the VIP screen; the VIP screen and the level-up window.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterVip(PrefabFootprintConfig footprint)
		{
			footprint._vipLevelSettings = new[] { new PrefabFootprintConfig.VipLevelSettings(), new PrefabFootprintConfig.VipLevelSettings(), new PrefabFootprintConfig.VipLevelSettings() };
			GameObject button = Get(footprint.bottomBar).GetComponent<LobbyBottomBar>()._vipButton.gameObject;
			VipManagerView view = button.AddComponent<VipManagerView>();
			view._badge = Build.Child<Image>(button, "Badge");
			view._levelName = Build.Text(button, "Level");
			view._pointsText = Build.Text(button, "Points");
			button.AddComponent<VipLevelUpView>();
			PersistentCall.Add(button.GetComponent<Button>(), view, "ForceOpenVipWindow");

			GameObject main = Prefab(footprint.vipMain, true);
			FullScreenWindow window = main.AddComponent<FullScreenWindow>();
			VipPanel panel = main.AddComponent<VipPanel>();
			panel._vipRoot = main.transform;
			panel._vipLevelText = Build.Text(main, "Level");
			panel._vipPointsText = Build.Text(main, "Points");
			panel._vipBonusText = Build.Text(main, "Coin Bonus");
			panel._currentVipDailyBonusPercent = Build.Text(main, "Daily Bonus");
			panel._nextVipDailyBonusPercent = Build.Text(main, "Next Daily Bonus");
			Press(main, "Close Button", window, "CloseButtonOnClick");

			VipLevelUpWindow levelUp = Window<VipLevelUpWindow>(footprint.vipLevelUp);
			levelUp._creditAmountText = Build.Text(levelUp._root.gameObject, "Coins");
			levelUp._vipBadgeImage = Build.Child<Image>(levelUp._root.gameObject, "Badge");
			Press(levelUp._root.gameObject, "Close Button", levelUp, "CloseButton");
		}
	}
}
