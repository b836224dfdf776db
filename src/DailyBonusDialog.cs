/*
 * Plays the daily login bonus as a timed three-phase coroutine. First the gift box shows base
 * coins × day multiplier = total, and the total flies into the coin bank. Next a row of day
 * circles marks the days done and previews the next multiplier. Last the gift closes and flies to
 * the bottom bar. SetData must run before the window is shown, because Animate reads the day
 * count, totals, coin bank target and root canvas it stores. Hiding is blocked through CanHide
 * until Animate sets _done at its very end.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class DailyBonusDialog : WindowV2
{
  /// <summary>
  /// Set in Awake, so it refers to the most recently created dialog.
  /// </summary>
  public static DailyBonusDialog instance;

  [Header("Sounds")]
  public FCSoundClip _soundIntro;
  public FCSoundClip _soundGiftFall;
  public FCSoundClip _soundGiftOpen;
  public FCSoundClip _soundGiftPrizePop;
  public FCSoundClip _soundGiftTotalPop;
  public FCSoundClip _soundFadeOut;
  public FCSoundClip _soundTotalCoinsMove;
  public FCSoundClip _soundProgressionBarAppear;
  public FCSoundClip _soundProgressionBarCurrentDay;
  public FCSoundClip _soundProgressionBarNextDay;
  public FCSoundClip _soundCoinsFillGift;
  public FCSoundClip _soundMultiplierFillGift;
  public FCSoundClip _soundGiftClose;
  public FCSoundClip _soundGiftMoveToBar;
  public FCSoundClip _soundGiftHitBar;
  public FCSoundClip _soundCoinHit;

  [Header("Phase 1 Objects")]
  public CanvasGroup _title; //Make Us Feel Special
  public TextBoxProxy _coinBank; //Coins that are loaded into the Coin bank
  public GameObject _giftBox; //Gift Box that pops out
  public RectTransform _giftBoxFallEndPos; //End of the gift box falling but start of the text going out
  public RectTransform _giftBoxBaseCoinsHolder;
  public TextBoxProxy _giftBoxBaseCoins; //Base number of coins
  public TextBoxProxy _giftBoxMultiplySymbol;
  public TextBoxProxy _giftBoxMultiplier; //Multiplier number
  public TextBoxProxy _giftBoxEqualsSymbol;
  public TextBoxProxy _giftBoxTotalCoins;
  public CanvasGroup _giftBoxTotalCoinsCg; //Number of coins you get for logging in, reveals last

  [Header("Phase 1 Timings")]
  public float _startDelay;
  public float _moveOutOfBoxDelay; //After gift box slides down to centre how long is the delay before the number pops out
  public float _scaleUpOutOfBoxTime; //How quick the base coins number scales up and slides out
  public float _scaleUpOutOfBoxStartScale;
  public AnimationCurve _scaleUpOutOfBoxCurve;
  public float _moveOutOfBoxTime; //How quick the base coins number slides out
  public float _moveOutOfBoxTimeInterval; //Interval for Multiply, Multiplier, and Equals to waterfall into place
  public float _totalCoinsScaleUpTime;
  public float _cleanupDelay;
  public float _cleanupScaleDownTime; //All numbers scale down to vanish
  public float _cleanupScaleDownInterval;
  public float _titleFadeTime;
  public float _cleanupTotalCoinsMoveDelay; //Small 100% dramatic delay after the numbers disppear
  public float _cleanupTotalCoinsMoveTime; //Time to fly toward the credits balance
  public float _cleanupTotalCoinsScaleDown; //Shrink total winnings before disappearing to go toward the balance
  public Ease _cleanupTotalCoinsMoveEase;
  public float _cleanupTotalCoinsFadeDelay; //Start fading total coins before reaching balance
  public float _cleanupTotalCoinsFadeTime; //How quick it will fade
  public float _coinsHittingBankScaleUp;
  public float _coinsHittingBankScaleDelay;
  public float _coinsHittingBankScaleTime;
  public AnimationCurve _coinsHittingBankScaleCurve;

  /// <summary>
  /// Indexed directly by the day count in SetData, and by position when the progression circles are
  /// labelled. Day index 2 gives 4x.
  /// </summary>
  public static int[] _dayToMultplier = new int[] { 2, 3, 4, 5, 6, 7, 8 };

  [Header("Phase 2 Objects")]
  public CanvasGroup _dayProgression;
  public DailyBonusProgressionDay[] _progressionDays;

  [Header("Phase 2 Timings")]
  public float _phase2StartDelay; //When to start moving the loading bar up, also fade up the daily bonus letters
  public float _progressionStartScale; //Scale that it will grow from
  public float _progressionScaleUpTime;
  public AnimationCurve _progressionScaleUpCurve;
  public float _progressionFadeInTime;
  public float _progressionCompleteDayDelay; //Scale up to show that the current day is complete
  public float _progressionCompleteDayScaleUp;
  public float _progressionCompleteDayScaleUpTime;
  public AnimationCurve _progressionCompleteDayScaleUpCurve;
  public float _progressionCompleteDayChangeArtDelay;
  public float _progressionCompleteDayChangeArtTime;
  public float _progressionNextDayDelay; //Scale up, show multiplier of current day
  public float _progressionNextDayScaleUp;
  public float _progressionNextDayScaleUpTime;
  public AnimationCurve _progressionNextDayScaleUpCurve;
  public float _progressionMultiplierMoveToGiftDelay; //Multiplier is moved to the gift, has a delay because the multiplier's scale grows
  public float _progressionMultiplierMoveToGiftScaleUp;
  public float _progressionMultiplierMoveToGiftTime;
  public TextBoxProxy _multiplierInGiftBox;
  public AnimationCurve _progressionMultiplierMoveToGiftScaleUpCurve;

  [Header("Phase 3 Objects")]
  public SkeletonAnimation _giftBack;
  public SkeletonAnimation _giftFront;
  public Transform _coinExplosionSource;
  public Transform _coinExplosionTarget;
  public DailyGiftAndMultiplier _giftBoxInLobby;
  public GameObject[] _giftHitDecor;

  [Header("Phase 3 Timings")]
  public float _progressionFadeOutDelay;
  public float _progressionFadeOutTime;
  public float _progressionCoinSpewDelay;
  public float _progressionGiftShakeDelay;
  public float _progressionCoinSpewTime;
  public float _progressionGiftMoveDelay;
  public float _progressionGiftScreenFadeTime;
  public float _progressionGiftMoveTime;
  public AnimationCurve _progressionGiftMoveEase;
  public float _progressionGiftScaleTime;
  public float _progressionGiftMoveFinalScale;
  public AnimationCurve _progressionGiftMoveFinalScaleCurve;

  /// <summary>
  /// Holds zero until SetData computes the rounded base times the multiplier.
  /// </summary>
  public double TotalBonus
  {
    get { return _totalCoins; }
  }

  private double _baseCoins;
  private int _days;
  private int _multiplier;
  private double _totalCoins;
  private double _currentCoins;
  private DailyGiftAndMultiplier _bottomBarGiftTarget;
  /// <summary>
  /// Gate read by CanHide; false from Awake until the last step of Animate.
  /// </summary>
  private bool _done;

  private Canvas _rootCanvas;

  /// <summary>
  /// Puts every phase 1 element into its hidden start state (scale 0 with z kept at 1, alpha 0) so
  /// the tweens in Animate grow or fade them in from nothing.
  /// </summary>
  private void Awake()
  {
    instance = this;
    _done = false;

    _giftBox.SetActive(false);
    _giftBoxBaseCoinsHolder.localScale = new Vector3(0, 0, 1);
    _giftBoxMultiplySymbol.color = new Color(1, 1, 1, 0);
    _giftBoxEqualsSymbol.color = new Color(1, 1, 1, 0);
    _giftBoxMultiplier.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 1);
    _giftBoxTotalCoinsCg.alpha = 0;
    _giftBoxTotalCoins.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 1);

    _dayProgression.gameObject.SetActive(false);
    _giftBoxInLobby.gameObject.SetActive(false);
  }

  public void SetData(double baseCoins, int days, double coinBank, DailyGiftAndMultiplier bottomBarGiftTarget)
  {
    // Every derived value below depends on this count, and Animate uses it again to pick which
    // progression circles are complete, current and next.
    _days = days;
    // The count is used as the index without subtracting one. For example, days = 2 gives 4.
    _multiplier = _dayToMultplier[_days]; //0 index array, days count starts at 1 though
    _baseCoins = baseCoins;
    // The base is rounded before multiplying. For example, base 1234.6 with days = 2 gives 1235 ×
    // 4 = 4940.
    _totalCoins = Math.Round(_baseCoins) * _multiplier;
    _currentCoins = coinBank;
    _bottomBarGiftTarget = bottomBarGiftTarget;

    //Get canvas to reset it later
    _rootCanvas = _root.GetComponent<Canvas>();

    //Update coins values
    _giftBoxBaseCoins.text = _baseCoins.ToString("N0");
    _giftBoxMultiplier.text = _multiplier.ToString("N0") + "x";
    _giftBoxTotalCoins.text = _totalCoins.ToString("N0");
    _coinBank.text = _currentCoins.ToString("N0");

    //Show up top for the coin bank if that was visible when we open
    if (CreditBalance.instanceTotalCredits != null)
    {
      // When the top bar credit balance exists, the dialog's own bank text is hidden and _coinBank
      // is repointed to the top bar text box. The flying total and CoinsHitBank then target and
      // update that box instead. The top bar canvas sorting is set against this dialog's canvas
      // and is restored just before the dialog hides.
      _coinBank.gameObject.SetActive(false);
      _coinBank = CreditBalance.instanceTotalCredits._textBox;
      LobbyTopBar.instance.SetCreditsCanvasSorting(_rootCanvas);
    }

    ZENLANIX.Debug.Log("DailyBonus.SetData: days=" + _days + ", " + _baseCoins.ToString("N0") + " x " + _multiplier + " = " + _totalCoins.ToString("N0"));
  }

  /// <summary>
  /// Starts the animation only after the window has finished showing, so the sequence begins on a
  /// visible dialog.
  /// </summary>
  protected override void OnAfterShow()
  {
    base.OnAfterShow();
    StartCoroutine(Animate());
  }

  /// <summary>
  /// Runs the whole sequence with WaitForSeconds pauses between tween launches. The tweens
  /// themselves run in parallel with these pauses, so each delay is measured from the previous
  /// launch and not from the end of a tween.
  /// </summary>
  private IEnumerator Animate()
  {
    if (AudioPlayer.instance != null)
      AudioPlayer.instance.FadeMusicWithLowPassFiler();

    PlaySound(_soundIntro);

    yield return new WaitForSeconds(_startDelay);

    _giftBox.SetActive(true);

    PlaySound(_soundGiftFall);

    yield return new WaitForSeconds(_moveOutOfBoxDelay);

    // End positions are read from the layout before both numbers are moved to the gift's fall end
    // point, so they can fly back out to where they were placed.
    Vector3 baseCoinsHolderEndPos = _giftBoxBaseCoinsHolder.position;

    RectTransform giftBoxMultiplierRt = _giftBoxMultiplier.GetComponent<RectTransform>();
    Vector3 giftBoxMultiplierEndPos = giftBoxMultiplierRt.position;

    _giftBoxBaseCoinsHolder.position = _giftBoxFallEndPos.position;
    giftBoxMultiplierRt.position = _giftBoxFallEndPos.position;

    RectTransform giftBoxTotalCoinsRt = _giftBoxTotalCoins.GetComponent<RectTransform>();
    Transform giftBoxT = _giftBox.GetComponent<Transform>();

    // Marks the gift as collected and fades out the controller's idle gift over one second. The
    // same group is faded back in near the end.
    if (DailyGiftController.instance)
    {
      DailyGiftController.instance.GetBonus_Complete();
      DOTweenModuleUI.DOFade(DailyGiftController.instance._offGiftCg, 0, 1);
    }

    PlaySound(_soundGiftPrizePop);

    _giftBoxBaseCoinsHolder.localScale = new Vector3(_scaleUpOutOfBoxStartScale, _scaleUpOutOfBoxStartScale, 1);
    _giftBoxBaseCoinsHolder.DOScale(new Vector3(1, 1, 1), _scaleUpOutOfBoxTime).SetEase(_scaleUpOutOfBoxCurve);
    HelperMethods.DOCurvedMove(_giftBoxBaseCoinsHolder, baseCoinsHolderEndPos, new Vector3(0, 150, 0), _moveOutOfBoxTime);
    // One interval is split 0.8 / 0.2, so the multiply sign appears just before the multiplier
    // pops. The 0.6 / 0.4 split below does the same for the equals sign ahead of the total.
    yield return new WaitForSeconds(_moveOutOfBoxTimeInterval * 0.8f);
    _giftBoxMultiplySymbol.FadeColor(1, 0.15f);

    yield return new WaitForSeconds(_moveOutOfBoxTimeInterval * 0.2f);

    PlaySound(_soundGiftPrizePop);

    giftBoxMultiplierRt.localScale = new Vector3(_scaleUpOutOfBoxStartScale, _scaleUpOutOfBoxStartScale, 1);
    giftBoxMultiplierRt.DOScale(new Vector3(1, 1, 1), _scaleUpOutOfBoxTime * 0.75f).SetEase(_scaleUpOutOfBoxCurve);
    HelperMethods.DOCurvedMove(giftBoxMultiplierRt, giftBoxMultiplierEndPos, new Vector3(-30, 0, 0), _moveOutOfBoxTime * 0.75f);
    yield return new WaitForSeconds(_moveOutOfBoxTimeInterval * 0.6f);
    _giftBoxEqualsSymbol.FadeColor(1, 0.15f);

    yield return new WaitForSeconds(_moveOutOfBoxTimeInterval * 0.4f);

    PlaySound(_soundGiftTotalPop);

    giftBoxTotalCoinsRt.DOScale(new Vector3(1, 1, 1), _totalCoinsScaleUpTime).SetEase(_scaleUpOutOfBoxCurve);
    DOTweenModuleUI.DOFade(_giftBoxTotalCoinsCg, 1, 0.15f);

    yield return new WaitForSeconds(_cleanupDelay);

    PlaySound(_soundFadeOut);

    // Scaling only x to 0 collapses each number sideways. The four half-interval waits stagger
    // base, ×, multiplier and = by half an interval each.
    _giftBoxBaseCoinsHolder.DOScale(new Vector3(0, 1, 1), _cleanupScaleDownTime);
    yield return new WaitForSeconds(_cleanupScaleDownInterval * 0.5f);
    _giftBoxMultiplySymbol.FadeColor(0, _cleanupScaleDownTime * 0.4f);

    yield return new WaitForSeconds(_cleanupScaleDownInterval * 0.5f);
    giftBoxMultiplierRt.DOScale(new Vector3(0, 1, 1), _cleanupScaleDownTime);
    yield return new WaitForSeconds(_cleanupScaleDownInterval * 0.5f);
    _giftBoxEqualsSymbol.FadeColor(0, _cleanupScaleDownTime * 0.4f);
    yield return new WaitForSeconds(_cleanupScaleDownInterval * 0.5f);

    DOTweenModuleUI.DOFade(_title, 0, _titleFadeTime);

    yield return new WaitForSeconds(_cleanupTotalCoinsMoveDelay);

    PlaySound(_soundTotalCoinsMove);

    // Targets the bank position read at this moment, which after the swap in SetData is the top
    // bar balance when that exists.
    HelperMethods.DOCurvedMove(giftBoxTotalCoinsRt, _coinBank.GetComponent<RectTransform>().position, new Vector3(0, 50, 0), _cleanupTotalCoinsMoveTime).SetEase(_cleanupTotalCoinsMoveEase);
    giftBoxTotalCoinsRt.DOScale(new Vector3(_cleanupTotalCoinsScaleDown, _cleanupTotalCoinsScaleDown, 1), _cleanupTotalCoinsMoveTime);

    // Runs alongside the flight, so the bank updates and pulses after its own delay while the
    // total is still moving.
    StartCoroutine(CoinsHitBank());

    yield return new WaitForSeconds(_cleanupTotalCoinsFadeDelay);
    DOTweenModuleUI.DOFade(_giftBoxTotalCoinsCg, 0, _cleanupTotalCoinsFadeTime);
    // Waits the remainder of the move time, so phase 2 starts a full _cleanupTotalCoinsMoveTime
    // after the flight began.
    yield return new WaitForSeconds(_cleanupTotalCoinsMoveTime - _cleanupTotalCoinsFadeDelay);

    //======== PHASE 2 ========
    RectTransform dayProgressionRT = _dayProgression.GetComponent<RectTransform>();
    _dayProgression.alpha = 0;
    _dayProgression.gameObject.SetActive(true);
    dayProgressionRT.localScale = new Vector3(_progressionStartScale, _progressionStartScale, 1);

    // Circles before _days start as completed. For example, with _days = 2, Day 1 and Day 2 are
    // checked. Index 2 (Day 3, 4x) is animated as completed below, and index 3 (Day 4, 5x) is
    // previewed as the next day.
    for (int i = 0, j = _progressionDays.Length; i < j; i++)
    {
      bool hit = i < _days;
      _progressionDays[i].SetData(hit, i + 1, _dayToMultplier[i]);
    }

    yield return new WaitForSeconds(_phase2StartDelay);
    PlaySound(_soundProgressionBarAppear);
    DOTweenModuleUI.DOFade(_dayProgression, 1, _progressionFadeInTime);
    dayProgressionRT.DOScale(new Vector3(1, 1, 1), _progressionScaleUpTime).SetEase(_progressionScaleUpCurve);

    yield return new WaitForSeconds(_progressionCompleteDayDelay);
    PlaySound(_soundProgressionBarCurrentDay);
    StartCoroutine(_progressionDays[_days].AnimateCompletedDay(_progressionCompleteDayScaleUpTime, _progressionCompleteDayScaleUp, _progressionCompleteDayScaleUpCurve,
      _progressionCompleteDayChangeArtDelay, _progressionCompleteDayChangeArtTime));

    TextBoxProxy giftBoxMultiplier = null;
    if (_days + 1 < _progressionDays.Length) //If there is a next day to show
    {
      yield return new WaitForSeconds(_progressionNextDayDelay);
      PlaySound(_soundProgressionBarNextDay);
      StartCoroutine(_progressionDays[_days + 1].AnimateNextDay(_progressionNextDayScaleUpTime, _progressionNextDayScaleUp, _progressionNextDayScaleUpCurve,
        _progressionMultiplierMoveToGiftDelay, _progressionMultiplierMoveToGiftTime, _progressionMultiplierMoveToGiftScaleUp, _progressionMultiplierMoveToGiftScaleUpCurve,
        _multiplierInGiftBox.transform.position));
      // Delayed to match the point where the multiplier starts moving toward the gift.
      PlaySound(_soundMultiplierFillGift, _progressionMultiplierMoveToGiftDelay);

      //Sort gift box front above the pop up
      _giftFront.GetComponent<Renderer>().sortingOrder = _rootCanvas.sortingOrder - 1;

      yield return new WaitForSeconds(_progressionNextDayScaleUpTime);
      // The next day's multiplier is moved out of the progression group, so the group's fade-out
      // does not hide it. _multiplierInGiftBox takes its text and its final scale so the two
      // match. The moved copy is hidden when the gift leaves.
      giftBoxMultiplier = _progressionDays[_days + 1]._multiplier;
      giftBoxMultiplier.transform.SetParent(_dayProgression.transform.parent);
      _multiplierInGiftBox.text = giftBoxMultiplier.text;
      _multiplierInGiftBox.transform.localScale = new Vector3(_progressionMultiplierMoveToGiftScaleUp, _progressionMultiplierMoveToGiftScaleUp, 1);
    }
    else
    {
      //Days want to be with all the anims completed, we are done by this point so hide the multiplier
      yield return new WaitForSeconds(_progressionNextDayDelay + _progressionNextDayScaleUpTime);
      _multiplierInGiftBox.gameObject.SetActive(false);
    }

    // Both branches have already waited _progressionNextDayScaleUpTime. Subtracting it measures
    // the fade-out delay from the end of the next-day delay.
    yield return new WaitForSeconds(_progressionFadeOutDelay - _progressionNextDayScaleUpTime);
    DOTweenModuleUI.DOFade(_dayProgression, 0, _progressionFadeOutTime);

    yield return new WaitForSeconds(_progressionCoinSpewDelay);
    PlaySound(_soundCoinsFillGift);

    //Do Coin Burst
    if (SpewManager.instance != null && SpewManager.instance._pile != null)
    {
      CoinPileController pile = SpewManager.instance._pile;
      pile.SetTarget(_coinExplosionTarget.position);
      // Coins are drawn one sorting order below the gift front, so they appear to fall behind the
      // front of the box.
      pile.Explode(1, _coinExplosionSource.position, "FSW", _giftFront.GetComponent<Renderer>().sortingOrder - 1);
    }

    //Shake the gift
    yield return new WaitForSeconds(_progressionGiftShakeDelay);
    PlaySound(_soundGiftClose);

    // Plays the close animation once on track 0 of both halves, so the front and back stay in
    // step.
    _giftBack.state.SetAnimation(0, "_box_close", false);
    _giftFront.state.SetAnimation(0, "_box_close-FRONT", false);

    yield return new WaitForSeconds(_progressionGiftMoveDelay);

    //Move it back to lobby
    _giftBoxInLobby.gameObject.SetActive(true);
    // The in-dialog gift is swapped for its lobby copy, which flies to the bottom bar while the
    // dialog root fades away.
    giftBoxT.gameObject.SetActive(false);
    if (giftBoxMultiplier != null)
      giftBoxMultiplier.gameObject.SetActive(false);
    DOTweenModuleUI.DOFade(_rootCg, 0, _progressionGiftScreenFadeTime);

    if (UiManager.instance != null)
      UiManager.instance.RemoveBlackLayer(_progressionGiftScreenFadeTime);

    PlaySound(_soundGiftMoveToBar);

    _giftBoxInLobby._giftRt.DOMove(_bottomBarGiftTarget.transform.position, _progressionGiftMoveTime).SetEase(_progressionGiftMoveEase);
    _giftBoxInLobby._giftRt.DOScale(0.6f, _progressionGiftScaleTime);
    // Fades the flying gift only during the last 20% of its move.
    DOTweenModuleUI.DOFade(_giftBoxInLobby._cg, 0, _progressionGiftMoveTime * 0.2f).SetDelay(_progressionGiftMoveTime * 0.8f);

    yield return new WaitForSeconds(0.3f);

    FCUtils.GameObjectsSetActive(_giftHitDecor, true);

    if (DailyGiftController.instance != null)
    {
      DailyGiftController.instance.SetDailyGiftMultiplierText();
      DailyGiftController.instance._offText.FadeColor(0, 0);
      DOTweenModuleUI.DOFade(DailyGiftController.instance._offGiftCg, 1, 0.3f);
      yield return new WaitForSeconds(0.5f);
      DailyGiftController.instance._offText.FadeColor(1, 0.3f);
    }

    // Subtracts the 0.3 s already waited, aiming to finish when the longer of the move and the
    // scale ends.
    yield return new WaitForSeconds(Mathf.Max(_progressionGiftMoveTime, _progressionGiftScaleTime) - 0.3f);

    if (AudioPlayer.instance != null)
      AudioPlayer.instance.RemoveMusicLowPassFilter();

    //Can close now
    _done = true;

    if (LobbyTopBar.instance != null)
      LobbyTopBar.instance.ResetCreditsCanvasSorting();

    TryHide(false);
  }

  /// <summary>
  /// After its delay, shows the sum of the awarded total and the starting balance. It reloads the
  /// credits view from saved data, then pulses the bank with a one-second coin sound.
  /// </summary>
  private IEnumerator CoinsHitBank()
  {
    yield return new WaitForSeconds(_coinsHittingBankScaleDelay);
    RectTransform rt = _coinBank.GetComponent<RectTransform>();
    _coinBank.text = (_totalCoins + _currentCoins).ToString("N0");
    Brain.instance._credits._view.LoadFromSavedData(DataPersister.instance._data);
    rt.DOScale(new Vector3(_coinsHittingBankScaleUp, _coinsHittingBankScaleUp, 1), _coinsHittingBankScaleTime).SetEase(_coinsHittingBankScaleCurve);
    PlaySound(_soundCoinHit, 0, 1);
  }

  /// <summary>
  /// Keeps the window open until Animate completes.
  /// </summary>
  protected override bool CanHide()
  {
    return _done;
  }

  /// <summary>
  /// Does nothing when no AudioPlayer exists. A zero duration uses the call without a duration
  /// argument, and any other value passes it through. All sounds go to the Important group.
  /// </summary>
  protected void PlaySound(FCSoundClip clip, float delay = 0, float duration = 0)
  {
    if (AudioPlayer.instance != null)
    {
      if (duration == 0)
      {
        AudioPlayer.instance.PlaySoundEffect(clip, delay, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
      }
      else
      {
        AudioPlayer.instance.PlaySoundEffect(clip, delay, 1, null, null, 0, 1, 0, null, AudioPlayer.SoundGroup.Important, duration);
      }
    }
  }
}
