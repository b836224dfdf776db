/*
 * Sets up the machine-screen prefabs in code at startup: it hooks the bet, max-bet, paytable and
 * auto-spin buttons to the machine UI by method name, and points the lobby back button and the
 * big-win tap at their handlers. It also shares one auto-spin effect between the phone and tablet
 * slots and builds the paytable window and the two first-session tutorial windows from child
 * objects. RegisterControls takes the footprint config, fills some of its prefab slots directly
 * and passes its names to the builders. TapButton and Tutorial hold the wiring that the paytable
 * and both tutorials share.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Prefabs
	{
		/// <summary>
		/// The machine's controls (bet, max bet, auto-spin, paytable), the top bar's back button,
		/// the big win banner's tap, the paytable window and the first-session tutorials.
		/// </summary>
		static void RegisterControls(PrefabFootprintConfig footprint)
		{
			// Two machine UIs get the same hookup: the one the footprint names and the shared
			// "slot-machine-ui" object.
			MachineControls(Get(footprint.slotMachine).GetComponent<UiManagerSlotMachine>());
			MachineControls(Get("slot-machine-ui").GetComponent<UiManagerSlotMachine>());
			// Here the target is passed as a type, not an instance, unlike the other calls in this
			// file.
			PersistentCall.Add(Get(footprint.topBar).GetComponent<LobbyTopBar>()._backButton.GetComponent<Button>(), typeof(global::UiManager), "BackButtonPressed");
			BigWinText bigWin = Get(footprint.bigTexts).GetComponent<BigWinText>();
			// The Image comes before the Button because Unity UI only delivers clicks to an area
			// that has a raycast-target graphic. Without it, the capture canvas would not register
			// a tap.
			bigWin._clickCaptureCanvas.AddComponent<Image>();
			PersistentCall.Add(bigWin._clickCaptureCanvas.AddComponent<Button>(), bigWin, "CustomBigWinOnClick");

			GameObject autoSpinFx = Prefab("fx-auto-spin");
			// The wrapper's _particles field points at a ParticleSystem added to the same object.
			autoSpinFx.AddComponent<ParticleSystemWrapper>()._particles = autoSpinFx.AddComponent<ParticleSystem>();
			// The phone and tablet slots hold one shared object, so a change to one slot's object
			// shows in the other.
			footprint.fxAutoSpin = footprint.fxAutoSpinTablet = autoSpinFx;
			footprint.fxAutoSpinEnabled = footprint.fxAutoSpinEnabledTablet = Prefab("fx-auto-spin-enabled");

			// the lobby card's button, which the lobby tutorial reveals (the tile takes the tap itself)
			Get("lobby-tile").AddComponent<Button>();

			// Each window's prefab name comes from the footprint config, so these builders create
			// whatever object that config names.
			PaytableWindow(footprint.paytable);
			LobbyTutorial(footprint.ftuelobbyTutorial);
			MachineTutorial(footprint.ftueSlotMachineTutorial);
		}

		static void MachineControls(UiManagerSlotMachine ui)
		{
			PersistentCall.Add(ui._betPlus.GetComponent<Button>(), ui, "ButtonBetIncrease");
			PersistentCall.Add(ui._betMinus.GetComponent<Button>(), ui, "ButtonBetDecrease");
			PersistentCall.Add(ui._maxBet.GetComponent<Button>(), ui, "ButtonMaxBet");
			PersistentCall.Add(ui._payTable.GetComponent<Button>(), ui, "ButtonPaytable");
			// The other four buttons come from fields on the UI component. The auto-spin button is
			// looked up by its child name under the UI object instead.
			PersistentCall.Add(Button(ui.gameObject, "Auto Spin Button").GetComponent<Button>(), ui, "ToggleAutoSpin");
		}

		/// <summary>
		/// Cymerio's machine UI (the 3x6 layout's extra): a copy of the finished machine UI whose max
		/// bet asks first, with the game's setting on; OK sets the top bet and spins, Cancel leaves it.
		/// </summary>
		static void ConfirmMaxBet(PrefabFootprintConfig footprint)
		{
			// The setting is switched on globally whenever this method runs, not only for the
			// copied UI.
			Settings._confirmMaxBet = true;
			// Instantiate copies the object as it stands when this line runs. Anything already
			// wired on "slot-machine-ui", such as the button calls from MachineControls, is in the
			// copy; later changes to the original are not.
			GameObject ui = Object.Instantiate(Get("slot-machine-ui"), Prefab("slot-machine-ui - confirm max bet").transform);
			// Unity appends "(Clone)" to instantiated names, so the copy is renamed back to match
			// the original.
			ui.name = "slot-machine-ui";
			MessageBoxDialog dialog = Prefab("confirm-max-bet", true).AddComponent<MessageBoxDialog>();
			GameObject panel = Build.Child(dialog.gameObject, "Panel");
			dialog._panel = panel.transform;
			dialog._title = Build.Text(panel, "Title");
			dialog._message = Build.Text(panel, "Message");
			PersistentCall.Add(UiButton(panel, "OK Button"), dialog, "OkPressed");
			PersistentCall.Add(UiButton(panel, "Cancel Button"), dialog, "CancelPressed");
			// Only the copy gets the dialog prefab; the original machine UI keeps no reference to
			// it.
			ui.GetComponent<UiManagerSlotMachine>()._confirmMaxBetDialogPrefab = dialog;
			// Every Reels3x6 entry gets its extras replaced by a one-element array holding the
			// copy, dropping any extras it had. Entries with other layouts are left untouched.
			foreach (ReelsConfig reels in Get(footprint.reelsConfigData).GetComponent<global::ReelsConfigData>()._configs)
				if (reels._configuration == ReelsConfig.ReelsConfiguration.Reels3x6)
					reels._SlotMachineExtras._objects = new[] { ui };
		}

		/// <summary>A window's button: a click goes to target's method while the window takes clicks.</summary>
		static GameObject TapButton(GameObject parent, string name, Component target, string method)
		{
			// The Image gives the child a raycast target so clicks reach it, and a WindowButton is
			// used rather than a Button.
			GameObject go = Build.Child(parent, name);
			go.AddComponent<Image>();
			PersistentCall.Add(go.AddComponent<WindowButton>(), target, method);
			// The object is returned so callers can keep it in a field or hang children on it, as
			// the tutorials do with their okay buttons.
			return go;
		}

		/// <summary>The paytable: a symbols page layout and a paylines page layout, arrows and close.</summary>
		static void PaytableWindow(string name)
		{
			// The root gets its own Canvas and CanvasGroup, which the Paytable reads through _root
			// and _rootCg.
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			Paytable paytable = go.AddComponent<Paytable>();
			paytable._root = root.transform;
			paytable._rootCg = root.AddComponent<CanvasGroup>();
			paytable._pagesRoot = Build.Child(root, "Pages").transform;
			paytable._pageNumber = Build.Text(root, "Page Number");
			TapButton(root, "Next Button", paytable, "NextPage");
			TapButton(root, "Previous Button", paytable, "PreviousPage");
			TapButton(root, "Close Button", paytable, "CloseButton");

			LayoutSymbols symbols = Prefab("paytable-symbols", true).AddComponent<LayoutSymbols>();
			symbols._root = Build.Child(symbols.gameObject, "Symbols").transform;
			symbols._caption = Build.Text(symbols.gameObject, "Caption");
			paytable._symbolsLayout = symbols;
			// The symbol and payline entries are separate prefabs stored on the Paytable,
			// alongside the two page layouts.
			PaytableSymbol symbol = Prefab("paytable-symbol", true).AddComponent<PaytableSymbol>();
			symbol._image = Build.Child<Image>(symbol.gameObject, "Image");
			symbol._name = Build.Text(symbol.gameObject, "Name");
			symbol._payouts = Build.Text(symbol.gameObject, "Payouts");
			symbol._hint = Build.Text(symbol.gameObject, "Hint");
			paytable._symbolPrefab = symbol;

			LayoutPaylines lines = Prefab("paytable-paylines", true).AddComponent<LayoutPaylines>();
			lines._root = Build.Child(lines.gameObject, "Lines").transform;
			lines._caption = Build.Text(lines.gameObject, "Caption");
			// The payline layout gets exactly six colours.
			lines._colors = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta };
			paytable._paylinesLayout = lines;
			PaytablePayline line = Prefab("paytable-payline", true).AddComponent<PaytablePayline>();
			line._number = Build.Text(line.gameObject, "Number");
			line._grid = (RectTransform)Build.Child(line.gameObject, "Grid").transform;
			// The payline cell is its own prefab holding only an Image, kept on each payline
			// prefab as _cellPrefab.
			line._cellPrefab = Prefab("paytable-payline-cell", true).AddComponent<Image>();
			paytable._paylinePrefab = line;
		}

		/// <summary>
		/// What every tutorial window reads: the window root, the dark layer, the revealed area
		/// (a tap on it goes on to the next step) and the dialogue box.
		/// </summary>
		static GameObject Tutorial(TutorialBaseWindow window)
		{
			// Both tutorial windows call this before adding their own buttons, and it returns the
			// root for that purpose.
			GameObject root = Build.Child(window.gameObject, "Root");
			root.AddComponent<Canvas>();
			window._root = root.transform;
			window._rootCg = root.AddComponent<CanvasGroup>();
			window._alphaImage = Build.Child<Image>(root, "Alpha");
			window._revealArea = (RectTransform)Build.Child(root, "Reveal Area").transform;
			// The button sits under the reveal area, so tapping the revealed spot sends NextStep
			// just like the overlay and okay buttons do.
			TapButton(window._revealArea.gameObject, "Button", window, "NextStep");
			// The reveal takes 0.25 s, with another 0.25 s between steps.
			window._revealScaleTime = 0.25f;
			window._delayBetweenSteps = 0.25f;
			GameObject dialogue = Build.Child(root, "Dialogue");
			window._tutorialDialogue = new TutorialBaseWindow.TutorialDialogue();
			window._tutorialDialogue._rootRt = (RectTransform)dialogue.transform;
			window._tutorialDialogue._text = Build.Text(dialogue, "Text");
			return root;
		}

		/// <summary>The first lobby visit: the coins, the hourly bonus and its timer, then the first machine.</summary>
		static void LobbyTutorial(string name)
		{
			FtueLobbyTutorial window = Prefab(name, true).AddComponent<FtueLobbyTutorial>();
			window._trackingEventSub1 = TrackingEventSub1.ftue_lobby;
			// Only the lobby tutorial sets this flag; the machine tutorial leaves its value
			// untouched.
			window._tryCloseFromBackClick = false;
			GameObject root = Tutorial(window);
			window._overlayButton = TapButton(root, "Overlay Button", window, "NextStep");
			GameObject side = Build.Child(root, "Side Flip Root");
			window._sideFlipRoot = side.transform;
			window._characterImage = Build.Child<Image>(side, "Character");
			window._okayButton = TapButton(side, "Okay Button", window, "NextStep");
			// The label lives on the okay button that TapButton returned, so it is a child of that
			// button.
			window._okayButtonText = Build.Text(window._okayButton, "Text");
			window._dialogs = new[]
			{
				LobbyDialog("Welcome! Here are your coins to play with.", ""),
				LobbyDialog("Your hourly bonus is ready: collect it!", "Collect"),
				LobbyDialog("It fills up again every hour.", ""),
				LobbyDialog("", ""),
				LobbyDialog("Tap the machine to play!", ""),
			};
		}

		/// <summary>
		/// Packs one text and button-label pair into a DialogInfo for the _dialogs array above.
		/// </summary>
		static FtueLobbyTutorial.DialogInfo LobbyDialog(string text, string buttonText)
		{
			FtueLobbyTutorial.DialogInfo info = new FtueLobbyTutorial.DialogInfo();
			info._text = text;
			info._buttonText = buttonText;
			return info;
		}

		/// <summary>The first machine visit: the spin button, the level up, the bet and the store gift.</summary>
		static void MachineTutorial(string name)
		{
			FtueSlotMachineTutorial window = Prefab(name, true).AddComponent<FtueSlotMachineTutorial>();
			window._trackingEventSub1 = TrackingEventSub1.ftue_slot_machine;
			GameObject root = Tutorial(window);
			// Unlike the lobby version, the okay button sits directly under the root, not under a
			// side-flip root.
			window._overlayButton = TapButton(root, "Overlay Button", window, "NextStep");
			window._okayButton = TapButton(root, "Okay Button", window, "NextStep");
			window._okayButtonText = Build.Text(window._okayButton, "Text");
			window._spinArrow = Build.Child(root, "Spin Arrow");
			window._betPlusButton = TapButton(root, "Bet Plus Button", window, "BetPlusButton");
			// Each inner array is a pair: entry 0 is the dialogue text and entry 1 is the button
			// label. There are four pairs.
			string[][] dialogs = { new[] { "Tap SPIN to play!", "" }, new[] { "You levelled up! Here are your rewards.", "OK" }, new[] { "Raise your bet to win more!", "" }, new[] { "A gift waits for you in the store!", "Open" } };
			// The array is sized from the pairs, so the loop fills every slot. For example, pair 1
			// gives _text "You levelled up! Here are your rewards." and _buttonText "OK".
			window._dialogs = new FtueSlotMachineTutorial.DialogInfo[dialogs.Length];
			for (int i = 0; i < dialogs.Length; i++)
			{
				window._dialogs[i] = new FtueSlotMachineTutorial.DialogInfo();
				window._dialogs[i]._text = dialogs[i][0];
				window._dialogs[i]._buttonText = dialogs[i][1];
			}
		}
	}
}
