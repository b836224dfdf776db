/*
 * Builds the VIP prefabs in code by adding components to named child objects, assigning their
 * fields and wiring their buttons by method name. RegisterVip is the entry point. It puts the
 * badge view on the bottom bar's existing VIP button and builds the full-screen VIP panel with its
 * subscription offer and the level-up window. It then calls the helpers below for the popup, the
 * promo reward, the subscription window, the purchase popup and the two reward windows.
 * SubscriptionInfo builds one info popup, and both the offer on the VIP screen and the
 * subscription window hold it as _popUpPrefab. Button targets are passed as strings, so they must
 * match the component methods' names.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// VIP: the bottom bar's VIP button carries the VIP badge (VipManagerView) and the level-up
	/// watcher, and opens the VIP screen; the VIP screen with its subscription offer, the level-up
	/// window, the VIP popup, the VIP promo's reward, the subscriptions and their windows.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>
		/// The VIP badge goes onto the bottom bar prefab's existing VIP button rather than onto a
		/// new object, so the bottom bar must already be built.
		/// </summary>
		static void RegisterVip(PrefabFootprintConfig footprint)
		{
			// Three default VipLevelSettings entries; nothing here fills in their fields.
			footprint._vipLevelSettings = new[] { new PrefabFootprintConfig.VipLevelSettings(), new PrefabFootprintConfig.VipLevelSettings(), new PrefabFootprintConfig.VipLevelSettings() };
			// Reaches the button through the bottom bar's LobbyBottomBar component, so that
			// component must already be on the bottom bar prefab.
			GameObject button = Get(footprint.bottomBar).GetComponent<LobbyBottomBar>()._vipButton.gameObject;
			VipManagerView view = button.AddComponent<VipManagerView>();
			view._badge = Build.Child<Image>(button, "Badge");
			view._levelName = Build.Text(button, "Level");
			view._pointsText = Build.Text(button, "Points");
			button.AddComponent<VipLevelUpView>();
			// The press is bound to the view by the string ForceOpenVipWindow, so renaming that
			// method means changing this string too.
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
			Press(main, "Subscriptions Button", panel, "ShowVIPWindow");
			// Built once here and handed both to the offer below and to SubscriptionWindow at the
			// end, so the two share one info popup prefab.
			VipSubscriptionInfoPopUp info = SubscriptionInfo();
			VipSubscriptionPromoPanel offer = Build.Child<VipSubscriptionPromoPanel>(main, "Subscription");
			// Available and Coming Soon are sibling roots under Subscription; the title, the price
			// and both buttons live only under Available.
			offer._availableRoot = Build.Child(offer.gameObject, "Available");
			offer._comingSoonRoot = Build.Child(offer.gameObject, "Coming Soon");
			offer._subTitle = Build.Text(offer._availableRoot, "Title");
			offer._priceText = Build.Text(offer._availableRoot, "Price");
			// The offer's spinner is placed at the offer's own transform.
			offer._spinnerPos = offer.transform;
			offer._popUpPrefab = info;
			Press(offer._availableRoot, "Subscribe Button", offer, "SubscribeClicked");
			Press(offer._availableRoot, "Info Button", offer, "InfoClick");

			// Window<T> yields a component with a _root, and the texts, badge and close button are
			// placed under that root rather than under the prefab's top object.
			VipLevelUpWindow levelUp = Window<VipLevelUpWindow>(footprint.vipLevelUp);
			levelUp._creditAmountText = Build.Text(levelUp._root.gameObject, "Coins");
			levelUp._vipBadgeImage = Build.Child<Image>(levelUp._root.gameObject, "Badge");
			Press(levelUp._root.gameObject, "Close Button", levelUp, "CloseButton");

			VipPopUp(footprint.vipPopUp);
			VipPromoReward(footprint.vipPromoReward);
			SubscriptionWindow(footprint.vipSubscriptionWindow, info);
			SubscriptionPurchasePopup(footprint.vipSubscriptionPurchasePopup);
			// Two passes build the two reward windows: true builds the coin reward prefab and
			// false the VIP reward prefab, and _coins records which one each is.
			foreach (bool coins in new[] { true, false })
			{
				VipSubscriptionRewardWindow reward = Window<VipSubscriptionRewardWindow>(coins ? footprint.vipSubscriptionCoinReward : footprint.vipSubscriptionVipReward);
				reward._coins = coins;
				reward._amountText = Build.Text(reward._root.gameObject, "Amount");
				CloseButton(reward._root.gameObject, reward);
			}
		}

		/// <summary>The VIP popup: the Facebook sync and the decay warning, each with its button.</summary>
		static void VipPopUp(string name)
		{
			GameObject go = Prefab(name, true);
			VipPopUpWindow popUp = go.AddComponent<VipPopUpWindow>();
			popUp._mainText = Build.Child<TextMeshProUGUI>(go, "Main Text");
			popUp._subText = Build.Child<TextMeshProUGUI>(go, "Sub Text");
			popUp._mainImage = Build.Child<Image>(go, "Image");
			// _coins is a one-item array, and its only root starts hidden.
			popUp._coins = new[] { Build.Child(go, "Coins") };
			popUp._coins[0].SetActive(false);
			popUp._greenButton = UiButton(go, "Green Button");
			popUp._greenButtonText = Build.Text(popUp._greenButton.gameObject, "Label");
			popUp._facebookButton = UiButton(go, "Facebook Button");
			// This second button starts hidden, so as built only the green button and the close
			// button are visible.
			popUp._facebookButton.gameObject.SetActive(false);
			Press(go, "Close Button", popUp, "CloseButtonOnClick");
		}

		/// <summary>The VIP promo's daily reward: its coins and VIP points, claimed with its button.</summary>
		static void VipPromoReward(string name)
		{
			VipPromoRewardDialog dialog = Window<VipPromoRewardDialog>(name);
			GameObject root = dialog._root.gameObject;
			dialog._claimReward = UiButton(root, "Claim Button");
			dialog._daysLeft = Build.Text(root, "Days Left");
			foreach (TreasurePrizeType type in new[] { TreasurePrizeType.CoinVariableAmount, TreasurePrizeType.VIPPoints })
			{
				VipPromoRewardDialog.Reward reward = new VipPromoRewardDialog.Reward();
				reward._type = type;
				// The child is named by type.ToString(), which is the enum member's name, so
				// renaming CoinVariableAmount or VIPPoints changes the child names.
				reward._root = Build.Child(root, type.ToString());
				reward._amount = Build.Text(reward._root, "Amount");
				// Adds one Reward per listed type, in the array's order, so _rewards must already
				// be a list when the dialog is created.
				dialog._rewards.Add(reward);
			}
		}

		/// <summary>The subscriptions: a node a VIP tier with its offer, subscribe and info buttons, and the tooltip.</summary>
		static void SubscriptionWindow(string name, VipSubscriptionInfoPopUp info)
		{
			VipSubscriptionWindow window = Window<VipSubscriptionWindow>(name);
			GameObject root = window._root.gameObject;
			// Three default VipLevelAssets, left unfilled like the VIP level settings in
			// RegisterVip.
			window._vipAssets = new[] { new VipSubscriptionWindow.VipLevelAssets(), new VipSubscriptionWindow.VipLevelAssets(), new VipSubscriptionWindow.VipLevelAssets() };
			window._nodeRoot = Build.Child(root, "Nodes").transform;
			window._popUpPrefab = info;
			window._totalDailyCoins = Build.Text(root, "Daily Coins");
			window._totalMonthlyVip = Build.Text(root, "Monthly VIP");
			window._currentLevelText = Build.Text(root, "Level");
			// The cast requires the Tooltip child's transform to be a RectTransform; a plain
			// Transform would throw InvalidCastException.
			window._tooltipRoot = (RectTransform)Build.Child(root, "Tooltip").transform;
			window._tooltipText = Build.Text(window._tooltipRoot.gameObject, "Text");
			// The tooltip and the spinner both start hidden.
			window._tooltipRoot.gameObject.SetActive(false);
			window._spinner = Build.Child(root, "Spinner");
			window._spinner.SetActive(false);
			CloseButton(root, window);

			// The node is a prefab of its own, built here and kept only as the window's
			// _nodePrefab.
			GameObject go = Prefab("vip-subscription-node", true);
			VipSubscriptionNode node = go.AddComponent<VipSubscriptionNode>();
			node._reColorAssets = false;
			node._useSubBanner = false;
			node._spinnerRoot = go.transform;
			node._titleText = Build.Text(go, "Title");
			node._bonusCoinText = Build.Text(go, "Coin Bonus");
			node._bonusVipText = Build.Text(go, "VIP Bonus");
			node._dailyBonusText = Build.Text(go, "Daily Bonus");
			node._pushNotifText = Build.Text(go, "Push Bonus");
			node._supplyRunText = Build.Text(go, "Supply Run Bonus");
			node._StoreGiftText = Build.Text(go, "Store Gift Bonus");
			node._vipPointLevelUpMultiplier = Build.Text(go, "Level Up Bonus");
			node._heroCollectBonus = Build.Text(go, "Hero Bonus");
			node._infoRoot = Build.Child(go, "Info");
			node._subMachineImage = Build.Child<Image>(node._infoRoot, "Machine");
			node._machineText = Build.Text(node._infoRoot, "Machine Text");
			node._dailyCointsText = Build.Text(node._infoRoot, "Daily Coins");
			node._monthlyVipText = Build.Text(node._infoRoot, "Monthly VIP");
			node._priceText = Build.Text(node._infoRoot, "Price");
			Press(node._infoRoot, "Info Button", node, "InfoClicked");
			// State roots go by index: 0 is Coming Soon, 1 Locked, 2 Unlocked and 3 Active. The
			// next two lines rely on this order to give only Locked and Unlocked a Subscribe
			// button.
			node._stateRoots = new[] { Build.Child(go, "Coming Soon"), Build.Child(go, "Locked"), Build.Child(go, "Unlocked"), Build.Child(go, "Active") };
			Press(node._stateRoots[1], "Subscribe Button", node, "SubscribeClicked");
			Press(node._stateRoots[2], "Subscribe Button", node, "SubscribeClicked");
			window._nodePrefab = node;
		}

		/// <summary>A tier's subscription terms, from the text with the tier's values put in.</summary>
		static VipSubscriptionInfoPopUp SubscriptionInfo()
		{
			VipSubscriptionInfoPopUp info = Prefab("vip-subscription-info", true).AddComponent<VipSubscriptionInfoPopUp>();
			info._text = Build.Text(info.gameObject, "Text");
			// The tokens between percent signs stay literal in this text; nothing here replaces
			// them.
			info._baseText = "VIP %SUBNAME% SUBSCRIPTION\nIncludes the tier below.\n%COINGIFT% coins a day and %POINTSGIFT% VIP points a month for %PRICE% a month, renewed by the %PLATFORM%.";
			Press(info.gameObject, "Close Button", info, "Hide");
			return info;
		}

		/// <summary>The subscription purchase popup: the tier's offer, buy, close, terms and privacy.</summary>
		static void SubscriptionPurchasePopup(string name)
		{
			GameObject go = Prefab(name, true);
			VipSubscriptionPurchasePopup popup = go.AddComponent<VipSubscriptionPurchasePopup>();
			// Everything in the purchase popup sits under Root, which is also the popup's
			// _windowRoot.
			GameObject root = Build.Child(go, "Root");
			popup._windowRoot = root.transform;
			popup._subMachineImage = Build.Child<Image>(root, "Machine");
			popup._subTitle = Build.Text(root, "Title");
			popup._machineText = Build.Text(root, "Machine Text");
			popup._dailyCointsText = Build.Text(root, "Daily Coins");
			popup._monthlyVipText = Build.Text(root, "Monthly VIP");
			popup._priceText = Build.Text(root, "Price");
			popup._spinner = Build.Child(root, "Spinner");
			popup._spinner.SetActive(false);
			// Four buttons are bound by method name: buy, close, terms and privacy.
			Press(root, "Buy Button", popup, "DoPurchase");
			Press(root, "Close Button", popup, "Close");
			Press(root, "Terms Button", popup, "OnClickTos");
			Press(root, "Privacy Button", popup, "OnClickPrivacy");
		}
	}
}
