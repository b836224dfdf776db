/*
 * Builds the store's prefabs in code and hooks their buttons to component methods named by string.
 * RegisterStore is the entry point. It sets the piggy bank flag and wires the buy buttons already
 * present on the top bar, the bottom bar and both slot machine UIs. It then adds the piggy bank
 * button to the bottom bar and calls one builder per window. Each window builder follows the same
 * pattern: a prefab with a Root child that holds a Canvas, the window component given that root
 * and a CanvasGroup on it, and named children for texts and buttons.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The store: the buy buttons' calls, the coin store and its packages, the post-purchase and
	/// store upgrade windows, the promo windows that promo packages hold, the lobby's promo
	/// tile, and the piggy bank's window (held by the piggy-bank package) and its lobby button.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterStore(PrefabFootprintConfig footprint)
		{
			// This is set first in the method, so the flag is on whenever the piggy bank button
			// and window built below exist.
			Settings._usePiggyBank = true;
			GameObject topBar = Get(footprint.topBar);
			// The top bar's buy button calls AddCreditsButton on global::UiManager, which is given
			// as a type rather than an instance, and the button's own transform is passed as the
			// extra value.
			PersistentCall.Add(topBar.transform.Find("Buy Button").GetComponent<Button>(), typeof(global::UiManager), "AddCreditsButton", topBar.transform.Find("Buy Button"));
			LobbyBottomBar bottomBar = Get(footprint.bottomBar).GetComponent<LobbyBottomBar>();
			// The bottom bar's buy button targets the LobbyBottomBar component itself. The bar is
			// kept in bottomBar because PiggyBankButton needs its GameObject later.
			PersistentCall.Add(bottomBar._buyButton.GetComponent<Button>(), bottomBar, "AddCreditsButton", bottomBar._buyButton.transform);
			// Both the footprint's slot machine and the slot-machine-ui prefab must carry a
			// UiManagerSlotMachine. If one lacks it, GetComponent yields null and
			// ui._buyCreditsNormalVersion throws.
			foreach (GameObject machine in new[] { Get(footprint.slotMachine), Get("slot-machine-ui") })
			{
				UiManagerSlotMachine ui = machine.GetComponent<UiManagerSlotMachine>();
				PersistentCall.Add(ui._buyCreditsNormalVersion.GetComponent<Button>(), ui, "AddCreditsButton", ui._buyCreditsNormalVersion.transform);
			}
			PiggyBankButton(bottomBar.gameObject);

			CoinStore(footprint.coinStore);
			RewardDialog(footprint.coinStorePostPurchase);
			StoreUpgrade(footprint.storeUpgradeScreen);
			// The coin store promo gets six offers, named Offer 1 to Offer 6 with combo ids 0 to
			// 5. The sale and VIP promos keep the default single offer, and only the VIP one sets
			// the VIP flow.
			Promo("promo-coin-store", false, 6);
			Promo("promo-sale", false);
			Promo("promo-vip", true);
			PiggyBankWindow("PiggyBankWindow - mobius");

			// The Art child must already exist under the tile, since Find returns null otherwise.
			// It gets an Image showing the tile-card sprite loaded from Resources.
			GameObject tile = Get("lobby-promo-tile");
			TimedEventQuestPromoTile eventTile = tile.AddComponent<TimedEventQuestPromoTile>();
			eventTile._cardImage = tile.transform.Find("Art").gameObject.AddComponent<Image>();
			eventTile._cardImage.sprite = Resources.Load<Sprite>("tile-card");
		}

		/// <summary>The coin store: a page that lists the coin store promo's packages, a close button, a spinner.</summary>
		static void CoinStore(string name)
		{
			// Root holds the close button, the Coins page and the spinner. The spinner starts
			// hidden.
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			IAPScreenV2 store = go.AddComponent<IAPScreenV2>();
			store._root = root.transform;
			store._rootCg = root.AddComponent<CanvasGroup>();
			CloseButton(root, store);
			GameObject page = Build.Child(root, "Coins");
			// The page is marked as the Coins page, and its RectTransform is also handed to the
			// store as the coin packages root.
			page.AddComponent<IAPScreenPage>()._pageType = IAPScreenPage.PageType.Coins;
			store._coinPackagesRoot = (RectTransform)page.transform;
			store._spinner = Build.Child(root, "Spinner");
			store._spinner.SetActive(false);

			// The package row is a separate prefab, and the store keeps it as _packagePrefabCoins
			// at the end. Its non-public fields are filled through Build.Set by field name, so
			// these strings must match IapPackage's field names exactly.
			GameObject package = Prefab("coin-store-package", true);
			IapPackage row = package.AddComponent<IapPackage>();
			Build.Set(row, "_totalCreditsText", Build.Text(package, "Coins"));
			Build.Set(row, "_percentBonusText", Build.Text(package, "Bonus"));
			Build.Set(row, "_vipPointsText", Build.Text(package, "VIP Points"));
			Build.Set(row, "_dollarPriceText", Build.Text(package, "Price"));
			GameObject art = Build.Child(package, "Art");
			// The art child starts hidden and is the only entry of _packImage.
			art.SetActive(false);
			Build.Set(row, "_packImage", new[] { art });
			row._hotTag = (RectTransform)Build.Child(package, "Hot").transform;
			row._bestBuyTag = (RectTransform)Build.Child(package, "Best Value").transform;
			// The hot and best-value tags both start hidden. _highlightImages is an empty array
			// rather than null.
			row._hotTag.gameObject.SetActive(false);
			row._bestBuyTag.gameObject.SetActive(false);
			row._highlightImages = new IapPackage.HighlightImage[0];
			GameObject buy = Build.Child(package, "Buy Button");
			buy.AddComponent<Image>();
			// The buy button is a WindowButton that calls BuyButtonClicked on the row, and its
			// transform is also stored as _buyButton.
			PersistentCall.Add(buy.AddComponent<WindowButton>(), row, "BuyButtonClicked");
			Build.Set(row, "_buyButton", buy.transform);
			store._packagePrefabCoins = row;
		}

		/// <summary>
		/// Every window's close button goes through WindowCall with the method name CloseButton. It
		/// ends up as a child named Close Button under the given root.
		/// </summary>
		static GameObject CloseButton(GameObject root, WindowV2 window)
		{
			return WindowCall(root, "Close Button", window, "CloseButton");
		}

		/// <summary>
		/// Adds a named child with an Image and a WindowButton that calls method on target. The
		/// child is returned so callers can keep it or add to it.
		/// </summary>
		static GameObject WindowCall(GameObject parent, string name, Component target, string method)
		{
			GameObject button = Build.Child(parent, name);
			button.AddComponent<Image>();
			PersistentCall.Add(button.AddComponent<WindowButton>(), target, method);
			return button;
		}

		/// <summary>The store upgrade a quest prize brings: its amount, stay here or take a look at the store.</summary>
		static void StoreUpgrade(string name)
		{
			// The layout matches the coin store's: Root with a Canvas, plus the CanvasGroup. Both
			// buttons call methods on the screen component, not on the prefab's root.
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			StoreUpgradeScreenCymerio screen = go.AddComponent<StoreUpgradeScreenCymerio>();
			screen._root = root.transform;
			screen._rootCg = root.AddComponent<CanvasGroup>();
			Build.Set(screen, "_amountText", Build.Text(root, "Amount"));
			WindowCall(root, "Stay Here Button", screen, "StayHereClicked");
			WindowCall(root, "Take A Look Button", screen, "TakeALookClicked");
		}

		/// <summary>
		/// A promo window (PromoV2) as a promo package holds it, named after the promo's package:
		/// the offer of each of its first combos (coins, VIP points, price) with a buy button.
		/// </summary>
		static void Promo(string name, bool vipFlow, int offers = 1)
		{
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			PromoV2 promo = go.AddComponent<PromoV2>();
			promo._root = root.transform;
			promo._rootCg = root.AddComponent<CanvasGroup>();
			promo._vipFlow = vipFlow;
			promo._eventDuration = Build.Text(root, "Event Duration");
			CloseButton(root, promo);
			// A single-offer promo names its child just Offer. Otherwise the names count from 1
			// while _comboId counts from 0, so Offer 3 shows combo 2.
			for (int i = 0; i < offers; i++)
			{
				GameObject offer = Build.Child(root, offers == 1 ? "Offer" : "Offer " + (i + 1));
				DynamicPromoText text = offer.AddComponent<DynamicPromoText>();
				text._comboId = i;
				text._coinAmount = PromoText(offer, "Coins");
				text._vipAmount = PromoText(offer, "VIP Points");
				text._bonusPercent = PromoText(offer, "Bonus");
				text._strikeThrough = PromoText(offer, "Was");
				text._price = PromoText(offer, "Price");
				GameObject buy = Build.Child(offer, "Buy Button");
				buy.AddComponent<Image>();
				// Each offer's buy button calls DoPurchase on that offer's own DynamicPromoText,
				// and the button's transform doubles as that offer's spinner root.
				PersistentCall.Add(buy.AddComponent<WindowButton>(), text, "DoPurchase");
				text._spinnerRoot = buy.transform;
			}
		}

		/// <summary>
		/// Wraps a named text child in a CustomFont whose _root is the text's own GameObject.
		/// </summary>
		static CustomFont PromoText(GameObject parent, string name)
		{
			CustomFont font = Build.Text(parent, name).gameObject.AddComponent<CustomFont>();
			font._root = font.gameObject;
			return font;
		}

		/// <summary>The piggy bank's window: the coins saved, the VIP points and the price to break it.</summary>
		static void PiggyBankWindow(string name)
		{
			// The value text sits under a Value child rather than directly on Root, and the
			// spinner starts hidden. The break button both calls PurchaseToBreakPiggyBank and
			// carries the label kept in _breakOpenForSkuText.
			GameObject go = Prefab(name, true);
			GameObject root = Build.Child(go, "Root");
			root.AddComponent<Canvas>();
			global::PiggyBankWindow window = go.AddComponent<global::PiggyBankWindow>();
			window._root = root.transform;
			window._rootCg = root.AddComponent<CanvasGroup>();
			CloseButton(root, window);
			window._coinText = Build.Text(root, "Coins");
			window._vipPointsText = Build.Text(root, "VIP Points");
			window._valueRoot = Build.Child(root, "Value");
			window._valueText = Build.Text(window._valueRoot, "Text");
			window._piggyImage = Build.Child(root, "Piggy").transform;
			window._coinParticleSystem = Build.Child<ParticleSystem>(root, "Coin Particles");
			window._purchaseSpinner = Build.Child(root, "Spinner");
			window._purchaseSpinner.SetActive(false);
			GameObject breakButton = Build.Child(root, "Break Button");
			breakButton.AddComponent<Image>();
			PersistentCall.Add(breakButton.AddComponent<WindowButton>(), window, "PurchaseToBreakPiggyBank");
			window._breakOpenForSkuText = Build.Text(breakButton, "Label");
		}

		/// <summary>The lobby's piggy bank button (PiggyBankView), which opens the piggy bank's window.</summary>
		static void PiggyBankButton(GameObject bottomBar)
		{
			// The button is added as a child of the lobby's bottom bar. A plain Button, not a
			// WindowButton, calls OpenPiggyBankWindow on the view, and the view's piggy image is
			// the button's own RectTransform.
			GameObject go = Build.Child(bottomBar, "Piggy Bank");
			go.AddComponent<Image>();
			Button button = go.AddComponent<Button>();
			PiggyBankView view = go.AddComponent<PiggyBankView>();
			view._lobbyPrefab = true;
			view._piggyImage = (RectTransform)go.transform;
			view._downloadSpinner = Build.Child(go, "Spinner");
			view._downloadSpinner.SetActive(false);
			PersistentCall.Add(button, view, "OpenPiggyBankWindow");
		}
	}
}
