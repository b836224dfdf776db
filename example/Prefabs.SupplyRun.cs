/*
 * Builds the supply run's prefabs in code: the slot buttons placed under a given parent, the
 * supply run window, the hero button prefab it keeps, and the reward wheel with its card prefab.
 * SupplyRunPrefab calls HeroRunButton and WheelPrefab and stores their results on the window, so
 * one call given the tuning and persisted data yields the whole set. Counts are fixed here: two
 * slots, one button group per SupplyRunType below END_ENUM, and three each of jackpot cards, spin
 * configs, sound slots and card configs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The supply run: the slots (in the hero window and on the bottom bar), the supply run window
	/// with a hero button per hero and run size, its confirmation and reward panels, and the reward
	/// wheel with its cards and jackpot cards.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>The slots: a button each that opens the supply run window for its run.</summary>
		static SupplyRunUiView SupplyRunSlots(GameObject parent)
		{
			// There are exactly two slots, named Slot 1 and Slot 2. Each slot's Button calls
			// SupplyRunButtonClicked with the slot's index, 0 or 1, and only index 1 is marked as
			// the VIP slot.
			SupplyRunUiView view = Build.Child<SupplyRunUiView>(parent, "Supply Run");
			view._supplyRunButtons = new SupplyRunUiView.SupplyRunButton[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject slot = Build.Child(view.gameObject, "Slot " + (i + 1));
				slot.AddComponent<Image>();
				PersistentCall.Add(slot.AddComponent<Button>(), view, "SupplyRunButtonClicked", i);
				SupplyRunUiView.SupplyRunButton b = new SupplyRunUiView.SupplyRunButton();
				// The lock sits inside Locked and the timer text inside Timer. Open, Collect and
				// Tooltip are direct children of the slot.
				b._lockedTf = Build.Child(slot, "Locked").transform;
				b._lockImg = Build.Child(b._lockedTf.gameObject, "Lock").transform;
				b._openTf = Build.Child(slot, "Open").transform;
				b._timerTf = Build.Child(slot, "Timer").transform;
				b._timerText = Build.Text(b._timerTf.gameObject, "Text");
				b._collectTf = Build.Child(slot, "Collect").transform;
				b._toolTip = Build.Child(slot, "Tooltip").transform;
				b._vipSlot = i == 1;
				view._supplyRunButtons[i] = b;
			}
			return view;
		}

		static global::SupplyRunWindow SupplyRunPrefab(HeroCollectTuning tuning, HeroCollectPersistedData pd)
		{
			// The root made by Window hosts every part. The choice area is the root itself, and
			// the confirmation and reward panels are children of it.
			global::SupplyRunWindow w = Window<global::SupplyRunWindow>("supply-run-window");
			GameObject root = w._root.gameObject;
			w._tuning = tuning;
			w._pd = pd;
			w._choiceRoot = root.transform;
			w._currentFuelText = Build.Text(root, "Fuel");
			w._fuelToolTip = Build.Child(root, "Fuel Tooltip").transform;
			w._fuelToolTip.gameObject.SetActive(false);
			w._heroSupplyRunButtonPrefab = HeroRunButton();
			// There is one group per SupplyRunType below END_ENUM, indexed by the enum's value.
			// For a type T, the children are named T and "T Max Reward". The max reward text is
			// placed on the root, not inside the group.
			w._buttonGroups = new global::SupplyRunWindow.SupplyRunButtonGroup[(int)SupplyRunType.END_ENUM];
			for (int i = 0; i < w._buttonGroups.Length; i++)
			{
				global::SupplyRunWindow.SupplyRunButtonGroup g = new global::SupplyRunWindow.SupplyRunButtonGroup();
				g._runType = (SupplyRunType)i;
				g._rootTf = Build.Child(root, g._runType.ToString()).transform;
				g._maxRewardText = Build.Text(root, g._runType + " Max Reward");
				w._buttonGroups[i] = g;
			}
			// Press picks a WindowButton if SupplyRunWindow is a WindowV2 and a plain Button
			// otherwise, and the click calls Close on the window.
			Press(root, "Close Button", w, "Close");

			w._confirmationRoot = Build.Child(root, "Confirmation").transform;
			GameObject confirm = w._confirmationRoot.gameObject;
			w._cardImage = Build.Child<Image>(confirm, "Card");
			w._costText = Build.Text(confirm, "Cost");
			w._durationText = Build.Text(confirm, "Duration");
			// The confirm button is kept but gets no call here, unlike Cancel, which calls
			// HideConfirmDialogue. The panel starts inactive.
			w._confirmButton = Build.Child<Button>(confirm, "Confirm Button");
			Press(confirm, "Cancel Button", w, "HideConfirmDialogue");
			confirm.SetActive(false);

			w._rewardRoot = Build.Child(root, "Reward").transform;
			GameObject reward = w._rewardRoot.gameObject;
			w._heroReturnText = Build.Text(reward, "Hero Returned");
			w._rewardAmountText = Build.Text(reward, "Amount");
			w._heroRewardImage = Build.Child<RawImage>(reward, "Hero");
			w._spinner = Build.Child(reward, "Spinner");
			w._truckImg = Build.Child<Image>(reward, "Truck");
			w._collectButton = Press(reward, "Collect Button", w, "CollectRewardButton");
			w._rewardScreenScaleTime = 0.2f;
			w._spewDelay = 0.3f;
			w._coinPileTravelTime = 0.5f;
			w._coinCountUpTime = 0.5f;
			w._toolTipShowTime = 1f;
			// The wheel is built at the end of this method, so every call to SupplyRunPrefab also
			// makes a new wheel prefab.
			w._wheel = WheelPrefab();
			return w;
		}

		/// <summary>A hero's button in the supply run window: its card and its state tags.</summary>
		static HeroSupplyRunButton HeroRunButton()
		{
			// This is a standalone prefab with its own Image and Button. The spinner and every
			// state tag are plain children, and none of them is hidden here.
			GameObject go = Prefab("hero-supply-run-button", true);
			go.AddComponent<Image>();
			HeroSupplyRunButton b = go.AddComponent<HeroSupplyRunButton>();
			b._button = go.AddComponent<Button>();
			b._heroImage = Build.Child<RawImage>(go, "Hero");
			b._tempHeroCard = Build.Child<Image>(go, "Card");
			b._spinner = Build.Child(go, "Spinner");
			b._cardBar = Build.Child<Image>(go, "Bar");
			b._startRunButtonObj = Build.Child(go, "Start");
			b._readyTag = Build.Child(go, "Ready");
			b._busyTag = Build.Child(go, "Busy");
			b._lockedTag = Build.Child(go, "Locked");
			b._fuelCostText = Build.Text(go, "Fuel Cost");
			return b;
		}

		/// <summary>The reward wheel: a reel of cards, a jackpot card per run size, the spin button.</summary>
		static global::SupplyRunWheel WheelPrefab()
		{
			global::SupplyRunWheel w = Window<global::SupplyRunWheel>("supply-run-wheel");
			GameObject root = w._root.gameObject;
			w._windowRoot = root.transform;
			w._animRoot = Build.Child(root, "Anim").transform;
			// A HorizontalLayoutGroup lays the cards out in a row with 10 units between them. The
			// reel sits inside Anim alongside the shuffle root and the arrow.
			GameObject reel = Build.Child(w._animRoot.gameObject, "Cards");
			w._cardRoot = reel.transform;
			reel.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
			w._shuffleRoot = Build.Child(w._animRoot.gameObject, "Shuffle").transform;
			w._arrow = Build.Child(w._animRoot.gameObject, "Arrow").transform;
			// The spin button calls DoSpin on the wheel. The reset spin button gets no call.
			w._spinButton = Press(root, "Spin Button", w, "DoSpin").transform;
			w._resetSpinButton = Build.Child(root, "Reset Spin Button");
			w._spinVfx = Build.Child(root, "Spin Vfx").transform;
			// The spin effect's animator is set to build its entries from the children of Spin
			// Vfx.
			w._spinVfx.gameObject.AddComponent<MaterialPropAnimatorV2>()._createEntriesFromChildren = true;
			w._cardPrefab = WheelCard();
			// There are three jackpot cards, named Jackpot 1 to Jackpot 3 under Anim. Each has its
			// own Image, amount text and Locked child.
			w._jackpotCards = new global::SupplyRunWheel.JackpotCard[3];
			for (int i = 0; i < 3; i++)
			{
				global::SupplyRunWheel.JackpotCard jp = new global::SupplyRunWheel.JackpotCard();
				jp._cardObject = Build.Child(w._animRoot.gameObject, "Jackpot " + (i + 1));
				jp._cardImage = jp._cardObject.AddComponent<Image>();
				jp._amountText = Build.Text(jp._cardObject, "Amount");
				jp._lockedObj = Build.Child(jp._cardObject, "Locked");
				w._jackpotCards[i] = jp;
			}
			w._spinConfigs = new global::SupplyRunWheel.SpinConfig[3];
			// Each of the three spin configs spins for 2, with shuffle times of 0.4, 0.6 and 0.8.
			for (int i = 0; i < 3; i++)
			{
				w._spinConfigs[i] = new global::SupplyRunWheel.SpinConfig();
				w._spinConfigs[i]._spinTime = 2f;
				w._spinConfigs[i]._shuffleTimes = new[] { 0.4f, 0.6f, 0.8f };
			}
			// The sound arrays hold three slots each, left at 0 and null.
			w._spinDownSfxDelay = new float[3];
			w._jpShuffleSfx = new FCSoundClip[3];
			w._centerIndex = 1;
			w._speed = 2000f;
			w._spinUpTime = 0.3f;
			// The spin-up curve rises linearly from 0.1 at time 0 to 1 at time 1. The spin-down
			// curve mirrors it, falling from 1 to 0.1.
			w._spinUpCurve = AnimationCurve.Linear(0f, 0.1f, 1f, 1f);
			w._spinDownCards = 4;
			w._spinDownCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.1f);
			w._scaleInTime = w._scaleOutTime = 0.2f;
			// One chained assignment sets all four shuffle and shake timings to 0.1. A swell scale
			// of Vector3.one leaves the size as it is.
			w._shuffleTweenSpeed = w._shuffleSwellTime = w._shuffleSlamTime = w._shakeDuration = 0.1f;
			w._swellScale = Vector3.one;
			w._postSpinDelay = 0.5f;
			return w;
		}

		static GameObject WheelCard()
		{
			// The card is 150 by 200. Its Generic child carries the background Image, and the
			// Common, Rare and Epic children each hold a Hero image, in that order in
			// _jpCardImages.
			GameObject go = Prefab("supply-run-wheel-card", true);
			((RectTransform)go.transform).sizeDelta = new Vector2(150f, 200f);
			SupplyRunWheelCard card = go.AddComponent<SupplyRunWheelCard>();
			card._rewardAmountTextProxy = Build.Text(go, "Amount");
			card._genericObj = Build.Child(go, "Generic");
			card._genericBg = card._genericObj.AddComponent<Image>();
			card._commonObj = Build.Child(go, "Common");
			card._rareObj = Build.Child(go, "Rare");
			card._epicObj = Build.Child(go, "Epic");
			card._jpCardImages = new[] { Build.Child<Image>(card._commonObj, "Hero"), Build.Child<Image>(card._rareObj, "Hero"), Build.Child<Image>(card._epicObj, "Hero") };
			// Four effects: the generic Vfx first, then one per rarity in the same order as the
			// images.
			card._cardVfx = new[] { Build.Child(go, "Vfx").transform, Build.Child(go, "Common Vfx").transform, Build.Child(go, "Rare Vfx").transform, Build.Child(go, "Epic Vfx").transform };
			card._cardConfigs = new SupplyRunWheelCard.WheelCardConfigs[3];
			// There are three card configs, and each holds a single white threshold whose maximum
			// is 1000000.
			for (int i = 0; i < 3; i++)
			{
				SupplyRunWheelCard.GenericWheelCardConfig config = new SupplyRunWheelCard.GenericWheelCardConfig();
				config._thresholdMax = 1000000f;
				config._color = Color.white;
				card._cardConfigs[i] = new SupplyRunWheelCard.WheelCardConfigs();
				card._cardConfigs[i]._runThresholds = new[] { config };
			}
			return go;
		}
	}
}
