/*
 * Runs a review prompt. The player picks a star rating. Submitting grants a coin gift at most once
 * per build, then opens either a store-review panel (rating above 4) or a feedback panel.
 * ShouldShowPopUpReviewScreen decides whether the pop-up may appear, using tuning data, the
 * player's level and the persisted log. Submitting and closing write the review time, build, score
 * and back-off interval to DataPersister's data and log, which that check reads. Choosing store
 * review opens the native Play Store page and hides the window when the app returns from pause.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Prime31;

public class ReviewScreen : FullScreenWindow {
	/// <summary>
	/// Assigned in Start; while it is non-null, ShouldShowPopUpReviewScreen returns false.
	/// </summary>
	public static ReviewScreen instance;
	
	public Transform _starRatingScreen;
	public Transform _feedbackScreen;
	public Transform _appStoreReviewScreen;

	/// <summary>
	/// Stars are drawn in one of two ways: if _starOnImages has the same length as _starImages, its
	/// objects are toggled on and off; otherwise the _starImages are tinted with the two colors
	/// below.
	/// </summary>
	public Image[] _starImages;
	public GameObject[] _starOnImages;
	public Color _inactiveStarColorColor;
	public Color _activeStarColor;
	public GameObject _submitButtonActive;
	public GameObject _submutButtonInactive;

	public Transform _coinSpewTransform;
	public TextBoxProxy _coinValueText;
	
	double _giftAmount;
	bool _reviewing;
	bool _anyButtonPressed;

	/// <summary>
	/// -1 means no star chosen yet. StarClick stores the number of lit stars, and only a value
	/// above 4 routes a submit to the store panel.
	/// </summary>
	int _currentStarRating = -1;

	/// <summary>
	/// When true, BeforeClose treats closing without a review for this build as "later" and
	/// lengthens the wait before the next pop-up.
	/// </summary>
	public static bool _popUpReview;
	public static bool _finished;
	
	
	/// <summary>
	/// The checks run in order. rateAppVersion 0 disables the pop-up and 1 excludes payers; a
	/// minimum level and a positive coin reward are required. Then the current build must be
	/// neither reviewed nor stopped, and either no time is recorded yet or currentReviewAppInterval
	/// days have passed since the last one.
	/// </summary>
	public static bool ShouldShowPopUpReviewScreen() {
		if(TuningDataManager._data == null || TuningDataManager._data.rateAppVersion == 0 || instance != null) {
			return false;
		}
		
		if(TuningDataManager._data.rateAppVersion == 1 && Brain.instance.IsPayer()) {
			return false;
		}
		
		if(TuningDataManager._data.incentReviewMinLevel <= 0 ||
			(int)DataPersister.instance._data.xpLevel < TuningDataManager._data.incentReviewMinLevel) {
			return false;
		}
		
		// Only show if we're doing incentivized promotion
		if(TuningDataManager._data.incentReviewCoinAmount <= 0) {
			return false;
		}

		PersistedDataLog pl = DataPersister.instance._log;
		PersistedData pd = DataPersister.instance._data;

		if(pd.lastReviewAppVersion < AppVersion.buildDateInt && pl.stopPopUpReviewThisVersion < AppVersion.buildDateInt) {
			// The last time is stored from UtcNow, so it is converted to local time before being
			// compared with DateTime.Now. With interval 7 and a last time of Monday noon, the
			// check passes after the next Monday noon.
			System.DateTime nextCheck = pl.lastReviewAppTime.ToLocalTime().AddDays(pl.currentReviewAppInterval);
			// MinValue means no submit or close has ever been recorded, so the first eligible
			// check always shows.
			if(pl.lastReviewAppTime == System.DateTime.MinValue ||
				nextCheck < System.DateTime.Now) {
				return true;
			}
		}
		
		return false;
	}
	
	public override void Start() {
		instance = this;

		_reviewing = false;
		_anyButtonPressed = false;

		_starRatingScreen.gameObject.SetActive(true);

		// "N0" inserts digit grouping with no decimals, so 2500 shows as "2,500 coins" under an
		// English culture.
		_giftAmount = TuningDataManager._data.incentReviewCoinAmount;
		_coinValueText.text = _giftAmount.ToString("N0") + " coins";

		base.Start();
		DoneLoading();
	}
	
	protected override bool Advance() {
		return false;
	}

	/// <summary>
	/// Swaps the star panel for the next panel, pays the gift if this build has not been reviewed
	/// yet, then records the review and sends the rating to tracking.
	/// </summary>
	public void SubmitReviewButtonPressed() {
		if(_currentStarRating > 4) {
			ShowRateWindow();
		} else {
			ShowFeedbackWindow();
		}
		PersistedDataLog pl = DataPersister.instance._log;
		PersistedData pd = DataPersister.instance._data;

		// This is checked before lastReviewAppVersion is overwritten below, so coins are paid at
		// most once per build; moving that assignment above this check would skip the payment.
		if(pd.lastReviewAppVersion != AppVersion.buildDateInt) {
			// The coins are both animated out from _coinSpewTransform and added to the credit
			// balance.
			SpewManager.instance.SpewFakeCoins(_giftAmount, 0.25f,
				_coinSpewTransform, Vector3.zero,
				CreditBalance.instanceTotalCredits, 0.3f, false);
			Brain.instance._credits.AddCredits(_giftAmount, false,
				CreditBalanceModel.Giver.SlotMachineWin);
		}

		pl.lastReviewAppTime = System.DateTime.UtcNow;
		pd.lastReviewAppVersion = AppVersion.buildDateInt;
		// Resets the wait to two days. BeforeClose will not lengthen it, because
		// lastReviewAppVersion now equals the current build.
		pl.currentReviewAppInterval = 2;
		pd.lastReviewScore = _currentStarRating;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.review) {
			dialog = "rate_inital", interaction = "rate", value_add = (ulong) _currentStarRating, coin_source= (ulong) _giftAmount}, true);
	}
	
	/// <summary>
	/// Sets both flags, so Close is ignored from now on while Later still works. It then registers
	/// BackFromPause so the window hides when the player returns from the store.
	/// </summary>
	public void ReviewButtonPressed() {
		_anyButtonPressed = true;
		_reviewing = true;
		BrainForPausing.instance.AddBackFromPauseCallback(BackFromPause);

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.review) {
			dialog = "rate_store", interaction = "rate" }, true);

		FC.Debug.Log("ReviewScreen: Review button pressed");
		DoNativeRateAppFlow();
	}
	
	/// <summary>
	/// Static, so the store page can be opened without this window.
	/// </summary>
	public static void DoNativeRateAppFlow() {
		bool useHttps = false;
		EtceteraAndroid.openReviewPageInPlayStore(useHttps);
	}
	
	/// <summary>
	/// Unregisters itself first, so it runs once per store visit.
	/// </summary>
	void BackFromPause() {
		BrainForPausing.instance.RemoveBackFromPauseCallback(BackFromPause);
		FC.Debug.Log("ReviewScreen: Back from pause");
		Hide();
		_reviewing = false;
	}
	
	/// <summary>
	/// Ignored once Review or Later has been pressed.
	/// </summary>
	void CloseButtonPressed() {
		if(_anyButtonPressed) { return; }
		FC.Debug.Log("ReviewScreen: Close button pressed");
		Hide();
	}
	
	/// <summary>
	/// Handles the back-off for pop-ups closed without a review this build. A first close raises
	/// the interval from 0 or 2 to 7 days. A close while it is already 7 sets
	/// stopPopUpReviewThisVersion to the build, which blocks the gate until the build changes; the
	/// 7-day interval still applies after that. _finished is set on every close.
	/// </summary>
	protected override void BeforeClose() {
		PersistedDataLog pl = DataPersister.instance._log;
		PersistedData pd = DataPersister.instance._data;

		_finished = true;

		if(_popUpReview && pd.lastReviewAppVersion < AppVersion.buildDateInt) {
			pl.lastReviewAppTime = System.DateTime.UtcNow;
			
			if(pl.currentReviewAppInterval < 7) {
				pl.currentReviewAppInterval = 7;
				FC.Debug.Log("ReviewScreen: New interval: 7");
			} else if(pl.currentReviewAppInterval == 7) {
				// After 2nd time around, stop showing this every X amount of days,
				// until next *version* (or 7 days, whichever is later).
				pl.stopPopUpReviewThisVersion = AppVersion.buildDateInt;
				FC.Debug.Log("ReviewScreen: New interval: NEXT VERSION (or 7 days, whichever is later)");
			}

			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.review) {
					dialog = "rate_inital", interaction = "later" }, true);

			// Cleared, so later closes skip the back-off unless the flag is set again.
			_popUpReview = false;
		}

		// Also removes the callback here, in case the window closes without a return from pause.
		BrainForPausing.instance.RemoveBackFromPauseCallback(BackFromPause);
		
		base.BeforeClose();
	}
	
	/// <summary>
	/// Ignored after another button press, unless a store review is in progress.
	/// </summary>
	public void LaterButtonPressed() {
		if(_anyButtonPressed && !_reviewing) { return; }
		_anyButtonPressed = true;

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.review) {
			dialog = "rate_store", interaction = "later" }, true);

		Hide();
	}
	

	/// <summary>
	/// The panel starts at scale zero and grows to full size over 0.5 seconds with DOTween;
	/// ShowRateWindow does the same for the store panel.
	/// </summary>
	void ShowFeedbackWindow() {
		_starRatingScreen.gameObject.SetActive(false);
		_feedbackScreen.localScale = new Vector3(0,0,0);
		_feedbackScreen.gameObject.SetActive(true);
		_feedbackScreen.DOScale(new Vector3(1,1,1), 0.5f);
	}

	void ShowRateWindow() {
		_starRatingScreen.gameObject.SetActive(false);
		_appStoreReviewScreen.localScale = new Vector3(0,0,0);
		_appStoreReviewScreen.gameObject.SetActive(true);
		_appStoreReviewScreen.DOScale(new Vector3(1,1,1),0.5f);
	}
	
	public void FeedbackButtonPressed() {
		OptionsScreen.SendFeedback( null, "Review Screen Feedback" );
		Hide();
	}
	
	/// <summary>
	/// star is the number of stars to light and is expected to be between 0 and the star count. For
	/// example, star 3 with five stars lights indices 0 to 2 and turns off 3 and 4.
	/// </summary>
	public void StarClick(int star) {
		_currentStarRating = star;

		if(_starOnImages != null && _starOnImages.Length == _starImages.Length) {
			for(int ind = 0; ind < _currentStarRating; ind++) {
				_starOnImages[ind].SetActive(true);
			}
			for(int ind = _currentStarRating, c = _starOnImages.Length; ind < c; ind++) {
				_starOnImages[ind].SetActive(false);
			}
		} else {
			for(int ind = 0; ind < _currentStarRating; ind++) {
				_starImages[ind].color = _activeStarColor;
			}
			
			for(int ind = _currentStarRating, c = _starImages.Length; ind < c; ind++) {
				_starImages[ind].color = _inactiveStarColorColor;
			}
		}
		// The first click swaps in the active submit button; later clicks find it already active
		// and skip this.
		if( !_submitButtonActive.activeInHierarchy ) {
			_submitButtonActive.SetActive( true );
			_submutButtonInactive.SetActive( false );
		}
	}
}
