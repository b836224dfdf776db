/*
 * Adds the lobby bottom bar's bonus buttons and builds the windows they open. RegisterGifts gets
 * the bar and the spew manager and builds the coin pile. It then builds the gift box button with
 * its badge, the daily gift, the bonuses group and the hourly bonus. The bonuses group has wheel
 * and pinata buttons on a DailyHourlyGiftController, which receives both the pinata's Bonus and
 * the daily gift controller. It also builds the mystery gift button, and last the four windows and
 * the streak reward prefab. The helpers return the components they create so the caller can link
 * one to another.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The lobby's bonuses on the bottom bar: the daily gift (DailyGiftController) with the daily
	/// bonus window and the daily wheel, the hourly bonus (HourlyStepBonus), the hourly pinata
	/// (Bonus, through DailyHourlyGiftController), the mystery gift and the gift box buttons; the
	/// windows they open and the coin pile their coins fly with.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>
		/// The order matters: DailyGift must run before the bonuses controller is given its
		/// controller, and HourlyBonus needs the "hero-collect-data" object to exist already.
		/// </summary>
		static void RegisterGifts(PrefabFootprintConfig footprint)
		{
			// The bar is expected to carry a LobbyBottomBar already, because the badge is
			// registered on that component below.
			GameObject bar = Get(footprint.bottomBar);
			CoinPile(Get(footprint.spewManager));

			// the gift box button and its badge
			GameObject box = Build.Child(bar, "Gift Box Button");
			// The gift box keeps both a static and an animated child. Its click goes to the
			// DailyGiftBoxButton on the same object.
			DailyGiftBoxButton boxButton = box.AddComponent<DailyGiftBoxButton>();
			boxButton._giftStatic = Build.Child(box, "Static").transform;
			boxButton._giftAnim = Build.Child(box, "Animated").transform;
			NotificationBadge badge = Build.Child<NotificationBadge>(box, "Badge");
			badge._count = Build.Text(badge.gameObject, "Count");
			// The badge sits under the gift box but is handed to the bar's LobbyBottomBar as
			// _giftsBadge, together with its Count text.
			Build.Set(bar.GetComponent<LobbyBottomBar>(), "_giftsBadge", badge);
			PersistentCall.Add(UiButton(box), boxButton, "ClickGiftBoxButton");

			// Built first because its controller is handed to the bonuses controller as
			// _dailyGiftController.
			DailyGiftController daily = DailyGift(bar);
			GameObject bonuses = Build.Child(bar, "Bonuses");
			DailyHourlyGiftController controller = bonuses.AddComponent<DailyHourlyGiftController>();
			// Both buttons call the same controller: the wheel button calls OpenDailyWheel and the
			// pinata button calls CollectBonuses. The pinata's Bonus is added to the object that
			// Press returns and uses its own transform as the coin source.
			Press(bonuses, "Wheel Button", controller, "OpenDailyWheel");
			Bonus pinata = Press(bonuses, "Pinata Button", controller, "CollectBonuses").AddComponent<Bonus>();
			pinata._coinSource = pinata.transform;
			pinata._timerText = Build.Text(pinata.gameObject, "Timer");
			Build.Set(controller, "_bonus", pinata);
			Build.Set(controller, "_dailyGiftController", daily);
			HourlyBonus(bar);

			GameObject mystery = Build.Child(bar, "Mystery Gift Button");
			MysteryGiftButton mysteryButton = mystery.AddComponent<MysteryGiftButton>();
			mysteryButton._root = Build.Child(mystery, "Gift");
			mysteryButton._lvlText = Build.Child<TextMeshProUGUI>(mysteryButton._root, "Level");
			PersistentCall.Add(UiButton(mystery), mysteryButton, "OnClick");

			DailyBonusWindow(footprint.dailyBonus);
			PinataWindow(footprint.hourlyBonusWindow);
			GiftBoxWindow(footprint.giftBox);
			MysteryGiftWindow(footprint.mysteryGiftWindow);
			// The streak reward is a plain prefab rather than a Window. Its component sits on the
			// root, with day and coin texts and a collect button.
			DailyStreakReward streak = Prefab(footprint.dailyStreakReward, true).AddComponent<DailyStreakReward>();
			streak._dayText = Build.Text(streak.gameObject, "Day");
			streak._rewardText = Build.Text(streak.gameObject, "Coins");
			streak._collectButton = UiButton(streak.gameObject, "Collect Button");
		}

		/// <summary>The coin pile that coin bursts fly from; it joins the spew manager when it first updates.</summary>
		static void CoinPile(GameObject spewManager)
		{
			// The explosion and top emitters, the wind zone and the target are all children of the
			// pile, which itself sits under the spew manager.
			CoinPileController pile = Build.Child<CoinPileController>(spewManager, "Coin Pile");
			pile._explosionEmitter = Build.Child<ParticleSystem>(pile.gameObject, "Explosion");
			pile._topEmitter = Build.Child<ParticleSystem>(pile.gameObject, "Top");
			pile._windZone = Build.Child<WindZone>(pile.gameObject, "Wind");
			pile._target = Build.Child(pile.gameObject, "Target").transform;
		}

		/// <summary>The daily gift: its collect (on), timer (off), locked and loading states.</summary>
		static DailyGiftController DailyGift(GameObject bar)
		{
			// The daily gift has four state objects under one parent. Only the collect ("on") and
			// timer ("off") buttons get handlers, while the locked and loading objects carry just
			// a text. The timer button also gets a CanvasGroup, stored as _offGiftCg.
			GameObject go = Build.Child(bar, "Daily Gift");
			DailyGiftController daily = go.AddComponent<DailyGiftController>();
			Button on = UiButton(go, "Collect Button");
			PersistentCall.Add(on, daily, "ButtonClicked_On");
			Button off = UiButton(go, "Timer Button");
			PersistentCall.Add(off, daily, "ButtonClicked_Off");
			daily._offGiftCg = off.gameObject.AddComponent<CanvasGroup>();
			daily._offText = Build.Text(off.gameObject, "Time");
			GameObject locked = Build.Child(go, "Locked");
			GameObject loading = Build.Child(go, "Loading");
			// The coin source is the daily gift object itself, so its coins leave from the bar.
			Build.Set(daily, "_coinSource", go);
			Build.Set(daily, "_useDailyBonusWindow", true);
			Build.Set(daily, "_onButton", on);
			// The on and off buttons each get their own gift-and-multiplier view, both named
			// "Gift".
			Build.Set(daily, "_onGiftAndMultiplier", GiftAndMultiplier(on.gameObject, "Gift"));
			Build.Set(daily, "_onText", Build.Text(on.gameObject, "Text"));
			Build.Set(daily, "_offButton", off);
			Build.Set(daily, "_offGiftAndMultiplier", GiftAndMultiplier(off.gameObject, "Gift"));
			// The prefix keeps its trailing space.
			Build.Set(daily, "_offTextPretext", "NEXT BONUS ");
			Build.Set(daily, "_lockedButton", locked);
			Build.Set(daily, "_lockedText", Build.Text(locked, "Text"));
			Build.Set(daily, "_loadingButton", loading);
			Build.Set(daily, "_loadingText", Build.Text(loading, "Text"));
			return daily;
		}

		/// <summary>
		/// The component, its Image and its CanvasGroup all sit on one new child. The two casts
		/// succeed only if both that child's transform and its Multiplier text's transform are
		/// RectTransforms.
		/// </summary>
		static DailyGiftAndMultiplier GiftAndMultiplier(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			DailyGiftAndMultiplier gift = go.AddComponent<DailyGiftAndMultiplier>();
			gift._cg = go.AddComponent<CanvasGroup>();
			gift._gift = go.AddComponent<Image>();
			gift._giftRt = (RectTransform)go.transform;
			gift._multiplier = Build.Text(go, "Multiplier");
			gift._multiplierRt = (RectTransform)gift._multiplier.transform;
			return gift;
		}

		/// <summary>The hourly bonus bar: its collect button, message bar, timer and four step slots.</summary>
		static void HourlyBonus(GameObject bar)
		{
			GameObject go = Build.Child(bar, "Hourly Bonus");
			HourlyStepBonus hourly = go.AddComponent<HourlyStepBonus>();
			// The hourly bonus receives the hero collect persisted data and tuning that hang off
			// this collector.
			HeroCollectDataCollector hero = Get("hero-collect-data").GetComponent<HeroCollectDataCollector>();
			GameObject steps = Build.Child(go, "Steps");
			GameObject message = Build.Child(go, "Message");
			// The hourly bonus has four slots, named "Slot 1" to "Slot 4" under Steps, and each
			// has a "Fill" child. The loop bound comes from the array, so resizing the array
			// changes the number of slots.
			HourlyStepBonus.BonusSlotData[] slots = new HourlyStepBonus.BonusSlotData[4];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = new HourlyStepBonus.BonusSlotData();
				slots[i].imgSlot = Build.Child(steps, "Slot " + (i + 1));
				slots[i].imgFill = Build.Child(slots[i].imgSlot, "Fill");
			}
			// The bonus object's own transform serves three fields: the rect transform, the coin
			// transform and the chest tween target.
			Build.Set(hourly, "_rectTransform", go.transform);
			Build.Set(hourly, "_bonusBarObject", steps);
			Build.Set(hourly, "_messageBarObject", message);
			Build.Set(hourly, "_loadingObject", Build.Child(go, "Loading"));
			Build.Set(hourly, "_bonusSlotData", slots);
			Build.Set(hourly, "_coinTransform", go.transform);
			// The Collect and Timer texts sit in the message bar, while Amount sits on the bonus
			// object itself.
			Build.Set(hourly, "_textCollect", Build.Text(message, "Collect"));
			Build.Set(hourly, "_textCollectAmount", Build.Text(go, "Amount"));
			Build.Set(hourly, "_textTimer", Build.Text(message, "Timer"));
			// Both players are added to the bonus object itself rather than to a child.
			Build.Set(hourly, "_clickParticlePlayer", go.AddComponent<ParticlePlayer>());
			Build.Set(hourly, "_bonusReadyVFXPlayer", go.AddComponent<VFXPlayer>());
			Build.Set(hourly, "_heroCollectPD", hero._pdObject);
			Build.Set(hourly, "_heroCollectTuning", hero._tuningObject);
			Build.Set(hourly, "_chestTweenTarget", go.transform);
			PersistentCall.Add(UiButton(go, "Collect Button"), hourly, "ButtonClicked");
		}

		/// <summary>
		/// The daily bonus window (DailyBonusDialog: the gift, its base times the streak day's
		/// multiplier, the seven streak days); the same prefab is the daily wheel (DailyWheelWindow)
		/// that DailyHourlyGiftController instantiates by the same name.
		/// </summary>
		static void DailyBonusWindow(string name)
		{
			DailyBonusDialog dialog = Window<DailyBonusDialog>(name);
			GameObject root = dialog._root.gameObject;
			dialog._title = Build.Child<CanvasGroup>(root, "Title");
			dialog._coinBank = Build.Text(root, "Coin Bank");
			dialog._giftBox = Build.Child(root, "Gift Box");
			dialog._giftBoxFallEndPos = (RectTransform)Build.Child(dialog._giftBox, "Fall End").transform;
			dialog._giftBoxBaseCoinsHolder = (RectTransform)Build.Child(dialog._giftBox, "Base").transform;
			dialog._giftBoxBaseCoins = Build.Text(dialog._giftBoxBaseCoinsHolder.gameObject, "Coins");
			dialog._giftBoxMultiplySymbol = Build.Text(dialog._giftBox, "Times");
			dialog._giftBoxMultiplier = Build.Text(dialog._giftBox, "Multiplier");
			dialog._giftBoxEqualsSymbol = Build.Text(dialog._giftBox, "Equals");
			dialog._giftBoxTotalCoins = Build.Text(dialog._giftBox, "Total");
			dialog._giftBoxTotalCoinsCg = dialog._giftBoxTotalCoins.gameObject.AddComponent<CanvasGroup>();
			dialog._dayProgression = Build.Child<CanvasGroup>(root, "Days");
			// The days array has one progression day per entry of
			// DailyBonusDialog._dayToMultplier, named "Day 1" upward, so changing that table
			// changes how many days are built.
			dialog._progressionDays = new DailyBonusProgressionDay[DailyBonusDialog._dayToMultplier.Length];
			for (int i = 0; i < dialog._progressionDays.Length; i++)
			{
				DailyBonusProgressionDay day = Build.Child<DailyBonusProgressionDay>(dialog._dayProgression.gameObject, "Day " + (i + 1));
				day._circleCompleteImg = Build.Child<Image>(day.gameObject, "Complete");
				day._circleComplete = (RectTransform)day._circleCompleteImg.transform;
				day._circleIncompleteImg = Build.Child<Image>(day.gameObject, "Incomplete");
				day._circleIncomplete = (RectTransform)day._circleIncompleteImg.transform;
				day._multiplier = Build.Text(day.gameObject, "Multiplier");
				day._dayText = Build.Text(day.gameObject, "Day");
				dialog._progressionDays[i] = day;
			}
			dialog._multiplierInGiftBox = Build.Text(root, "Gift Multiplier");
			// The gift back and front are SkeletonAnimation children. The front also gets a
			// MeshRenderer of its own.
			dialog._giftBack = Build.Child<SkeletonAnimation>(root, "Gift Back");
			dialog._giftFront = Build.Child<SkeletonAnimation>(root, "Gift Front");
			dialog._giftFront.gameObject.AddComponent<MeshRenderer>();
			// Coins burst from the gift box toward the window root.
			dialog._coinExplosionSource = dialog._giftBox.transform;
			dialog._coinExplosionTarget = root.transform;
			// The lobby copy of the gift uses the same GiftAndMultiplier helper as the bottom
			// bar's on and off gifts.
			dialog._giftBoxInLobby = GiftAndMultiplier(root, "Lobby Gift");

			// DailyWheelWindow goes on the dialog's own GameObject, which is why one prefab serves
			// both windows. Its parts live under a "Wheel" child of the root, with five slice
			// texts under the Slices transform stored as _wheel.
			DailyWheelWindow wheel = dialog.gameObject.AddComponent<DailyWheelWindow>();
			GameObject wheelRoot = Build.Child(root, "Wheel");
			wheel._wheel = Build.Child(wheelRoot, "Slices").transform;
			wheel._sliceTexts = new TextBoxProxy[5];
			for (int i = 0; i < wheel._sliceTexts.Length; i++)
				wheel._sliceTexts[i] = Build.Text(wheel._wheel.gameObject, "Slice " + (i + 1));
			wheel._winText = Build.Text(wheelRoot, "Win");
			wheel._spinButton = Press(wheelRoot, "Spin Button", wheel, "Spin");
			// Collect calls the wheel's Close method.
			wheel._collectButton = Press(wheelRoot, "Collect Button", wheel, "Close");
		}

		/// <summary>The hourly pinata: the pinata hangs under its root, three taps break it.</summary>
		static void PinataWindow(string name)
		{
			HourlyBonusPinataWindow window = Window<HourlyBonusPinataWindow>(name);
			// The window holds a Pinata anchor and a coin text. The pinata itself is a separate
			// "hourly-bonus-pinata" prefab, stored as _pinataPrefab.
			window._pinataRoot = Build.Child(window._root.gameObject, "Pinata").transform;
			window._coinsText = Build.Text(window._root.gameObject, "Coins");
			GameObject go = Prefab("hourly-bonus-pinata", true);
			HourlyBonusPinata pinata = go.AddComponent<HourlyBonusPinata>();
			pinata._pinata = go.AddComponent<SkeletonAnimation>();
			// Only one tap animation name is listed, and there are separate normal and epic break
			// names.
			pinata._tapAnims = new[] { "tap" };
			pinata._breakAnim = "break";
			pinata._breakAnimEpic = "break_epic";
			// The pinata object is its own button, and each tap calls OnTap on HourlyBonusPinata.
			PersistentCall.Add(UiButton(go), pinata, "OnTap");
			window._pinataPrefab = pinata;
		}

		/// <summary>The gift box: a row a gift, with its collect button.</summary>
		static void GiftBoxWindow(string name)
		{
			GiftBoxWindow window = Window<GiftBoxWindow>(name);
			// Rows go under the Gifts content, and the row template is the separate "gift-box-row"
			// prefab. Close is bound with WindowCall, not Press.
			window._viewContent = (RectTransform)Build.Child(window._root.gameObject, "Gifts").transform;
			WindowCall(window._root.gameObject, "Close Button", window, "CloseButton");
			GameObject go = Prefab("gift-box-row", true);
			GiftBoxRow row = go.AddComponent<GiftBoxRow>();
			row._title = Build.Text(go, "Title");
			row._description = Build.Text(go, "Description");
			PersistentCall.Add(UiButton(go, "Collect Button"), row, "CollectOnClick");
			window._rowPrefab = row;
		}

		/// <summary>The mystery gift: the level of the next gift, or the coins of the one reached, with collect and close.</summary>
		static void MysteryGiftWindow(string name)
		{
			// This window is built on Prefab rather than Window, so it has no _root and everything
			// hangs off the prefab object. Each state list holds one object: "Next Gift" holds the
			// level and instructions, and "Collect" holds the coins and the collect button.
			GameObject go = Prefab(name, true);
			MysteryGiftWindow window = go.AddComponent<MysteryGiftWindow>();
			GameObject look = Build.Child(go, "Next Gift");
			GameObject collect = Build.Child(go, "Collect");
			window._mysteryStateGos = new[] { look };
			window._collectStateGos = new[] { collect };
			window._giftLevelTxt = Build.Child<TextMeshProUGUI>(look, "Level");
			window._instructionsTxt = Build.Child<TextMeshProUGUI>(look, "Instructions");
			window._coinAmtTxt = Build.Child<TextMeshProUGUI>(collect, "Coins");
			window._titleText = Build.Child<TextMeshProUGUI>(go, "Title");
			window._coinPrize = Build.Child<TreasurePrize>(go, "Prize");
			// The prize is fixed to a variable coin amount, and the coins start from the Collect
			// group's transform.
			window._coinPrize._type = TreasurePrizeType.CoinVariableAmount;
			window._startCoinsTransform = collect.transform;
			Press(collect, "Collect Button", window, "CollectButtonPressed");
			Press(go, "Close Button", window, "CloseButtonOnClick");
		}
	}
}
