/*
 * Turns tournaments on and builds their parts in code. RegisterTournaments sets the switch, adds
 * the jackpot counter manager and registers the progressive theme, whose container gets a
 * ProgressiveLite. It then adds leaderboard panels to the existing phone and tablet views and
 * builds each tournament window. Press makes every button. Entry builds both the start popup's
 * view and the side bar's entry prefab; the two differ only in the method their enter button
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Tournaments: the switch, the progressive theme, the machine's leaderboard panel and the
	/// tournament windows with the buttons they read.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>
		/// This is the theme id passed to AddTheme. It is public, so other code can refer to the
		/// progressive theme by it.
		/// </summary>
		public const string ProgressiveThemeId = "GoldRush";

		static void RegisterTournaments(PrefabFootprintConfig footprint)
		{
			Settings._hasTournaments = true;
			ImportantStuff.AddComponent<JackpotCounterManager>();
			// The theme uses a 3x5 reel layout and seven symbols, including wild and scatter. Its
			// container callback adds a ProgressiveLite child named Progressive.
			AddTheme(ProgressiveThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter }, container => Build.Child<ProgressiveLite>(container, "Progressive"));
			UiManagerSlotMachine ui = Get("slot-machine-ui").GetComponent<UiManagerSlotMachine>();
			// The phone and tablet views get identical panels, so a change to LeaderboardPanel
			// applies to both.
			LeaderboardPanel(ui._phoneTournamentView);
			LeaderboardPanel(ui._tabletTournamentView);

			// the start popup and the side bar's entries: the tournament's theme and the way in
			TournamentStartPopupWindow popup = Prefab(footprint.tournamentStartPopup, true).AddComponent<TournamentStartPopupWindow>();
			popup._root = (RectTransform)popup.transform;
			// The popup's entry view is built on the popup itself, and its enter button calls
			// EnterButtonClicked.
			popup._view = Entry(popup.gameObject, "EnterButtonClicked");
			popup._autoCloseSeconds = 30f;
			popup._animTime = 0.3f;
			TournamentLobbySideBar sideBar = Prefab(footprint.sideBar, true).AddComponent<TournamentLobbySideBar>();
			sideBar._root = (RectTransform)sideBar.transform;
			sideBar._entryParent = Build.Child(sideBar.gameObject, "Entries").transform;
			// The entry prefab is a separate tournament-entry prefab whose button calls
			// EnterTheme. The side bar keeps it alongside the Entries child as the parent.
			sideBar._entryPrefab = Entry(Prefab("tournament-entry", true), "EnterTheme");

			TournamentBetInterstitial bet = Prefab(footprint.betInterstitial, true).AddComponent<TournamentBetInterstitial>();
			bet._minBetText = Build.Text(bet.gameObject, "Min Bet");
			Press(bet.gameObject, "Raise Bet Button", bet, "RaiseBetButtonPressed");
			Press(bet.gameObject, "Close Button", bet, "Close");

			TournamentIdentityScreen identity = Window<TournamentIdentityScreen>(footprint.identityScreen);
			identity._guestNameText = Build.Text(identity._root.gameObject, "Guest Name");
			Press(identity._root.gameObject, "Connect Button", identity, "ConnectButtonPressed");
			Press(identity._root.gameObject, "Guest Button", identity, "PlayAsGuestButtonPressed");

			// The rank screen and the tournament lobby window need only a plain WindowV2 with a
			// close button, so they share one loop.
			foreach (string name in new[] { footprint.rankScreen, footprint.tournamentLobbyWindow })
			{
				WindowV2 window = Window<WindowV2>(name);
				Press(window._root.gameObject, "Close Button", window, "CloseButton");
			}
			// This screen gets only a Canvas.
			Prefab(footprint.tournamentIsntOverScreen, true).AddComponent<Canvas>();
			ResultsScreen(footprint.resultsScreen);

			// This screen is built under a fixed name rather than a footprint field.
			TournamentUnlockScreen unlock = Prefab("TournamentUnlockScreen", true).AddComponent<TournamentUnlockScreen>();
			Press(unlock.gameObject, "Play Button", unlock, "PlayOnButtonPressed");
		}

		/// <summary>A button whose click calls target's method, as a saved prefab's button does.</summary>
		static GameObject Press(GameObject parent, string name, Component target, string method)
		{
			GameObject go = Build.Child(parent, name);
			go.AddComponent<Image>();
			// The button type follows the target: a WindowV2 target gets a WindowButton, and
			// anything else gets a plain Button. So the bet interstitial's buttons are
			// WindowButtons only if TournamentBetInterstitial is a WindowV2.
			PersistentCall.Add(target is WindowV2 ? go.AddComponent<WindowButton>() : go.AddComponent<Button>(), target, method);
			return go;
		}

		/// <summary>A tournament's entry: its machine icon, its countdown and the enter button.</summary>
		static TournamentStartWindowView Entry(GameObject go, string enter)
		{
			TournamentStartWindowView view = go.AddComponent<TournamentStartWindowView>();
			view._machineIcon = Build.Child<RawImage>(go, "Machine Icon");
			view._timer = Build.Child<CountdownTimer>(go, "Timer");
			// The countdown's text is a child of the Timer object.
			view._timer._text = Build.Text(view._timer.gameObject, "Text");
			Press(go, "Enter Button", view, enter);
			return view;
		}

		/// <summary>The machine's tournament panel: the leaderboard rows, or the progressive panel.</summary>
		static void LeaderboardPanel(GameObject view)
		{
			TournamentGameUiFCE panel = view.AddComponent<TournamentGameUiFCE>();
			panel._progressivePanel = Build.Child(view, "Progressive");
			panel._tournamentParent = Build.Child(view, "Leaderboard").transform;
			// There is one row per tournament slot, named Row 1 upward. The avatar reuses the
			// Picture image, and the avatar, rank and coins roots are all the row itself.
			panel._slots = new TournamentSlotUi[TournamentDataManagerModel.NUM_TOURNAMENT_SLOTS];
			for (int i = 0; i < panel._slots.Length; i++)
			{
				GameObject row = Build.Child(panel._tournamentParent.gameObject, "Row " + (i + 1));
				TournamentSlotUi slot = row.AddComponent<TournamentSlotUi>();
				slot._rankText = Build.Text(row, "Rank");
				slot._coinsText = Build.Text(row, "Score");
				slot._playerBg = Build.Child<Image>(row, "Player Background");
				slot._playerPicture = Build.Child<Image>(row, "Picture");
				slot._fbPicture = Build.Child<RawImage>(row, "Facebook Picture");
				slot._avatar = slot._playerPicture;
				slot._avatarRoot = slot._rankRoot = slot._coinsRoot = row.transform;
				// The bounce curve is an empty curve, not null.
				slot._bounceCurve = new AnimationCurve();
				panel._slots[i] = slot;
			}
		}

		/// <summary>The final result: rank, score and prize, with claim, ranking and close buttons.</summary>
		static void ResultsScreen(string name)
		{
			TournamentResultsScreenFCE results = Window<TournamentResultsScreenFCE>(name);
			GameObject root = results._root.gameObject;
			// The root has two sections. Loading has its own CanvasGroup and the waiting group,
			// and Loaded holds the player's results. The debug text sits on the root itself.
			GameObject loading = Build.Child(root, "Loading");
			results._dataLoadingSection = loading;
			results._dataLoadingCg = loading.AddComponent<CanvasGroup>();
			results._calculatingResultsText = Build.Child(loading, "Calculating");
			results._checkLaterText = Build.Child(loading, "Check Later");
			results._waitingForResults = Build.Child<CanvasGroup>(loading, "Waiting");
			results._waitingForResultsText = Build.Text(results._waitingForResults.gameObject, "Seconds");
			results._debugText = Build.Text(root, "Debug");
			GameObject loaded = Build.Child(root, "Loaded");
			results._dataLoadedSection = loaded;
			results._playerName = Build.Text(loaded, "Player Name");
			results._rankText = Build.Text(loaded, "Rank");
			results._pointsText = Build.Text(loaded, "Points");
			results._coinWinnings = Build.Text(loaded, "Coins");
			results._coinWinningsDescription = Build.Text(loaded, "Coins Description");
			results._themeImage = Build.Child<RawImage>(loaded, "Theme Icon");
			results._themeName = Build.Text(loaded, "Theme Name");
			results._guestImage = Build.Child<Image>(loaded, "Guest Picture");
			results._fbImage = Build.Child<RawImage>(loaded, "Facebook Picture");
			// The claim and ranking buttons each get a Label child whose text is kept. The close
			// button is kept whole and sits on the root, outside Loaded.
			results._continueButtonText = Build.Text(Press(loaded, "Claim Button", results, "ClaimRewards"), "Label");
			results._rankingButtonText = Build.Text(Press(loaded, "Ranking Button", results, "ShowRankingScreen"), "Label");
			results._closeButton = Press(root, "Close Button", results, "CloseButton");
		}
	}
}
