/*
 * Builds a paged debug panel of buttons for the options screen. Awake creates each button from a
 * prefab through AddButton, which wraps its action so it can also close the sidebar and options
 * screen. AddPage then groups the buttons into pages, and subscribers to two static events can
 * fill up to two leading pages. The current page index and the admin UI and simple quest flags
 * live in PersistedDataLog rather than in fields, so they outlast this object. Unity calls Awake,
 * then OnEnable, then Start: OnEnable pulls the stored index into range, Start shows just that
 * page, and ChangePage moves between pages, each time hiding buttons whose Visiblity does not
 * match whether the UI is in the slot machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsScreenDebugButtons : MonoBehaviour
{
	/// <summary>
	/// Where a button may show: SetButtonVis hides Lobby buttons while the UI is in the slot
	/// machine and SlotMachine buttons while it is not; Both buttons always show.
	/// </summary>
	public enum Visiblity
	{
		Both,
		SlotMachine,
		Lobby
	}

	public DebugButton _buttonPrefab;

	public DebugPage _pagePrefab;

	public TextBoxProxy _server;

	public TextBoxProxy _latestBoard;

	public TextBoxProxy _versionNumber;

	public GameObject _saveGamePrefab;

	public GameObject _finalBoardDebug;

	public GameObject _heroTutorialPrefab;

	public RectTransform _gameplayTrackerPrefab;

	/// <summary>
	/// The tracker instance made from _gameplayTrackerPrefab, null while none is shown, which is
	/// how ToggleGameplayTracker decides whether to create or destroy.
	/// </summary>
	private RectTransform _gameplayTracker;

	/// <summary>
	/// Set only by DettachOrClose, whose next call destroys its game object.
	/// </summary>
	private Canvas canvas;

	private List<DebugButton> _buttons = new List<DebugButton>();

	private List<DebugPage> _pages = new List<DebugPage>();

	/// <summary>
	/// Kept as properties because Awake puts some of these button objects, such as _cudlr and
	/// _reelEdit, into more than one page list; all are null when _buttonPrefab is missing.
	/// </summary>
	public DebugButton _cudlr { get; private set; }

	public DebugButton _freeIap { get; private set; }

	public DebugButton _reelEdit { get; private set; }

	public DebugButton _toggleDynTuning { get; private set; }

	public DebugButton _reelIndexes { get; private set; }

	public DebugButton _paylineButton { get; private set; }

	public static bool _showAdminUI
	{
		get
		{
			return PersistedDataLog.GetLog().showAdminUi;
		}
		set
		{
			PersistedDataLog.GetLog().showAdminUi = value;
		}
	}

	public static bool _toggleSimpleQuests
	{
		get
		{
			return PersistedDataLog.GetLog().toggleSimpleQuests;
		}
		set
		{
			PersistedDataLog.GetLog().toggleSimpleQuests = value;
		}
	}

	/// <summary>
	/// Persisted, so it may point past the page list if pages were removed since it was saved;
	/// SetButtonVis resets it to the first page when it is out of range.
	/// </summary>
	private int _pageIndex
	{
		get
		{
			return PersistedDataLog.GetLog().debugPageIndex;
		}
		set
		{
			PersistedDataLog.GetLog().debugPageIndex = value;
		}
	}

	/// <summary>
	/// Raised once from Awake if it has subscribers; each may add to the given list, which already
	/// holds win, unlock and daily challenge buttons. With no subscriber this page is not built at
	/// all.
	/// </summary>
	public static event Action<OptionsScreenDebugButtons, DebugButtonsHandler, List<DebugButton>> _debugButtonsFirstPageOverride;

	/// <summary>
	/// Like the first page override but starting from an empty list; the page exists only if this
	/// event has subscribers.
	/// </summary>
	public static event Action<OptionsScreenDebugButtons, DebugButtonsHandler, List<DebugButton>> _debugButtonsSecondPageOverride;

	/// <summary>
	/// Static, so every instance shares the subscribers; ToggleAdminUI and Start raise it with the
	/// current flag.
	/// </summary>
	private static event Action<bool> _onAdminUiStatusChanged;

	public static void ToggleAdminUI()
	{
		_showAdminUI = !_showAdminUI;
		if (OptionsScreenDebugButtons._onAdminUiStatusChanged != null)
		{
			OptionsScreenDebugButtons._onAdminUiStatusChanged(_showAdminUI);
		}
	}

	public static void AddAdminUiStatusCallback(Action<bool> cb)
	{
		// The callback runs at once with the current flag, so a new subscriber starts in step
		// without waiting for the next toggle.
		OptionsScreenDebugButtons._onAdminUiStatusChanged = (Action<bool>)Delegate.Combine(OptionsScreenDebugButtons._onAdminUiStatusChanged, cb);
		cb(_showAdminUI);
	}

	public static void RemoveAdminUiStatusCallback(Action<bool> cb)
	{
		OptionsScreenDebugButtons._onAdminUiStatusChanged = (Action<bool>)Delegate.Remove(OptionsScreenDebugButtons._onAdminUiStatusChanged, cb);
	}

	public void ToggleSimpleQuests()
	{
		_toggleSimpleQuests = !_toggleSimpleQuests;
		// After the flag flips, quest and bet tuning are reloaded from the same tuning data, then
		// the model's bet amounts are rebuilt and the bet index reset to the first entry.
		QuestManager.instance.GotTuningData(TuningDataManager._data);
		BetAmountManager.LoadTuningData(TuningDataManager._data);
		SlotMachine.instance._model.UpdateBetAmounts(false, false);
		SlotMachine.instance.ChangeBetIndex(0, false);
	}

	private void Awake()
	{
		DebugButtonsHandler component = GetComponent<DebugButtonsHandler>();
		// These six buttons are made before any page so the page lists below can share them; each
		// passes hideWindow false, so a click leaves the options screen open.
		_cudlr = AddButton("Cudlr", component.SetupCUDLR, false);
		_freeIap = AddButton("IAP: make free", component.IapFreeToggle, false);
		_reelEdit = AddButton("Reel Edit", component.ReelEditDev, false, Visiblity.SlotMachine);
		_toggleDynTuning = AddButton("Dynamic Tuning\nTurn Msg ON", component.ToggleDynamicTuningMsg, false);
		_reelIndexes = AddButton("Server Reel Indexes", component.TogglePredefinedReelIndexes, false, Visiblity.SlotMachine);
		_paylineButton = AddButton("Paylines: On", component.TogglePaylines, false, Visiblity.SlotMachine);
		if (OptionsScreenDebugButtons._debugButtonsFirstPageOverride != null)
		{
			List<DebugButton> buttons = new List<DebugButton>
			{
				AddButton("Win (Legendary)", component.LegendaryWin, true, Visiblity.SlotMachine),
				AddButton("Win (Incredible)", component.IncredibleWin, true, Visiblity.SlotMachine),
				AddButton("Win (Heroic)", component.HeroicWin, true, Visiblity.SlotMachine),
				AddButton("Win (Epic)", component.EpicWin, true, Visiblity.SlotMachine),
				AddButton("Win (Mega)", component.MegaWin, true, Visiblity.SlotMachine),
				AddButton("Win (Huge)", component.HugeWin, true, Visiblity.SlotMachine),
				AddButton("Win (Big)", component.BigWin, true, Visiblity.SlotMachine),
				AddButton("Unlock All Themes", DebugButtonsHandler.UnlockAllThemes, true, Visiblity.Lobby),
				AddButton("Show Ftue Tutorial", UiManager.instance.ShowLobbyTutorial, true, Visiblity.Lobby),
				AddButton("Reset Daily Challenges", DailyChallengeManager.ResetChallengeProgress),
				AddButton("Complete Daily Challenge", DailyChallengeManager.CompleteChallenge),
				AddButton("Reset Daily Card", DailyChallengeManager.ResetDailyCardQuests),
				AddButton("Complete Daily Card", DailyChallengeManager.CompleteCardQuest),
				AddButton("Reset Store Gift", DailyStoreGift.DebugResetTime),
				AddButton("Show Post IAP", DebugButtonsHandler.DebugPostIAPWindow)
			};
			OptionsScreenDebugButtons._debugButtonsFirstPageOverride(this, component, buttons);
			// Appended after the subscribers run, so these two come last on the first page
			// whatever the subscribers add.
			buttons.Add(_cudlr);
			buttons.Add(_reelEdit);
			AddPage(buttons);
		}
		if (OptionsScreenDebugButtons._debugButtonsSecondPageOverride != null)
		{
			List<DebugButton> buttons2 = new List<DebugButton>();
			OptionsScreenDebugButtons._debugButtonsSecondPageOverride(this, component, buttons2);
			AddPage(buttons2);
		}
		// The main page is always built. Because AddButton returns null when there is no prefab,
		// this list and the later ones can hold null entries.
		List<DebugButton> list = new List<DebugButton>
		{
			AddButton("Server LOCAL", component.SetServerLocal, false),
			AddButton("Server PROD", component.SetServerProd, false),
			AddButton("Server DEV", component.SetServerDev, false),
			AddButton("Server STAGE", component.SetServerStage, false),
			AddButton("Tracking Debug", component.TrackingDebugOn, false),
			AddButton("Level: +1", component.IncreaseLevel, false),
			AddButton("Force Win Notif", WinNotification.ShowNextNotif),
			AddButton("Max Level to Unlock Bets", component.MaxLevelToUnlockBets),
			AddButton("Show Hero Tutorial", delegate
			{
				WindowManager.instance.TryShowWindow(new WindowRequest(_heroTutorialPrefab, "hero-tutorial-window", 0, null), BusyBehaviour.ForceShow);
			}, true, Visiblity.Lobby),
			AddButton("VIP++", component.IncreaseVipLevel, false),
			AddButton("Toggle\nAdmin UI", ToggleAdminUI),
			AddButton("Server Reel Indexes Debug Text", component.ShowReelIndexesDebugText, false),
			AddButton("Win (Over 50)", component.WinOver50, true, Visiblity.SlotMachine),
			AddButton("Win (Legendary)", component.LegendaryWin, true, Visiblity.SlotMachine),
			AddButton("Win (Incredible)", component.IncredibleWin, true, Visiblity.SlotMachine),
			AddButton("Win (Heroic)", component.HeroicWin, true, Visiblity.SlotMachine),
			AddButton("Win (Epic)", component.EpicWin, true, Visiblity.SlotMachine),
			AddButton("Win (Mega)", component.MegaWin, true, Visiblity.SlotMachine),
			AddButton("Win (Huge)", component.HugeWin, true, Visiblity.SlotMachine),
			AddButton("Win (Big)", component.BigWin, true, Visiblity.SlotMachine),
			AddButton("Win (Small)", component.WinOver2, true, Visiblity.SlotMachine),
			AddButton("Scatter: 2x", component.WinWithScatter2X, true, Visiblity.SlotMachine),
			AddButton("Scatter: 3+", component.ForceScatters, true, Visiblity.SlotMachine),
			AddButton("Bonus: 3+", component.ForceBonusGame, true, Visiblity.SlotMachine),
			AddButton("Bonus: full", component.ForceBonusGameFullPath, true, Visiblity.SlotMachine),
			AddButton("Replay", component.ReplayLatestBoard, true, Visiblity.SlotMachine),
			AddButton("Free Spins: no auto spin", component.StickFreeSpins, true, Visiblity.SlotMachine),
			AddButton("Free Spins: reset", component.ResetFreeSpins, true, Visiblity.SlotMachine),
			_cudlr,
			_reelIndexes,
			_reelEdit,
			_paylineButton
		};
		// Pages are added in this order: first override, second override, this main page, then the
		// two below. So the main page's index is 0, 1 or 2 depending on how many overrides have
		// subscribers.
		AddPage(list);
		list = new List<DebugButton>
		{
			AddButton("Review: Pop up", component.ForcePopUpReview, false),
			AddButton("Review: Reset", component.ResetReview, false),
			AddButton("Toggle Tutorial Test Mode", delegate
			{
				// Flips the static flag, whereas the "test tutorials" button further down only
				// ever sets it to true.
				UiManager._testTutorialMode = !UiManager._testTutorialMode;
			}, false),
			AddButton("Add 100k to Piggy", component.Add100KToPiggyBank, false),
			AddButton("Add 1M to Piggy", component.Add1MToPiggyBank, false),
			AddButton("Allow Hourly Bonus", component.AllowHourlyBonus),
			AddButton("Allow Daily Bonus", component.AllowDailyBonus),
			AddButton("Give Return Bonus", component.GiveReturnBonus, false),
			AddButton("Save Game\nManager", OpenSaveGameWindow, false),
			AddButton("Test local notifs", component.TestLocalNotifs, false),
			AddButton("Debug\nFinal Board", FinalBoardDebug),
			AddButton("Unconsumed Coin Purchase", component.BuyCoinPack),
			AddButton("Unconsumed Promo", component.BuyPromoUnconsumed),
			AddButton("VIP Promo buy", component.VipPromoBuy),
			AddButton("VIP Promo reset", component.VipPromoReset),
			AddButton("VIP Promo inc", component.VipPromoInc),
			AddButton("VIP Promo claim", component.VipPromoClaimReset),
			AddButton("Gameplay Tracker", ToggleGameplayTracker),
			AddButton("Show Reward Slider", ShowNextRewardSlider),
			AddButton("Show Debug UI", component.ShowDebugUI),
			_freeIap
		};
		AddPage(list);
		list = new List<DebugButton>
		{
			AddButton("De-admin", component.DisableAdmin, false),
			AddButton("Add $50 to life time spend", delegate
			{
				// Adds 50 to the verified lifetime spend in DataPersister's data on each click, so
				// three clicks add 150.
				DataPersister.instance._data.lifetimeUsdSpendVerified += 50.0;
			}, false),
			AddButton("Send Log", delegate
			{
				ConsoleLog.instance.SendLogDump(false, RemoteSaves.LogDumpType.Manual);
			}, false),
			AddButton("Hide HUD", delegate
			{
				DebugButtonsHandler.SetHudVisible(false);
			}),
			AddButton("reset symbol\ntutorial times", component.ResetSymbolTutorialTimes),
			AddButton("reset promo\n display times", component.ResetPromoViewTimes, false),
			AddButton("test tutorials", delegate
			{
				UiManager._testTutorialMode = true;
			}),
			AddButton("Set Promo\n Test Mode", component.SetPromoTestMode, false),
			AddButton("Force Show\n Next Promo", component.ForceShowNextPromo),
			AddButton("Add 40 Spins", component.Add40Spins),
			AddButton("Trigger\n Welcome", delegate
			{
				// Each trigger button's number is cast to PromoInfo.TriggerType in TriggerPromo,
				// so it must match a value of that enum.
				TriggerPromo(1);
			}),
			AddButton("Trigger\n OOC", delegate
			{
				TriggerPromo(3);
			}),
			AddButton("Trigger\n OOC Tourney", delegate
			{
				TriggerPromo(4);
			}),
			AddButton("Trigger\n Big Win", delegate
			{
				TriggerPromo(5);
			}),
			AddButton("Consec Days ++", component.ConsecDaysPromoDebug, false),
			AddButton("DC: Spin +50", delegate
			{
				DailyChallengeManager.DebugAddProgress(Quest.Type.SpinX, 50.0);
			}, false),
			AddButton("DC: BigWin +1", delegate
			{
				DailyChallengeManager.DebugAddProgress(Quest.Type.BigWinX, 1.0);
			}, false),
			AddButton("DC: FST +1", delegate
			{
				DailyChallengeManager.DebugAddProgress(Quest.Type.FreeSpinXTriggers, 1.0);
			}, false),
			AddButton("DC: Pinata +1", delegate
			{
				DailyChallengeManager.DebugAddProgress(Quest.Type.PinataX, 1.0);
			}, false),
			_toggleDynTuning
		};
		AddPage(list);
	}

	private void AddPage(List<DebugButton> buttons)
	{
		// With no page prefab the buttons are never parented, and _pages stays short, which the
		// page index lookups must allow for.
		if (!(_pagePrefab == null))
		{
			DebugPage debugPage = UnityEngine.Object.Instantiate(_pagePrefab);
			debugPage.gameObject.SetActive(true);
			debugPage.transform.SetParent(base.transform, false);
			debugPage.Setup(buttons);
			_pages.Add(debugPage);
		}
	}

	/// <summary>
	/// Returns null when there is no button prefab, so callers and page lists must allow null. The
	/// click handler runs onClick first and only then, when hideWindow is true, hides the sidebar
	/// and options screen if their instances exist.
	/// </summary>
	public DebugButton AddButton(string text, UnityEngine.Events.UnityAction onClick, bool hideWindow = true, Visiblity vis = Visiblity.Both)
	{
		if (_buttonPrefab == null)
		{
			return null;
		}
		DebugButton debugButton = UnityEngine.Object.Instantiate(_buttonPrefab);
		debugButton.gameObject.SetActive(true);
		debugButton.Setup(text, delegate
		{
			onClick();
			if (hideWindow)
			{
				if (Sidebar.instance != null)
				{
					Sidebar.instance.TryHide(false);
				}
				if (OptionsScreen.instance != null)
				{
					OptionsScreen.instance.TryHide(false);
				}
			}
		}, vis);
		return debugButton;
	}

	private void OnEnable()
	{
		// Runs before Start on the first enable and again each time the panel is re-enabled, so
		// button visibility follows any move between lobby and slot machine since the panel was
		// last shown.
		SetButtonVis();
	}

	private void Start()
	{
		// Every page is switched off and only the one at the stored index is switched back on.
		// OnEnable has already pulled that index into range, so exactly one page shows whenever
		// any exist.
		for (int i = 0; i < _pages.Count; i++)
		{
			_pages[i].gameObject.SetActive(false);
			if (i == _pageIndex)
			{
				_pages[i].gameObject.SetActive(true);
			}
		}
		// Lets existing subscribers pick up the stored admin flag when the panel starts.
		if (OptionsScreenDebugButtons._onAdminUiStatusChanged != null)
		{
			OptionsScreenDebugButtons._onAdminUiStatusChanged(_showAdminUI);
		}
		SetButtonVis();
	}

	/// <summary>
	/// Calls the named method on OptionsScreen through Unity's SendMessage, so call must name a
	/// method there; nothing happens when there is no OptionsScreen instance.
	/// </summary>
	public void DebugButtonPressed(string call)
	{
		if (OptionsScreen.instance != null)
		{
			OptionsScreen.instance.SendMessage(call);
		}
	}

	public void OpenSaveGameWindow()
	{
		if (OptionsScreen.instance != null)
		{
			OptionsScreen.instance.TryHide(false);
		}
		// Created without a parent, so the window is not a child of this panel.
		UnityEngine.Object.Instantiate(_saveGamePrefab);
	}

	public void ToggleGameplayTracker()
	{
		if (_gameplayTracker == null)
		{
			_gameplayTracker = UnityEngine.Object.Instantiate(_gameplayTrackerPrefab);
			// SetParent keeps world position by default, so the prefab's anchored position is
			// copied afterwards to place the tracker where the prefab places it.
			_gameplayTracker.SetParent(GameLoadingManager.instance._uiCanvas);
			_gameplayTracker.anchoredPosition = _gameplayTrackerPrefab.anchoredPosition;
		}
		else
		{
			// Destroying the object and clearing the field lets the next call create a fresh
			// tracker.
			UnityEngine.Object.Destroy(_gameplayTracker.gameObject);
			_gameplayTracker = null;
		}
	}

	public void ShowNextRewardSlider()
	{
		// Does nothing outside the slot machine.
		if (UiManager.instance.InSlotMachine)
		{
			NextRewardSliderManager.instance.ShowReward();
		}
	}

	public void FinalBoardDebug()
	{
		if (OptionsScreen.instance != null)
		{
			OptionsScreen.instance.TryHide(false);
		}
		UnityEngine.Object.Instantiate(_finalBoardDebug);
	}

	private void SetButtonVis()
	{
		// Also covers the empty case: with no pages the index is set to 0 and the method returns
		// before indexing.
		if (_pageIndex < 0 || _pageIndex >= _pages.Count)
		{
			_pageIndex = 0;
		}
		if (_pages.Count == 0)
		{
			return;
		}
		DebugPage debugPage = _pages[_pageIndex];
		// Includes inactive buttons, so a button hidden on an earlier pass can be shown again.
		// Only the current page is processed; other pages are refreshed when ChangePage or
		// OnEnable reaches them.
		DebugButton[] componentsInChildren = debugPage.GetComponentsInChildren<DebugButton>(true);
		foreach (DebugButton debugButton in componentsInChildren)
		{
			if (debugButton._vis == Visiblity.Lobby && UiManager.instance.InSlotMachine)
			{
				debugButton.gameObject.SetActive(false);
			}
			else if (debugButton._vis == Visiblity.SlotMachine && !UiManager.instance.InSlotMachine)
			{
				debugButton.gameObject.SetActive(false);
			}
			else
			{
				debugButton.gameObject.SetActive(true);
			}
		}
	}

	public void ChangePage(int addIndex)
	{
		// Wraps only one step past either end, not by modulo. With three pages, index 2 plus 1
		// gives 3 and wraps to 0, and index 0 minus 1 gives -1 and wraps to 2. Index 0 plus 5 also
		// lands on 0.
		int num = _pageIndex + addIndex;
		if (num < 0)
		{
			num = _pages.Count - 1;
		}
		else if (num >= _pages.Count)
		{
			num = 0;
		}
		_pageIndex = num;
		for (int i = 0; i < _pages.Count; i++)
		{
			DebugPage debugPage = _pages[i];
			if (i == _pageIndex)
			{
				debugPage.gameObject.SetActive(true);
			}
			else
			{
				debugPage.gameObject.SetActive(false);
			}
		}
		SetButtonVis();
	}

	public void TriggerPromo(int index)
	{
		// The int is cast to the trigger type without a range check here and is sent with
		// PromoType.None and true.
		PromoManager.TriggerPromo((PromoInfo.TriggerType)index, PromoInfo.PromoType.None, true);
	}

	public void DettachOrClose()
	{
		// A second call destroys the canvas object made by the first; since this panel was moved
		// under it, the panel is destroyed with it.
		if (canvas != null)
		{
			UnityEngine.Object.Destroy(canvas.gameObject);
			return;
		}
		// Otherwise builds a world space canvas on the UI camera, with a scaler and a raycaster so
		// the buttons still render and take clicks, and moves this panel under it, out of its
		// current parent.
		GameObject gameObject = new GameObject("Debug Parent");
		canvas = gameObject.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.worldCamera = CameraLocator.instance._ui;
		canvas.sortingLayerName = "Fade";
		gameObject.AddComponent<CanvasScaler>();
		gameObject.AddComponent<GraphicRaycaster>();
		base.transform.SetParent(gameObject.transform);
	}
}
