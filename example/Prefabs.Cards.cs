/*
 * Builds the trophy-card prefabs in code: one card layout shared by the grant window, the tutorial
 * pages and the recycle tiles, plus the trophy tile, the star chest, the extra-sprite holder and
 * three windows. RegisterCards is the entry point. It makes the card and the burst particle system
 * first because GrantWindow stores both. Each window's serialized fields are then filled with
 * child objects, texts, timings and button targets. Parts that come later in a window's flow, such
 * as the trophy and season panels, the chest's open effect and the hidden prompts, are switched
 * off so each window starts on its first state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Trophy cards: the card grant window (cards, the trophies they complete, the season), the
	/// card tutorial, the recycle screen and the star chest it opens, a card, a trophy and the
	/// extra sprites the windows load.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>
		/// Order matters only where one build feeds another: the card and the burst must exist
		/// before GrantWindow runs. The trophy tile, the extra sprites and the chest are made under
		/// the footprint's names and are not handed to any window here.
		/// </summary>
		static void RegisterCards(PrefabFootprintConfig footprint)
		{
			CollectableCardPrefab card = Card(Prefab("trophy-card", true));
			// The burst is a bare ParticleSystem on its own prefab; the grant window keeps it as
			// _explodeVfx.
			ParticleSystem burst = Prefab("trophy-card-burst").AddComponent<ParticleSystem>();
			TrophyTile(footprint.trophyCardTrophyPrefab);
			Prefab(footprint.trophyCardExtraSprites).AddComponent<TrophyCardsExtraSprites>();
			StarChestPrefab chest = Prefab(footprint.starChestPrefab, true).AddComponent<StarChestPrefab>();
			// The chest gets its own Animator, and its open effect is a child that starts
			// inactive, so it stays hidden until something turns it on.
			chest._animator = chest.gameObject.AddComponent<Animator>();
			chest._openVfx = Build.Child(chest.gameObject, "Open Vfx");
			chest._openVfx.SetActive(false);
			GrantWindow(footprint.trophyCardGrantWindow, card, burst);
			CardTutorial(footprint.trophyCardTutorial);
			RecycleScreen(footprint.trophyCardRecycleWindow);
		}

		/// <summary>
		/// Gives a card object every field CollectableCardPrefab reads: animator, canvas group, its
		/// own transform, art, name and count texts, three stars and the new tag. The same layout
		/// is reused for the standalone trophy card, each tutorial page and each recycle tile, so a
		/// field added here reaches all three.
		/// </summary>
		static CollectableCardPrefab Card(GameObject go)
		{
			CollectableCardPrefab card = go.AddComponent<CollectableCardPrefab>();
			card._animator = go.AddComponent<Animator>();
			card._canvasGroup = go.AddComponent<CanvasGroup>();
			card._t = go.transform;
			card._cardImage = Build.Child<RawImage>(go, "Art");
			card._nameText = Build.Text(go, "Name");
			card._countText = Build.Text(go, "Count");
			// Index 0 to 2 holds "Star 1" to "Star 3", in that order.
			card._stars = new[] { Build.Child(go, "Star 1"), Build.Child(go, "Star 2"), Build.Child(go, "Star 3") };
			card._newTag = Build.Child(go, "New");
			return card;
		}

		/// <summary>A trophy: its art, name, card count (complete or not) and the count that flies in.</summary>
		static void TrophyTile(string name)
		{
			GameObject go = Prefab(name, true);
			TrophyPrefab trophy = go.AddComponent<TrophyPrefab>();
			trophy._trophyImage = Build.Child<RawImage>(go, "Art");
			trophy._loadingSpinner = Build.Child(go, "Spinner");
			trophy._buttonRoot = Build.Child(go, "Button");
			// The Button sits on the Button child, not on the tile root, so _buttonRoot and
			// _button are on the same object.
			trophy._button = trophy._buttonRoot.AddComponent<Button>();
			trophy._nameRoot = Build.Child(go, "Name");
			trophy._nameText = Build.Text(trophy._nameRoot, "Text");
			// Complete and Incomplete are sibling roots, each the only entry in its array, and
			// each gets its own Count text below; the two count texts are separate objects under
			// separate parents.
			GameObject complete = Build.Child(go, "Complete");
			GameObject incomplete = Build.Child(go, "Incomplete");
			trophy._completedObjects = new[] { complete };
			trophy._incompletedObjects = new[] { incomplete };
			trophy._countRoot = Build.Child<CanvasGroup>(go, "Count");
			trophy._completedCountText = Build.Text(complete, "Count");
			trophy._incompletedCountText = Build.Text(incomplete, "Count");
			// Count Position and Vfx are kept only as transforms, which serve as positions rather
			// than visible parts.
			trophy._countPosition = Build.Child(go, "Count Position").transform;
			trophy._vfxRoot = Build.Child(go, "Vfx").transform;
			// The trophy's vfx comes from its own prefab, not from a child of the tile.
			trophy._vfx = Prefab("trophy-card-trophy-vfx").transform;
			trophy._countRootScale = 2f;
			trophy._countRootAnimTime = 0.2f;
		}

		static void GrantWindow(string name, CollectableCardPrefab card, ParticleSystem burst)
		{
			// Window<T> supplies the window component. Everything hangs under its _root and is
			// split into the card, trophy and season panels, built in that order below.
			TrophyCardGrantWindow w = Window<TrophyCardGrantWindow>(name);
			GameObject root = w._root.gameObject;
			w._cardPrefab = card;
			w._bgVfx = Prefab("trophy-card-background-vfx").transform;
			w._explodeVfx = burst;
			w._bgVfxRoot = Build.Child(root, "Background").transform;
			w._congratsCanvasGroup = Build.Child<CanvasGroup>(root, "Congrats");
			w._congratsRoot = w._congratsCanvasGroup.transform;
			w._congratsText = Build.Text(w._congratsCanvasGroup.gameObject, "Text").gameObject;
			// The Screen Button routes its click to ScreenClicked on the window.
			w._screenButton = Press(root, "Screen Button", w, "ScreenClicked");

			w._cardPanel = Build.Child(root, "Card Panel");
			w._cardsRoot = (RectTransform)Build.Child(w._cardPanel, "Cards").transform;
			// The card row is 800 by 300. With _cardSpacingX 200 and _cardWidth 180 set below,
			// four cards placed 200 apart span 3 × 200 + 180 = 780 from edge to edge, within the
			// 800 width.
			w._cardsRoot.sizeDelta = new Vector2(800f, 300f);
			w._cardGetText = Build.Text(w._cardPanel, "Card Get Text");
			// The card pack, the tap and continue prompts and the chest root all start inactive,
			// so the panel first shows only the cards, the texts, the stars and the buttons.
			w._cardPack = Build.Child<Image>(w._cardPanel, "Card Pack");
			w._cardPack.gameObject.SetActive(false);
			w._tapText = Build.Child(w._cardPanel, "Tap Text");
			w._tapText.SetActive(false);
			w._continueText = Build.Child(w._cardPanel, "Continue Text");
			w._continueText.SetActive(false);
			w._starChestRoot = Build.Child(w._cardPanel, "Star Chest").transform;
			w._starChestRoot.gameObject.SetActive(false);
			w._progressBarCanvasGroup = Build.Child<CanvasGroup>(w._cardPanel, "Stars");
			w._progressBar = StarBar(w._progressBarCanvasGroup.gameObject);
			w._progressBarText = Build.Text(w._progressBarCanvasGroup.gameObject, "Text");
			// Chest Coins is a credit balance that gets its own CanvasGroup and starts hidden.
			w._starChestCoins = Balance(w._cardPanel, "Chest Coins", CreditBalance.CreditBalanceType.Other);
			w._starChestCoinsCanvasGroup = w._starChestCoins.gameObject.AddComponent<CanvasGroup>();
			w._starChestCoins.gameObject.SetActive(false);
			w._buttonsCanvasGroup = Build.Child<CanvasGroup>(w._cardPanel, "Buttons");
			w._howToWinText = Build.Text(w._buttonsCanvasGroup.gameObject, "How To Win");
			// This Continue button's reference is not stored; only its persistent call matters.
			// Three Continue buttons in three panels all reach the same ContinueButton method.
			Press(w._buttonsCanvasGroup.gameObject, "Continue Button", w, "ContinueButton");
			w._cardShowCaseButton = Press(w._buttonsCanvasGroup.gameObject, "Card Showcase Button", w, "ShowCardWindow");
			// Both entries contain the literal token %NUM% and differ only in wording.
			w._cardGetTexts = new[] { "You got %NUM% cards!", "%NUM% new cards for your collection!" };
			w._spinCardText = "Spin to win more cards!";
			w._levelUpCardGet = "Level up to win more cards!";
			w._specialCardGet = "Play events to win more cards!";
			w._congratsTextAnim = 0.2f;
			w._congratsTextHold = 0.5f;
			// Spacing 200 against width 180 leaves a gap of 20 between neighbouring cards placed
			// at that spacing.
			w._cardSpacingX = 200f;
			w._cardWidth = 180f;
			w._cardShowTime = 0.3f;
			w._vfxDelay = 0.1f;
			w._cardHoldTime = 0.3f;
			w._cardShiftTime = 0.2f;

			// The trophy panel gets its own Animator, and ClipEvents below is attached to this
			// same object.
			w._trophyPanel = Build.Child(root, "Trophy Panel");
			w._trophyRoot = Build.Child(w._trophyPanel, "Trophy").transform;
			w._trophyName = Build.Text(w._trophyPanel, "Name");
			w._prizeAmount = Balance(w._trophyPanel, "Prize", CreditBalance.CreditBalanceType.Other);
			w._follower = Build.Child<FollowPosition>(w._trophyPanel, "Count Follower");
			w._completeBackground = Build.Child<Image>(w._trophyPanel, "Complete Background");
			Press(w._trophyPanel, "Continue Button", w, "ContinueButton");
			w._trophyShowCaseButton = Press(w._trophyPanel, "Trophy Showcase Button", w, "ShowCardWindow");
			w._creditsAnimTime = 0.3f;
			w._trophyAnimator = w._trophyPanel.AddComponent<Animator>();
			// After the Reset name, ClipEvents lists methods with times: ShowTrophyAnimations at
			// 0.2, DoPrizeAmountCountUp at 0.3 and TrophyAnimationOver at 0.7. The count-up
			// therefore starts after the trophy animation begins and before it is over.
			ClipEvents.Add(w._trophyPanel, w, "Reset", "ShowTrophyAnimations", 0.2f, "DoPrizeAmountCountUp", 0.3f, "TrophyAnimationOver", 0.7f);
			w._trophyPanel.SetActive(false);

			w._seasonPanel = Build.Child(root, "Season Panel");
			w._trophiesRoot = Build.Child(w._seasonPanel, "Trophies").transform;
			w._logoImage = Build.Child<Image>(w._seasonPanel, "Logo");
			w._checkmarkImage = Build.Child<Image>(w._seasonPanel, "Checkmark");
			w._completeText = Build.Child(w._seasonPanel, "Complete Text");
			w._completeText.SetActive(false);
			w._prizeRoot = Build.Child<CanvasGroup>(w._seasonPanel, "Prize");
			w._megaPrizeAmount = Balance(w._prizeRoot.gameObject, "Amount", CreditBalance.CreditBalanceType.Other);
			w._confettiVfx = Build.Child(w._seasonPanel, "Confetti");
			w._confettiVfx.SetActive(false);
			w._lowerBackground = Build.Child<Image>(w._seasonPanel, "Lower Background");
			w._buttons = Build.Child<CanvasGroup>(w._seasonPanel, "Buttons");
			Press(w._buttons.gameObject, "Continue Button", w, "ContinueButton");
			w._trophySpacing = -300f;
			// The chained assignments set all four logo and checkmark timings to 0.2, and the next
			// line does the same for all four trophy timings; editing one member of a chain leaves
			// the others at 0.2.
			w._logoShowTime = w._logoHoldTime = w._checkMarkShowTime = w._checkMarkHoldTime = 0.2f;
			w._firstTrophyShowTime = w._trophyShiftTime = w._trophyHoldTime = w._lastTrophyHideTime = 0.2f;
			w._prizeShowTime = 0.2f;
			w._countUpTime = 0.5f;
			// The season panel starts hidden too, so of the three panels only the card panel is
			// left active.
			w._seasonPanel.SetActive(false);
		}

		/// <summary>
		/// Puts the ProgressBarControl on the parent itself and its fill on a Fill image child. The
		/// grant window, the recycle screen, the dice side bars and the map bar all use it.
		/// </summary>
		static ProgressBarControl StarBar(GameObject parent)
		{
			ProgressBarControl bar = parent.AddComponent<ProgressBarControl>();
			bar._fill = Build.Child<Image>(parent, "Fill");
			return bar;
		}

		/// <summary>The card tutorial: three pages with their dots, arrows and the cards they show.</summary>
		static void CardTutorial(string name)
		{
			TrophyCardTutorialWindow w = Window<TrophyCardTutorialWindow>(name);
			GameObject root = w._root.gameObject;
			w._panels = new GameObject[3];
			w._pageDots = new GameObject[3];
			// Page i and Dot i are built in one loop so both arrays stay aligned: index 0 is Page
			// 1 and Dot 1.
			for (int i = 0; i < 3; i++)
			{
				w._panels[i] = Build.Child(root, "Page " + (i + 1));
				w._pageDots[i] = Build.Child(root, "Dot " + (i + 1));
			}
			w._cards = new CollectableCardPrefab[3];
			for (int i = 0; i < 3; i++)
			{
				// Each page gets one card from Card, built under that page's object.
				w._cards[i] = Card(Build.Child(w._panels[i], "Card"));
			}
			// There is one number per page. The array has the same length, 3, as _panels and
			// _cards and lines up with them by index, so page 2 pairs with 4.
			w._cardNums = new[] { 1, 4, 9 };
			w._swipeListener = root.AddComponent<SwipeListener>();
			// The left and right arrows call ShowLastPage and ShowNextPage on the window.
			w._leftArrow = Press(root, "Left Arrow", w, "ShowLastPage");
			w._rightArrow = Press(root, "Right Arrow", w, "ShowNextPage");
			Press(root, "Close Button", w, "CloseButton");
		}

		/// <summary>The recycle screen: a tile per card with spare copies, the star bar, add and add-all.</summary>
		static void RecycleScreen(string name)
		{
			TrophyCardRecycleScreen w = Window<TrophyCardRecycleScreen>(name);
			GameObject root = w._root.gameObject;
			// The recycle tile is its own prefab; the screen keeps only its transform, in
			// _cardRecyclePrefab.
			GameObject tile = Prefab("trophy-card-recycle-tile", true);
			CardRecyclePrefab recycle = tile.AddComponent<CardRecyclePrefab>();
			recycle._cardView = Card(Build.Child(tile, "Card"));
			recycle._countText = Build.Text(tile, "Count");
			recycle._pendingText = Build.Text(tile, "Pending");
			GameObject add = Build.Child(tile, "Add Button");
			add.AddComponent<Image>();
			recycle._addButton = add.AddComponent<Button>();
			// The tile's add button calls AddOne on the tile's own CardRecyclePrefab, not on the
			// screen, so each tile handles its own card.
			PersistentCall.Add(recycle._addButton, recycle, "AddOne");
			w._cardRecyclePrefab = tile.transform;
			w._cardGrid = Build.Child(root, "Cards").transform;
			w._starCountText = Build.Text(root, "Stars");
			GameObject bar = Build.Child(root, "Progress");
			w._progressBar = StarBar(bar);
			w._progressBarText = Build.Text(bar, "Text");
			// The Button is fetched from what Press returns, so the add and add-all fields hold
			// the Button component itself.
			w._addButton = Press(root, "Add Button", w, "AddButtonPressed").GetComponent<Button>();
			w._addAllButton = Press(root, "Add All Button", w, "AddAllButtonPressed").GetComponent<Button>();
			// No Duplicates starts hidden.
			w._noDupsText = Build.Child(root, "No Duplicates");
			w._noDupsText.SetActive(false);
			w._fullBarAnimWait = 0.5f;
			Press(root, "Close Button", w, "CloseButton");
		}
	}
}
