/*
 * Slides a compact tournament result panel in over the slot machine, collects the coin prize
 * automatically and offers a coin pack for sale. Start calls Show, whose coroutine waits until no
 * big win or free-spins start screen holds the flow. It then tweens the panel in and either
 * initializes at once or polls TournamentDataManager for the final score. Initialize fills the
 * texts, picks a coin pack and starts ClaimRewardsCor, which waits for the slide-in to finish
 * before crediting coins. Hide slides the panel out, then clears the static score, destroys the
 * object and lowers TournamentDataManager._showingResults.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class TournamentResultsSlideout : MonoBehaviour
{
	public static TournamentResultsSlideout instance = null;


	public TextBoxProxy _coinWinnings;
	public TextBoxProxy _pointsText;
	public string _spritePrefix;
	public TextBoxProxy _rankText;
	public TextBoxProxy _debugText;
	public GameObject _calculatingResultsText;
	public GameObject _highRankText;
	public GameObject _checkLaterText;
	public GameObject _dataLoadedSection;
	public GameObject _dataLoadingSection;

	/// <summary>
	/// Static: set through SetData and read by any instance; it is cleared only when Hide's tween
	/// completes.
	/// </summary>
	static TournamentUserScore _data = null;

	FreeGifts _coinGift;
	
	public GameObject _youWonText;
	public GameObject _titleLowRank;
	public GameObject _titleMidRank;
	public GameObject _titleHighRank;
	public TextMeshProUGUI _rankDetails;

	public float _slideAnimTime;
	public Ease _easeType;
	public RectTransform _slideoutRoot;
	public Button _buyButton;
	public TextMeshProUGUI _titleText;
	public TextMeshProUGUI _buyButtonText;
	public TextMeshProUGUI _bonusText;
	public TextMeshProUGUI _coinPackAmountText;
	public GameObject _bonusArea;

	/// <summary>
	/// Results at or beyond this zero-based rank close by themselves _autoHideTime seconds after
	/// the slide-in starts.
	/// </summary>
	public int _autoHideRank;
	public float _autoHideTime;
	/// <summary>
	/// Time.time at which the auto-hide fires; -1 means disarmed.
	/// </summary>
	float _hideTime;
	
	/// <summary>
	/// Set when the slide-in tween completes; ClaimRewardsCor waits on it.
	/// </summary>
	bool _shown;
	
	/// <summary>
	/// The pack chosen by SetCoinPackData and bought by DoPurchase; while it is null, DoPurchase
	/// does nothing.
	/// </summary>
	IapPackageData _iapData;
	
	/// <summary>
	/// Registers the singleton, resets to the loading layout with all three titles hidden, and
	/// starts the slide-in straight away.
	/// </summary>
	public void Start() {
		instance = this;
		_titleLowRank.SetActive(false);
		_titleMidRank.SetActive(false);
		_titleHighRank.SetActive(false);

		_hideTime = -1;
		_debugText.gameObject.SetActive(false);
		_dataLoadedSection.gameObject.SetActive(false);
		_dataLoadingSection.gameObject.SetActive(true);
		_buyButton.enabled = true;
		
		Show();
	}

	public void Show() {
		StartCoroutine(ShowCor());
	}
	
	IEnumerator ShowCor() {
		var sm = SlotMachine.instance;
		// Waits frame by frame while a big win or the free-spins start screen holds the flow.
		while (Core.Get<BigWinText>()._isBlockingFlow
		       || sm._inFreeSpinsStartScreen)
		{
			yield return 0;
		}
		
		// The auto-hide clock starts with the slide-in, not when the data arrives.
		_hideTime = Time.time + _autoHideTime;
		// Tweens the panel's y from its own height down to 0, sliding it into place; _shown is set
		// only once the tween completes.
		DOTween.To(() => _slideoutRoot.sizeDelta.y, (y) => _slideoutRoot.anchoredPosition = new Vector2(0, y), 0, _slideAnimTime).SetEase(_easeType).OnComplete(() => {
				_shown = true;
			} );
		
		AfterShow();		
	}

	protected void AfterShow()
	{
		if (ReadyToCollect()) {
			Initialize();
		} else {
			StartCoroutine(SetDataCor());
		}
	}

	/// <summary>
	/// True only when a score is set and the game reports itself fully loaded.
	/// </summary>
	public bool ReadyToCollect() {
		return _data != null && Brain.FullyLoaded;
	}
	
	/// <summary>
	/// Checks the auto-hide each frame. With _autoHideRank 50, rank 49 stays up, while rank 50
	/// closes once the time passes. _hideTime is reset before closing so CloseButtonPressed runs
	/// once.
	/// </summary>
	public void Update() {
		if (_data != null
		    && _data.rank >= _autoHideRank
		    && _hideTime > 0
		    && Time.time > _hideTime)
		{
			_hideTime = -1;
			CloseButtonPressed();
		}
	}
	
	public void SetData(TournamentUserScore data) {
		_data = data;
	}

	/// <summary>
	/// A non-final score only switches to the check-later message. A final one shows the results,
	/// picks a title, describes the next payout, chooses a coin pack and starts the claim.
	/// </summary>
	public void Initialize()
	{
		if (_data == null)
		{
			FC.Debug.LogError("BIG PROBLEM! DATA IS NULL!");
			return;
		}

		if (!_data.final)
		{
			_checkLaterText.gameObject.SetActive(true);
			_calculatingResultsText.gameObject.SetActive(false);
		}
		else
		{
			_dataLoadedSection.gameObject.SetActive(true);
			_dataLoadingSection.gameObject.SetActive(false);
			
			_titleText.text = string.Format("{0} Tournament", _data.displayName);

			// _spritePrefix goes before each short-notation number here and before the pack
			// amount.
			_coinWinnings.text = _spritePrefix + HelperMethods.ConvertToShortNumberNotation3(_data.coinPrize);
			_pointsText.text = _spritePrefix + HelperMethods.ConvertToShortNumberNotation3(_data.score);
			// rank is zero based, so rank 0 shows as 1.
			_rankText.text = string.Format("{0}", (_data.rank + 1));
			
			// With no coins, the low-rank title shows and the "you won" line is hidden. With
			// coins, ranks 0 to 9 (shown as 1 to 10) get the high title and the rest get the mid
			// title.
			if (_data.coinPrize == 0)
			{
				_youWonText.SetActive(false);
				_titleLowRank.SetActive(true);
			}
			else
			{
				if (_data.rank < 10)
				{
					_titleHighRank.SetActive(true);
				}
				else
				{
					_titleMidRank.SetActive(true);
				}
			}
			// Rank 0 gets the winner line; any other rank is told the coins paid at the next
			// payout level.
			_rankDetails.text = _data.rank == 0 ? "You Won the Tournament!" : string.Format("Win {0} coins at rank {1:N0}!", HelperMethods.ConvertToShortNumberNotation3(_data.nextPayoutCoins), _data.nextPayoutLevel);
			
			SetCoinPackData();
			
			StartCoroutine(ClaimRewardsCor());
		}
	}

	/// <summary>
	/// Chooses a pack to offer, guided by the price of the most expensive sku the player has
	/// bought. An active sale promo is tried first, and it is used only if the chosen combo has a
	/// bonus. Otherwise the packages of the coin store promo are used.
	/// </summary>
	void SetCoinPackData()
 	{
		FC.Debug.Log("TournamentResultsSlideout: Start SetCoinPackData");
		
		var purchaseSku = DataPersister.instance._data.GetHighestSkuPurchased();
		var usdAmount = 0f;
		
		if (!string.IsNullOrEmpty(purchaseSku))
		{
			usdAmount = IapManager.instance.GetUsdPriceForSku(purchaseSku);
		}

		FC.Debug.Log("TournamentResultsSlideout: Checking Promos");
		var promoInfo = PromoManager.GetActivePromoOfType(PromoInfo.TriggerType.Active, PromoInfo.PromoType.Sale);
		
		if (promoInfo != null)
		{
			var promoIndex = 0;
			if (usdAmount > 0)
			{
				// Walks combos from last to first and takes the first whose price is at most the
				// best past purchase; if none qualify, index 0 stays.
				for (int i = promoInfo.NumCombos - 1; i >= 0; --i)
				{
					var sku = promoInfo._comboInfo[i]._sku;
					if (!string.IsNullOrEmpty(sku))
					{
						var promoUsd = IapManager.instance.GetUsdPriceForSku(sku);
						if (promoUsd <= usdAmount)
						{
							promoIndex = i;
							break;
						}
					}
				}
			}
			else
			{
				// With no past purchase, the second-to-last combo is offered: 4 combos give index
				// 2, 1 combo gives 0.
				promoIndex = Mathf.Max(0, promoInfo.NumCombos - 2);
			}
			
			var promoCombo = promoInfo._comboInfo[promoIndex];
			
			if (promoCombo != null)
			{
				if (promoCombo._bonusPercent > 0)
				{
					FC.Debug.Log("TournamentResultsSlideout: Using promo sku: " + promoCombo.GetFullSku());
					SetPackageText(promoCombo._coinAmount, promoCombo._bonusPercent, promoCombo.GetFullSku());
					_iapData = promoInfo.GetIAPPackageData(promoIndex);
					return;
				}
			}
		}
		
		FC.Debug.Log("TournamentResultsSlideout: Checking coin store packages");
		var pi = PromoManager.GetCoinStorePromo();
		
		var packages = pi._iapPackageData;
		if (packages == null)
		{
			FC.Debug.LogError("TournamentResultsSlideout: null package data list");
			return;
		}
		
		// Sorted by base credits, largest first, so index order runs from biggest pack to
		// smallest.
		packages = packages.OrderByDescending(pd => pd.baseCreditAmount).ToArray();
		
		if (usdAmount > 0)
		{
			// There is no break, so each package priced strictly below the past purchase replaces
			// the one before. The one with the fewest base credits among them is kept; if none is
			// cheaper, _iapData keeps its earlier value.
			for (int i = 0; i < packages.Length; ++i)
			{
				if (packages[i] == null)
				{
					FC.Debug.LogError("TournamentResultsSlideout: null package data");
					continue;
				}
				if (packages[i].dollarPrice < usdAmount)
				{
					_iapData = packages[i];
				}
			}
		}
		else
		{
			FC.Debug.Log("TournamentResultsSlideout: no previous purchase data, using 3rd highest coin store package");
			// Needs at least three packages; index 2 is the third largest by base credits.
			_iapData = packages[2];
		}
		
		if (_iapData == null)
		{
			FC.Debug.Log("TournamentResultsSlideout: iapData is null!");
			return;
		}
		FC.Debug.Log("TournamentResultsSlideout: Using coin store sku: " + _iapData.sku);
		
		// percentBonus is multiplied by 100 before display, so 0.25 shows as +25% FREE, while a
		// promo's _bonusPercent is passed unscaled.
		SetPackageText(_iapData.finalCreditAmount, (float)_iapData.percentBonus * 100, _iapData.sku);
	}
	
	/// <summary>
	/// The bonus area shows only for a positive bonus; the button shows IapManager's price string
	/// for the sku.
	/// </summary>
	void SetPackageText(double coinAmount, float bonus, string sku)
	{
		_bonusArea.SetActive(bonus > 0);
		_coinPackAmountText.text = _spritePrefix + coinAmount.ToString("N0");
		_bonusText.text = string.Format("+{0}% FREE", bonus.ToString("N0"));
		_buyButtonText.text = IapManager.instance.GetPriceForSku(sku);
	}
	
	/// <summary>
	/// Registers the success and failure callbacks before starting the purchase, so the result
	/// comes back to this slideout.
	/// </summary>
	public void DoPurchase()
	{
		if(_iapData != null) {
			FC.Debug.Log("TournamentResultsSlideout: PurchaseIAPPackage: " + _iapData.sku);
			IapManager.instance.AddCallbacks(OnPurchaseSuccess, OnPurchaseFail);
			IapManager.instance.Purchase(_iapData, GetTrackingEvent());
		}
	}

	/// <summary>
	/// Unregisters first so these handlers run once per purchase. A missing or different sku goes
	/// to the failure path. Otherwise the coin count is taken from the package, the purchase is
	/// recorded, credits and VIP points are given, and the post-purchase screen is shown.
	/// </summary>
	void OnPurchaseSuccess(GenericStoreProduct product) {
		// This function gets called when the purchase has been verified
		IapManager.instance.RemoveCallbacks(OnPurchaseSuccess, OnPurchaseFail);
		var sku = product.productId;
		
		if (sku.IsEmpty() || sku != _iapData.sku) {
			var errorMessage = string.Format("TournamentResultsSlideout: purchased sku ({0}) doesn't match what we expected ({1}).", sku, _iapData.sku);
			FC.Debug.LogWarning(errorMessage);
			OnPurchaseFail(errorMessage);
		} else {
			// just in case, overwrite what the SDK gave us
			product.coins = _iapData.FinalCoinAmount();

			IapManager.instance.AddPurchasedSkuUnverified(product);

			var purchaseResult = GiveCreditsForPurchase(_iapData);

			UiManager.instance.ShowIAPPostPurchase(purchaseResult, false, null);
		}
	}

	/// <summary>
	/// Plays the coin sound for the current mode and adds the package's final coins. It shows the
	/// win amount when that display exists, then adds VIP points without a multiplier at server
	/// time and bundles the results.
	/// </summary>
	private PurchaseResult GiveCreditsForPurchase(IapPackageData package) {
		if (GameSettings.instance._isClassic) {
			SpewManager.instance.LoopCoinAudio(AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19);
		} else {
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));
		}

		double coinsAmount = package.FinalCoinAmount();
		Brain.instance._credits.AddCredits(coinsAmount, true, CreditBalanceModel.Giver.Other, GameSettings.instance._isClassic ? coinsAmount / 17d : 0, false);

		if (RegularWinMessages.instance != null) {
			RegularWinMessages.instance.ShowWinAmount((double)coinsAmount);
		}

		
		VipManagerModel.AddPointsResult vipPointsMultResult = Brain.instance._vipManagerModel.AddPointsNoMult(
			package.GetFinalVIPPointsAmount(),
			TrackingEventSub2.purchase,
			ServerTimeManager.instance.GetServerTimeUtcNow()
		);
		
		PurchaseResult pr = new PurchaseResult() {
			_vipPoints = vipPointsMultResult,
			_coinsAmount = coinsAmount,
			_package = package,
		};
		return pr;
	}

	void OnPurchaseFail(string msg) {
		IapManager.instance.RemoveCallbacks(OnPurchaseSuccess, OnPurchaseFail);
		FC.Debug.Log("PurchaseError");
		FC.Debug.Log(msg);
	}

	TrackingEvent GetTrackingEvent()
	{
		TrackingEvent eventModel = new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.tournament) {
			tournament = "tournament",
			interaction = "purchase",
			sku = _iapData.baseSku,
			usd = _iapData.dollarPrice,
			vip_exp_source = (ulong)_iapData.GetFinalVIPPointsAmount(),
			coin_source = (ulong)_iapData.baseCreditAmount,
			refer = "tournament slideout",
			mmpName = "IAP",
		};
		return eventModel;
	}

	/// <summary>
	/// Polls every frame until TournamentDataManager holds a final score and is not awaiting a
	/// response. Once the wait limit passes, it swaps the loading texts for _highRankText a single
	/// time and keeps polling.
	/// </summary>
	IEnumerator SetDataCor()
	{
		var startTime = DateTime.Now;
		bool changedText = false;
		while (TournamentDataManager.instance == null
		       || TournamentDataManager.instance._awaitingFinalResponse
		       || TournamentDataManager.instance._finalUserScore == null)
		{
			yield return 1;

			if (!changedText
			    && startTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < DateTime.Now)
			{
				_checkLaterText.gameObject.SetActive(false);
				_calculatingResultsText.gameObject.SetActive(false);
				_highRankText.SetActive(true);
				
				changedText = true;
			}
		}
		
		SetData(TournamentDataManager.instance._finalUserScore);

		Initialize();
	}

	void Hide()
	{
		// Slides the panel back down by its height. Only after the tween ends are the static score
		// cleared, the object destroyed and the results-on-screen flag lowered.
		DOTween.To(() => _slideoutRoot.anchoredPosition.y, (y) => _slideoutRoot.anchoredPosition = new Vector2(0, y), _slideoutRoot.sizeDelta.y, _slideAnimTime).SetEase(_easeType).OnComplete(() => {
				_data = null;
				Destroy(gameObject);
				TournamentDataManager._showingResults = false;
			} );
	}
	
	public void CloseButtonPressed()
	{
		Hide();
	}
	
	public void SeeResults()
	{
		TournamentDataManager.instance.ShowRankingScreen(_data.key, true, (int)_data.rank);
	}

	/// <summary>
	/// Waits until a score exists and the slide-in has finished, and stops if the object was
	/// destroyed meanwhile. It then picks the coin gift the same way the results window does. With
	/// a positive coinPrize and a claimable gift, it sends a coin spew to the balance, adds
	/// credits, completes the gift and shows the amount. Last, it removes the tournament from the
	/// checking list and sends tracking.
	/// </summary>
	IEnumerator ClaimRewardsCor()
	{
		FC.Debug.Log("TournamentResultsScreen.ClaimRewardsCor: start");
		
		while(_data == null || !_shown) {
			yield return 1;
		}
		
		// Unity's overloaded null check catches a destroyed component, for example after Hide
		// finished during the wait.
		if (this == null
		    || gameObject == null)
		{
			yield break;
		}
		
		FC.Debug.LogWarning("TournamentResultsScreen.ClaimRewardsCor: got data, claiming reward");
		
		if (string.IsNullOrEmpty(_data.gifts))
		{
			if (_data.giftList != null && _data.giftList.Count > 0)
			{
				for(int i = 0; i < _data.giftList.Count; ++i) {
					if (_data.giftList[i].prizeId == 1001) {
						_coinGift = _data.giftList[i];
					}
				}
			}
			else {
				FC.Debug.Log("TournamentResultsScreen: No gifts in list!");
			}
		}
		else
		{
			FreeGiftResponse response = _data.ParseGifts();
			_coinGift = response.freeGifts[0];
		}
		
		if (_coinGift != null)
		{
			if(_coinGift != null) {
				if (FreeGiftManager.instance.IsGiftClaimable(_coinGift, true)) {
					if(_data.coinPrize > 0) {
						var pile = SpewManager.instance._pile;
						var creditBalance = CreditBalance.instanceTotalCredits;
						// Coins fly to the balance's coin target, or to the balance itself when no
						// target is set.
						var target = creditBalance._coinTarget != null ? creditBalance._coinTarget.position : creditBalance.transform.position;
						
						pile.SetTarget(target);
						pile.EmitTop(1, 0.2f);
						
						Brain.instance._credits.AddCredits((ulong)_coinGift.quantity, true, CreditBalanceModel.Giver.Other, 0, true);
	                  
						_coinGift.ClaimGiftComplete(true, true);

						if (RegularWinMessages.instance != null) {
							RegularWinMessages.instance.ShowWinAmount((double)_coinGift.quantity);
						}
					}
				}
				else {
					FC.Debug.LogError("GIFTS ARE NOT CLAIMABLE!");
				}
			}
		}

		TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);
	
		SendTracking();
	}

	void SendTracking()
	{
		if(_data == null) {
			return;
		}

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.tournament){
            tournament = TournamentDataManager.GetTournamentTypeForKey(_data.key),
			tournament_key = _data.key,
			coin_source = _data.coinPrize,
			exp_source = _data.xpPrize,
			tournament_rank = (ulong)_data.rank,
			machine = _data.machine,
			tournament_score = (ulong)_data.score,
		});
	}}
