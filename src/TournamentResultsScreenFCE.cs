/*
 * Shows a player's tournament result in a window (rank, score, coin prize, theme icon and avatar),
 * then pays out the coin gift when the player continues. Once the window is on screen, SetDataCor
 * waits 1.5 seconds. It then uses a score already handed over through SetData, or it polls
 * TournamentDataManager until the final score arrives, counting down and unlocking the close
 * button on timeout. Initialize fills the results section, and ClaimRewards credits the gift
 * before asking the window to hide. The score lives in a static field, so SetData may be called
 * before the window is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;




public class TournamentResultsScreenFCE : WindowV2
{
	/// <summary>
	/// Set in OnBeforeShow, so it refers to the most recently shown window.
	/// </summary>
	public static TournamentResultsScreenFCE instance = null;


	public RawImage _fbImage;
	public TextBoxProxy _playerName;
	public TextBoxProxy _coinWinnings;
	public TextBoxProxy _coinWinningsDescription;
	public TextBoxProxy _pointsText;
	public TextBoxProxy _trophies;
	public string _pointsTextPrefix;
	public TextBoxProxy _rankText;
	public TextBoxProxy _debugText;
	public TreasurePrizeAnimator _coinAnimator;
	public TreasurePrizeAnimator _expAnimator;
	public GameObject _calculatingResultsText;
	public GameObject _highRankText;
	public GameObject _checkLaterText;
	public Transform _coinTransform;
	public Transform _xpTransform;
	public GameObject _dataLoadedSection;
	public GameObject _dataLoadingSection;

	public TextBoxProxy _continueButtonText;
	public TextBoxProxy _rankingButtonText;

	public GameObject _closeButton;
	public bool _useInternalThemeIcon;
	public RawImage _themeImage;
	public TextBoxProxy _themeName;

	public Image _guestImage;

	/// <summary>
	/// Static, so a score given to SetData on any instance is read by every instance; nothing here
	/// clears it when the window hides.
	/// </summary>
	static TournamentUserScore _data = null;

	public bool _coinsSpewing = false;
	public bool _xpSpewing = false;

	/// <summary>
	/// Stops a second tap from starting another claim; it is re-armed on each show and when a claim
	/// finds no data.
	/// </summary>
	bool _buttonsActive;
	FreeGifts _coinGift;

	/// <summary>
	/// Starts false on each show so the window can't close while results load; Initialize and the
	/// timeout in SetDataCor set it to true.
	/// </summary>
	bool _canHide;
	public CanvasGroup _dataLoadingCg;
	public CanvasGroup _waitingForResults;
	public TextBoxProxy _waitingForResultsText;

	/// <summary>
	/// Hiding needs both this window's own flag and the base class's permission.
	/// </summary>
	protected override bool CanHide()
	{
		return _canHide && base.CanHide();
	}
	
	protected override void OnBeforeShow()
	{
		instance = this;
		_canHide = false;
		_debugText.gameObject.SetActive(false);
		_dataLoadedSection.gameObject.SetActive(false);
		_dataLoadingSection.gameObject.SetActive(true);
		if (_closeButton != null)
		{
			_closeButton.gameObject.SetActive(false);
		}
		_buttonsActive = true;
		_waitingForResults.alpha = 0;
	}

	/// <summary>
	/// Raises the results-on-screen flag for TournamentDataManager (OnBeforeHide lowers it), then
	/// starts loading or waiting for data.
	/// </summary>
	protected override void OnAfterShow()
	{
		TournamentDataManager._showingResults = true;
		StartCoroutine(SetDataCor());
	}

	public void SetData(TournamentUserScore data) {
		_data = data;
	}

	/// <summary>
	/// Hiding is allowed first, even when _data is null, so the player is not stuck on the window.
	/// A non-final score only reveals the close button and the check-later message; a final one
	/// slides the results in and fills each field.
	/// </summary>
	public void Initialize()
	{
		_canHide = true;
		if (_data == null)
		{
			FC.Debug.LogError("BIG PROBLEM! DATA IS NULL!");
			return;
		}

		if (!_data.final)
		{
			if (_closeButton != null)
			{
				_closeButton.gameObject.SetActive(true);
			}
			if (_checkLaterText != null)
			{
				_checkLaterText.gameObject.SetActive(true);
				_calculatingResultsText.gameObject.SetActive(false);
			}
		}
		else
		{
			if (_closeButton != null)
			{
				_closeButton.gameObject.SetActive(false);
			}
			
			// The results section starts 500 units below its resting spot and rises to y 0 over
			// 0.3 s, starting 0.15 s after the loading overlay begins fading out.
			var rt = _dataLoadedSection.GetComponent<RectTransform>();
			rt.anchoredPosition = new Vector2(0, -500);
			DOTweenModuleUI.DOFade(_dataLoadingCg, 0, 0.3f);
			DOTweenModuleUI.DOAnchorPosY(rt, 0, 0.3f).SetDelay(0.15f);
			_dataLoadedSection.gameObject.SetActive(true);
			
			SetThemeIcon();
			
			_coinWinnings.text = _data.coinPrize.ToString("N0");
			
			if (_coinWinningsDescription != null)
			{
				_coinWinningsDescription.text = (_data.coinPrize > 0 ? "COINS WON!" : "NO COINS WON");
			}
			
			// With neither coins nor XP won there is nothing to collect, so the buttons get other
			// labels.
			if (_data.coinPrize == 0 && _data.xpPrize == 0)
			{
				_continueButtonText.text = "Close Dialog";
				_rankingButtonText.text = "See Results";
			}
			
			if (_trophies != null)
			{
				_trophies.text = _data.trophies.ToString("N0");
				// A zero or negative trophy count hides the label.
				if (_data.trophies <= 0)
					_trophies.gameObject.SetActive(false);
			}
			
			// The guest name is the default; it is replaced by the stored first name when a
			// Facebook id exists.
			_playerName.text = TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid);
			
			if (_pointsText != null)
			{
				_pointsText.text = _data.score.ToString("N0");
			}
			
			// rank is zero based: rank 0 displays as #1, rank 14 as #15.
			_rankText.text = string.Format("#{0}", (_data.rank + 1));
			
			var fbId = DataPersister.instance._FacebookUserId;
			if (!string.IsNullOrEmpty(fbId))
			{
				_guestImage.gameObject.SetActive(false);
				_fbImage.gameObject.SetActive(true);
				
				// Reuses the downloader already on the image, or adds one on first use and links
				// it to this RawImage.
				var fcqsd = _fbImage.GetComponent<FCQuadSpriteDownload>();
				if (fcqsd == null) {
					fcqsd = _fbImage.gameObject.AddComponent<FCQuadSpriteDownload>();
					fcqsd._image = _fbImage;
				}
				
				fcqsd.DownloadAndReplaceExternalTextureCacheToMemory(SocialNetworkFacebook.GetFacebookPicFilename(fbId));
				
				_playerName.text = DataPersister.instance._FirstName;
			}
			else
			{
				// The guest avatar is looked up from the score's guid; the image is hidden when no
				// sprite is found.
				_guestImage.sprite = TournamentDataManager.instance.GetGuestSprite(_data.guid);
				_guestImage.gameObject.SetActive(_guestImage.sprite != null);
				_fbImage.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// With _useInternalThemeIcon, the icon is loaded locally, and the machine id text appears
	/// whenever there is no icon or no image slot. Otherwise the icon is downloaded, and the name
	/// comes from displayName or the theme lookup. The download branch uses _themeImage and
	/// _themeName without null checks, so both must be assigned for it.
	/// </summary>
	void SetThemeIcon() 
	{
		if (_useInternalThemeIcon)
		{
			bool useTextMesh = false;
			bool hasIcon = false;
			var iconSprite = ResourcesHelper.LoadUnlockTitle(_data.machine);
			if (iconSprite != null)
			{
				hasIcon = true;
			}
			else
			{
				useTextMesh = true;
				hasIcon = false;
			}
			if (_themeImage != null)
			{
				// only show if has icon
				if (hasIcon)
				{
					_themeImage.texture = iconSprite.texture;
					_themeImage.color = Color.white;
				}
				else
				{
					_themeImage.color = new Color(0,0,0,0);
				}
			}
			else 
			{
				useTextMesh = true;
			}
			
			if (_themeName != null) 
			{
				// always show if has name, unless we have an image
				if (useTextMesh)
				{
					_themeName.gameObject.SetActive(true);
					_themeName.text = _data.machine;
				}
				else
				{
					_themeName.gameObject.SetActive(false);
					_themeName.text = string.Empty;
				}
			}
		}
		else
		{
			var rif = _themeImage.GetComponent<FCQuadSpriteDownload>();
			if (rif == null) {
				rif = _themeImage.gameObject.AddComponent<FCQuadSpriteDownload>();
				rif._image = _themeImage;
			}
			
			if(!string.IsNullOrEmpty(_data.machine)) {
				rif.DownloadAndReplaceInternalTextureCacheToDisk(
					TournamentDataManagerModel.IconFilenameForTheme(_data.machine),
					DownloadRequestSource.TournamentsResults
				);
				
				// An empty displayName falls back to the name looked up from the machine id.
				_themeName.text = (string.IsNullOrEmpty(_data.displayName) ? SlotMachineThemeConfig.GetThemeNameFromId(_data.machine) : _data.displayName);
			}
			else {
				FC.Debug.LogError("TournamentResultsScreenFCE Error: _data.machine is null");
			}
			
		}
	}

	/// <summary>
	/// The 1.5 s pause comes first. If SetData was already called, the data is used at once.
	/// Otherwise a countdown shows, and the loop polls every frame until TournamentDataManager
	/// exists, is not awaiting its final response and holds a final score; that score is then
	/// stored and shown.
	/// </summary>
	IEnumerator SetDataCor()
	{
		yield return new WaitForSeconds(1.5f);

		if (_data != null)
		{
			Initialize();
			yield break;
		}

		_waitingForResultsText.text = TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA + "s";
		DOTweenModuleUI.DOFade(_waitingForResults, 1, 0.3f);
		
		var waitStartTime = DateTime.Now;
		bool changedText = false;
		while (TournamentDataManager.instance == null
		       || TournamentDataManager.instance._awaitingFinalResponse
		       || TournamentDataManager.instance._finalUserScore == null)
		{
			yield return 1;

			if (_waitingForResultsText != null)
			{
				// Remaining whole seconds: with a 10 second wait and 3.7 s elapsed, (int)3.7 is 3
				// and the label reads 7s; once the value drops below zero the label stops
				// changing.
				var time = TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA - (int)(DateTime.Now - waitStartTime).TotalSeconds;	
				if (time >= 0)
				{
					_waitingForResultsText.text = time + "s";
				}
			}
			
			// Runs once, after the wait has passed: the player may now close the window, but
			// polling goes on until the data arrives.
			if (!changedText
			    && waitStartTime.AddSeconds(TournamentDataManager.NUM_SECONDS_WAIT_FOR_DATA) < DateTime.Now)
			{
				if (_checkLaterText != null)
				{
					_checkLaterText.gameObject.SetActive(false);
					_calculatingResultsText.gameObject.SetActive(false);
					_checkLaterText.SetActive(true);
				}

				_canHide = true;
				
				changedText = true;
				
				if (_closeButton != null)
				{
					_closeButton.gameObject.SetActive(true);
				}
			}
		}

		SetData(TournamentDataManager.instance._finalUserScore);

		Initialize();
	}
	
	/// <summary>
	/// Handler for the collect button; only the first call after each arming starts a claim.
	/// </summary>
	public void ClaimRewards()
	{
		if (_buttonsActive)
		{
			_buttonsActive = false;
			StartCoroutine(ClaimRewardsCor());
		}
	}

	/// <summary>
	/// Drops the tournament from the manager's checking list, picks the coin gift and credits it,
	/// then asks the window to hide. A non-empty gifts string takes precedence over giftList, and
	/// its first parsed gift is used. In giftList, the last entry with prizeId 1001 is kept, since
	/// the loop does not stop at a match. Credits are added only for a positive coinPrize, but a
	/// claimable gift is marked complete either way.
	/// </summary>
	IEnumerator ClaimRewardsCor()
	{
		FC.Debug.Log("TournamentResultsScreen.ClaimRewardsCor: start");
		
		if(_data == null) {
			FC.Debug.LogWarning("TournamentResultsScreen.ClaimRewardsCor: error, _data is null");
			_buttonsActive = true;
			yield break;
		}
		
		TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, _data.final);
		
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
			if(FreeGiftManager.instance.IsGiftClaimable(_coinGift, true)) {
				if(_data.coinPrize > 0) {
					Brain.instance._credits.AddCredits((ulong)_coinGift.quantity, true, CreditBalanceModel.Giver.Other, 0, false);
				}
				
				_coinGift.ClaimGiftComplete(true, true);
			}
			else {
				FC.Debug.LogError("GIFTS ARE NOT CLAIMABLE!");
			}
		}
		
		TryHide(false);
	}

	/// <summary>
	/// Reports the shown result's key, tournament type, prizes, rank, machine and score; rank and
	/// score are cast to ulong.
	/// </summary>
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
	}

	/// <summary>
	/// Opens the ranking for this tournament at the player's rank; needs _data to be set.
	/// </summary>
	public void ShowRankingScreen()
	{
		TournamentDataManager.instance.ShowRankingScreen(_data.key, true, (int)_data.rank);
	}

	/// <summary>
	/// Sends tracking, lowers the results-on-screen flag and, if auto-spin is on, resumes spinning.
	/// </summary>
	protected override void OnBeforeHide()
	{
		if (_data != null)
		{
			SendTracking();
		}
		TournamentDataManager._showingResults = false;

		if (SlotMachine.instance._isAutoSpinning)
		{
			// Started on SlotMachine.instance, so the coroutine's lifetime follows the slot
			// machine, not this window.
			SlotMachine.instance.StartCoroutine(SpinAgain());
		}
	}

	/// <summary>
	/// After a 0.25 s pause, asks for a spin every 0.25 s while auto-spin stays on and the machine
	/// is idle. It ends as soon as the state leaves IDLE or auto-spin stops.
	/// </summary>
	static IEnumerator SpinAgain()
	{
		yield return new WaitForSeconds(0.25f);
		
		while(SlotMachine.instance._isAutoSpinning && SlotMachine.instance._state == SlotBaseGame.SpinState.IDLE)
		{
			SlotMachine.instance.TrySpinAgain();
			yield return new WaitForSeconds(0.25f);
		}
	}
}
