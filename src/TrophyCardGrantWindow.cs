/*
 * Shows the cards from the last card grant one at a time, then any trophies they completed and, if
 * the season just ended, a season-complete sequence. OnBeforeShow builds hidden card objects from
 * CardManagerModel.LastCardGrant and measures the card area, and OnAfterShow starts the
 * ShowCardAnimation coroutine. That coroutine picks a card-pack, star-chest or plain intro and
 * then reveals each card, moving the row so it keeps fitting. Taps come in through ScreenClicked:
 * while _animating is true a tap only sets _gotClick to skip the current step, and otherwise it
 * calls ContinueButton. ContinueButton then shows one trophy per tap, then the season panel, then
 * hides. CanHide keeps the window open until all of these are done.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrophyCardGrantWindow : WindowV2 {
    /// <summary>
    /// Every skippable card tween carries this id, so DOTween.Kill(CARD_SHOW_ID, true) can jump all
    /// of them to their end state at once when the player taps.
    /// </summary>
    const string CARD_SHOW_ID = "cards";

    [Header("Prefabs")]
    public Transform _bgVfx;
    public CollectableCardPrefab _cardPrefab;
    public ParticleSystem _explodeVfx;

    [Header("UI")]
    public Transform _bgVfxRoot;
    public Transform _congratsRoot;
    public GameObject _congratsText;
    public CanvasGroup _congratsCanvasGroup;

    [Header("Card Panel")]
    public GameObject _cardPanel;
    public RectTransform _cardsRoot;
    public TextBoxProxy _cardGetText;
    public CanvasGroup _buttonsCanvasGroup;
    public GameObject _cardShowCaseButton;
    public Image _cardPack;
    public GameObject _tapText;
    public TextBoxProxy _howToWinText;
    public Transform _starChestRoot;
    public GameObject _screenButton;
    public GameObject _continueText;
    public CanvasGroup _progressBarCanvasGroup;
    public ProgressBarControl _progressBar;
    public TextBoxProxy _progressBarText;
    public CreditBalance _starChestCoins;
    public CanvasGroup _starChestCoinsCanvasGroup;

    [Header("Card Animation Config")]
    public float _congratsTextAnim;
    public float _congratsTextHold;
    public float _cardSpacingX;
    public float _cardWidth;
    public float _cardShowTime;
    public float _vfxDelay;
    public float _cardHoldTime;
    public float _cardShiftTime;
    public float _chestCardYOffset;

    [Header("Trophy Panel")]
    public GameObject _trophyPanel;
    public Transform _trophyRoot;
    public TextBoxProxy _trophyName;
    public CreditBalance _prizeAmount;
    public GameObject _trophyShowCaseButton;
    public Animator _trophyAnimator;
    public float _creditsAnimTime;
    public FollowPosition _follower;
    public Image _completeBackground;

    [Header("Season Complete Panel")]
    public GameObject _seasonPanel;
    public Transform _trophiesRoot;
    public CreditBalance _megaPrizeAmount;
    public GameObject _completeText;
    public Image _logoImage;
    public Image _checkmarkImage;
    public CanvasGroup _prizeRoot;
    public CanvasGroup _buttons;
    public GameObject _confettiVfx;
    public Image _lowerBackground;

    [Header("Season Complete Animation Config")]
    public float _logoShowTime;
    public float _logoHoldTime;
    public float _checkMarkShowTime;
    public float _checkMarkHoldTime;
    public float _trophySpacing;
    public float _firstTrophyShowTime;
    public float _trophyShiftTime;
    public float _trophyHoldTime;
    public float _lastTrophyHideTime;
    public float _prizeShowTime;
    public float _countUpTime;

    [Header("Text Strings")]
    public string[] _cardGetTexts;
    public string _spinCardText;
    public string _levelUpCardGet;
    public string _specialCardGet;
    public string _starChestGet;

    [Header("Sounds")]
    public FCSoundClip _cardRevealSound;
    public FCSoundClip _trophyGetSound;
    public FCSoundClip _countUpSound;

    /// <summary>
    /// These four fields are read but never written here. They choose the intro branch, the
    /// how-to-win text, the star chest coin payout and how the collection window opens.
    /// </summary>
    [HideInInspector]
    public bool _useCardPackButton = false;
    [HideInInspector]
    public GrantType _type = GrantType.SpinCards;
    [HideInInspector]
    public double _coinAmount = 0;
    [HideInInspector]
    public BusyBehaviour _busyBehaviour = BusyBehaviour.Queue;

    /// <summary>
    /// Index into CardManagerModel.LastTrophiesCompleted of the next trophy that ContinueButton
    /// will show.
    /// </summary>
    int _rewardedTrophyIndex = 0;
    /// <summary>
    /// Set in OnBeforeShow when trophies were completed and cleared once the last one is shown;
    /// while it is true, CanHide refuses to hide.
    /// </summary>
    bool _hasTrophiesToShow = false;
    /// <summary>
    /// Trophy prefab loaded from Resources on first use, then reused by ShowTrophyGet and
    /// ShowSeasonComplete.
    /// </summary>
    Transform _loadedTrophyPrefab;
    TrophyCardsExtraSprites _extraSprites;
    /// <summary>
    /// A single trophy object is created once and refilled for each trophy that is shown in turn.
    /// </summary>
    TrophyPrefab _instantiatedTrophy;
    /// <summary>
    /// Reward of the trophy on screen, kept so DoPrizeAmountCountUp can count up to it.
    /// </summary>
    double _currentTrophyReward = 0;

    List<CollectableCardPrefab> _cardsToShow;
    int _totalTrophies;
    /// <summary>
    /// World x of the first card's center when that card sits flush with the left edge of
    /// _cardsRoot.
    /// </summary>
    float _cardAreaLeftSide;
    /// <summary>
    /// True while a sequence plays. ScreenClicked only calls ContinueButton when it is false, and
    /// CanHide needs it false.
    /// </summary>
    bool _animating = false;
    /// <summary>
    /// Set by ScreenClicked. The coroutines use it both to wait for a tap and to skip the current
    /// step, and clear it between steps.
    /// </summary>
    bool _gotClick = false;

    protected override void OnBeforeShow() {
        base.OnBeforeShow();
        // Marked as animating before the intro starts, so an early tap can only skip and cannot
        // hide the window.
        _animating = true;
        Transform vfx = FCUtils.InstantiateAsChild(_bgVfx, _bgVfxRoot, false);
        UITools.SetOrderInLayer(101, vfx.gameObject);
        _cardPanel.gameObject.SetActive(true);

        List<CollectableCard> cardsToShow = CardManagerModel.LastCardGrant;
        if (cardsToShow != null && cardsToShow.Count > 0) {
            _cardsToShow = new List<CollectableCardPrefab>();
            for (int i = 0, cnt = cardsToShow.Count; i < cnt; i++) {
                Transform cardT = FCUtils.InstantiateAsChild(_cardPrefab.transform, _cardsRoot, true);
                var cardPrefab = cardT.GetComponent<CollectableCardPrefab>();
                // The card's _number is parsed as an int to look it up in NewCards, so it must be
                // a numeric string. Each card starts fully transparent and stays invisible until
                // the reveal loop reaches it.
                cardPrefab.Set(cardsToShow[i], 0, true, CardManagerModel.NewCards.Contains(int.Parse(cardsToShow[i]._number)));
                cardPrefab._canvasGroup.alpha = 0;
                _cardsToShow.Add(cardPrefab);
            }

            // The grant is consumed once its card objects exist.
            CardManagerModel.ClearLastCardGrant();
        }

        Vector3[] corners = new Vector3[4];
        _cardsRoot.GetWorldCorners(corners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[1].x is
        // the left edge. For example, a left edge at -300 with _cardWidth 200 gives -200.
        _cardAreaLeftSide = corners[1].x + (_cardWidth / 2f);

        // The text and buttons start hidden and the congrats root starts at scale zero, so the
        // intro can scale and fade them in.
        _cardGetText.FadeColor(0, 0f);
        _buttonsCanvasGroup.alpha = 0;
        _buttonsCanvasGroup.gameObject.SetActive(false);
        _congratsRoot.localScale = Vector3.zero;

        // When trophies are pending, the showcase button is hidden because the next tap leads to
        // the trophy panel instead.
        if (CardManagerModel.LastTrophiesCompleted != null && CardManagerModel.LastTrophiesCompleted.Count > 0) {
            _hasTrophiesToShow = true;
            _cardShowCaseButton.SetActive(false);
        }
    }

    protected override void OnAfterShow() {
        // The extra sprites are cached in _extraSprites, so ShowTrophyGet and ShowSeasonComplete
        // skip loading them again.
        if (_useCardPackButton) {
            GameObject loadedSprites = Resources.Load(GameSettings.instance._footprint.trophyCardExtraSprites) as GameObject;
            _extraSprites = loadedSprites.GetComponent<TrophyCardsExtraSprites>();
            _cardPack.sprite = _extraSprites._cardPackSprite;
        }
        StartCoroutine(ShowCardAnimation());
    }

    /// <summary>
    /// Runs as a coroutine that waits on tweens and polls _gotClick each frame. It ends with
    /// _animating false, which lets the next tap reach ContinueButton.
    /// </summary>
    IEnumerator ShowCardAnimation() {
        yield return _congratsRoot.DOScale(1f, _congratsTextAnim).SetEase(Ease.InCirc).WaitForCompletion();

        // Card-pack intro: the pack pops in and waits for a tap. _gotClick is cleared before and
        // after the wait, so the tap that opens the pack does not also skip the first card.
        if (_useCardPackButton) {
            _screenButton.SetActive(true);
            _cardGetText.text = "You received a card pack!";
            _cardGetText.FadeColor(1f, 0.2f);
            _cardPack.gameObject.SetActive(true);
            var vfx = FCUtils.InstantiateAsChild(_explodeVfx.transform, _cardsRoot, true);
            UITools.SetOrderInLayer(102, vfx.gameObject);
            yield return _cardPack.transform.DOScale(0f, _congratsTextAnim).SetEase(Ease.InCirc).From().WaitForCompletion();
            _tapText.SetActive(true);
            _gotClick = false;
            while (!_gotClick) {
                yield return null;
            }
            _cardPack.DOFade(0f, 0.2f).OnComplete(() => { _cardPack.gameObject.SetActive(false); });
            _cardGetText.FadeColor(0f, 0.2f);
            _tapText.SetActive(false);
            _gotClick = false;
            // Now continue appearing the cards
        } else if (_type == GrantType.StarChest) {
            _screenButton.SetActive(true);
            _progressBar.SetValue(1f, true);
            _progressBarText.text = "<sprite=0>" + CardManagerModel.LastStarChestStarsNeeded + "/" + CardManagerModel.LastStarChestStarsNeeded;
            _cardGetText.text = "You have enough stars\nto open the chest!";
            _cardGetText.FadeColor(1f, 0.2f);
            _starChestRoot.gameObject.SetActive(true);
            GameObject chestPrefab = Resources.Load(GameSettings.instance._footprint.starChestPrefab) as GameObject;
            Transform chestT = FCUtils.InstantiateAsChild(chestPrefab.transform, _starChestRoot, false);
            var vfx = FCUtils.InstantiateAsChild(_explodeVfx.transform, _starChestRoot, true);
            UITools.SetOrderInLayer(102, vfx.gameObject);
            var chest = chestT.GetComponent<StarChestPrefab>();
            yield return new WaitForSeconds(chest._showAnimTime);
            _tapText.SetActive(true);
            _gotClick = false;
            while (!_gotClick) {
                yield return null;
            }
            chest.OpenChest();
            _cardGetText.FadeColor(0f, chest._openDelay);
            _tapText.SetActive(false);
            _progressBarCanvasGroup.DOFade(0f, chest._openDelay);
            // When the season is complete and there are coins, the chest pays coins and the
            // coroutine ends here without revealing any cards. The continue text appears and the
            // next tap goes to ContinueButton.
            if (CardManagerModel.IsSeasonComplete && _coinAmount > 0) {
                _starChestCoinsCanvasGroup.gameObject.SetActive(true);
                _congratsCanvasGroup.DOFade(0f, chest._openDelay);
                // From() fades the coin group in from 0 to its current alpha. The count-up starts
                // only after that fade ends.
                yield return _starChestCoinsCanvasGroup.DOFade(0f, chest._openDelay).From().WaitForCompletion();
                _starChestCoins.AddCredits(_coinAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _countUpTime);
                AudioPlayer.instance.PlaySoundEffect(_countUpSound);
                yield return new WaitForSeconds(_countUpTime);
                _continueText.SetActive(true);
                _animating = false;
                yield break;
            }
            yield return _congratsCanvasGroup.DOFade(0f, chest._openDelay).WaitForCompletion();
            // Cleared after the chest opens, so the tap that opened it does not skip the first
            // card's flight.
            _gotClick = false;
        } else {
            // Plain intro: holds the congrats text for _congratsTextHold seconds or until a tap.
            // _gotClick is not cleared here, so that tap also skips the first card's reveal.
            float endTime = Time.time + _congratsTextHold;
            while (Time.time < endTime) {
                if (_gotClick) {
                    break;
                }
                yield return null;
            }
        }

        // The first card lands at the root's center x. Each later card lands at the previous
        // card's x plus the current spacing.
        float newCardX = _cardsRoot.position.x;
        float currentSpacing = _cardSpacingX;
        Transform firstCard = _cardsToShow[0]._t;

        for (int i = 0, cnt = _cardsToShow.Count; i < cnt; i++) {
            // Star-chest cards start at the chest and tween to their row slot, offset by
            // _chestCardYOffset. Other cards are placed straight in their slot and rely on their
            // animator.
            float offset = _type == GrantType.StarChest ? _chestCardYOffset : 0f;
            var finalPosition = new Vector3(newCardX, _cardsToShow[i]._t.position.y + offset);
            _cardsToShow[i]._t.position = _type == GrantType.StarChest ? _starChestRoot.position : finalPosition;
            _cardsToShow[i]._animator.enabled = true;
            _cardsToShow[i]._canvasGroup.alpha = 1f;
            if (_type == GrantType.StarChest) {
                if (!_gotClick) {
                    _cardsToShow[i]._t.DOMove(finalPosition, _cardShowTime).SetId(CARD_SHOW_ID);
                } else {
                    _cardsToShow[i]._t.position = finalPosition;
                }
            }


            float startTime = Time.time;
            Transform vfx = null;
            bool playedVfxAndSound = false;
            // Each card gets _cardShowTime + _cardHoldTime seconds, with the burst effect and
            // sound after _vfxDelay. A tap completes the tweens, fires the animator's "Skip"
            // trigger, removes this card's burst and plays the reveal sound if it has not played
            // yet.
            while (Time.time < startTime + _cardShowTime + _cardHoldTime) {
                if (_gotClick) {
                    DOTween.Kill(CARD_SHOW_ID, true);
                    _cardsToShow[i]._animator.SetTrigger("Skip");
                    if (vfx != null) {
                        Destroy(vfx.gameObject);
                    }
                    if (!playedVfxAndSound) {
                        AudioPlayer.instance.PlaySoundEffect(_cardRevealSound);
                    }
                    break;
                }
                if (Time.time > startTime + _vfxDelay && !playedVfxAndSound) {
                    if (_type != GrantType.StarChest) {
                        vfx = FCUtils.InstantiateAsChild(_explodeVfx.transform, _cardsRoot, true);
                        vfx.localPosition = _cardsToShow[i]._t.localPosition;
                        UITools.SetOrderInLayer(102, vfx.gameObject);
                    }
                    AudioPlayer.instance.PlaySoundEffect(_cardRevealSound);
                    playedVfxAndSound = true;
                }
                yield return null;
            }

            // Makes room for the next card, except after the last one. While the first card is
            // still at least half a spacing right of the left edge, the whole root moves left by
            // half a spacing. Since each new card adds one spacing, this keeps the row centered.
            if (i != cnt - 1) {
                float leftSideDiff = Mathf.Abs(_cardAreaLeftSide - firstCard.position.x);
                if (leftSideDiff >= (_cardSpacingX / 2f)) {
                    if (_gotClick) {
                        _cardsRoot.position = new Vector3(_cardsRoot.position.x - (_cardSpacingX / 2f), _cardsRoot.position.y, _cardsRoot.position.z);
                    } else {
                        _cardsRoot.DOMoveX(_cardsRoot.position.x - (_cardSpacingX / 2f), _cardShiftTime).SetId(CARD_SHOW_ID);
                    }
                } else {
                    if (leftSideDiff != 0f) {
                        firstCard.DOMoveX(_cardAreaLeftSide, _cardShiftTime);
                    }
                    currentSpacing = CalculateCardSpacing(i);
                    for (int j = 1; j <= i; j++) {
                        if (_cardsToShow[j]._t.position.x >= _cardAreaLeftSide) {
                            if (_gotClick) {
                                _cardsToShow[j]._t.position = new Vector3(_cardAreaLeftSide + (currentSpacing * j), _cardsToShow[j]._t.position.y, _cardsToShow[j]._t.position.z);
                            } else {
                                _cardsToShow[j]._t.DOMoveX(_cardAreaLeftSide + (currentSpacing * j), _cardShiftTime).SetId(CARD_SHOW_ID);
                            }
                        }
                    }
                }

                // Waits out the shift, or completes the tagged tweens early on a tap, so card i's
                // position is final before the next x is read from it.
                float endTime = Time.time + _cardShiftTime;
                while (Time.time < endTime) {
                    if (_gotClick) {
                        DOTween.Kill(CARD_SHOW_ID, true);
                        break;
                    }
                    yield return null;
                }

                newCardX = _cardsToShow[i]._t.position.x + currentSpacing;
                // Cleared after each card, so one tap skips one card and not the whole row.
                _gotClick = false;
            }
        }

        if (_type == GrantType.StarChest) {
            _continueText.SetActive(true);
            _animating = false;
        } else {
            _buttonsCanvasGroup.gameObject.SetActive(true);
            // Picks a random template and replaces %NUM% with the card count. If exactly one card
            // was granted, "cards" becomes "card" in the result.
            _cardGetText.text = _cardGetTexts[Random.Range(0, _cardGetTexts.Length)].Replace("%NUM%", _cardsToShow.Count.ToString());
            if (_cardsToShow.Count == 1) {
                string str = _cardGetText.text;
                _cardGetText.text = str.Replace("cards", "card");
            }

            yield return _cardGetText.DOFade(1f, 0.2f).WaitForCompletion();

            // StarChest never reaches this switch, and FreeCards has no case, so for these types
            // the how-to-win text is left as it was.
            switch (_type) {
                case GrantType.SpinCards:
                    _howToWinText.text = _spinCardText;
                    break;
                case GrantType.LevelUp:
                    _howToWinText.text = _levelUpCardGet;
                    break;
                case GrantType.Event:
                    _howToWinText.text = _specialCardGet;
                    break;
                case GrantType.DailyCardQuest:
                    _howToWinText.text = DailyChallengeManager._dailyCardEventRewardText;
                    break;
                case GrantType.WeeklyChallenge:
                    _howToWinText.text = "Keep Completing Daily Challenges to win more Trophy Cards!";
                    break;
                default:
                    break;
            }

            // _animating clears only after the buttons finish fading in, so a tap during the fade
            // cannot continue yet.
            _buttonsCanvasGroup.DOFade(1f, 0.2f).OnComplete(() => {
                _animating = false;
            });
        }
    }

    /// <summary>
    /// Always records the tap so the running step can skip. It advances the flow only when no
    /// sequence is playing.
    /// </summary>
    public void ScreenClicked() {
        _gotClick = true;
        if (!_animating) {
            ContinueButton();
        }
    }

    /// <summary>
    /// Spreads the space left after one card width evenly over cardIndex + 1 gaps. For example,
    /// with root width 1000, _cardWidth 200 and cardIndex 3, the spacing is 800 / 4 = 200. Cards 1
    /// to 3 then sit at 200, 400 and 600 past the left center, and the next card lands at 800,
    /// flush with the right edge.
    /// </summary>
    private float CalculateCardSpacing(int cardIndex) {
        return (_cardsRoot.sizeDelta.x - _cardWidth) / (cardIndex + 1);
    }

    public void ShowCardWindow() {
        // With Queue the collection window is queued right away. Any other behaviour opens
        // it only after this window has hidden.
        if (_busyBehaviour == BusyBehaviour.Queue) {
            UiManager.instance.ShowCollectableCardWindow(_busyBehaviour);
        }
        // After the window hides, any open gift box window is also asked to hide.
        AddOnHideCallback(v2 => {
            if (_busyBehaviour != BusyBehaviour.Queue) {
                UiManager.instance.ShowCollectableCardWindow(_busyBehaviour);
            }

            if (GiftBoxWindow.instance != null) {
                GiftBoxWindow.instance.TryHide();
            }
        });
        TryHide();
    }

    /// <summary>
    /// Blocks hiding while a sequence plays, while trophies remain to be shown, or while the
    /// season-complete panel is still due.
    /// </summary>
    protected override bool CanHide() {
        return !_animating && !_hasTrophiesToShow && !CardManagerModel._justCompletedSeason;
    }

    public void ContinueButton() {
        // Restores the congrats group, which the star-chest branch fades out.
        _congratsCanvasGroup.DOFade(1f, 0.2f);
        FC.Debug.Log("TrophyCardGrantWindow.ContinueButton: _hasTrophiesToShow=" + _hasTrophiesToShow);
        if (_hasTrophiesToShow) {
            _cardPanel.gameObject.SetActive(false);
            _trophyPanel.gameObject.SetActive(true);
            // The index advances before ShowTrophyGet runs, so _hasTrophiesToShow is already false
            // for the last trophy. ShowTrophyGet uses that to decide whether to show the showcase
            // button.
            Trophy nextTrophyToReward = CardManagerModel.LastTrophiesCompleted[_rewardedTrophyIndex];
            _rewardedTrophyIndex++;
            if (_rewardedTrophyIndex >= CardManagerModel.LastTrophiesCompleted.Count) {
                _hasTrophiesToShow = false;
            }
            ShowTrophyGet(nextTrophyToReward);
            // From the second trophy on, the shared animator gets "Reset" so its animation replays
            // on the reused trophy. _animating stays true until TrophyAnimationOver clears it.
            if (_rewardedTrophyIndex > 1) {
                _trophyAnimator.SetTrigger("Reset");
            }
            _animating = true;
        } else if (CardManagerModel._justCompletedSeason) {
            _trophyPanel.SetActive(false);
            _follower.gameObject.SetActive(false);
            _seasonPanel.SetActive(true);
            ShowSeasonComplete();
        } else {
            // Nothing is pending, so the trophy grant is cleared and the window asks to hide.
            CardManagerModel.ClearLastTrophyGrant();
            TryHide();
        }

    }

    private void ShowTrophyGet(Trophy trophy) {
        AudioPlayer.instance.PlaySoundEffect(_trophyGetSound);
        // The trophy object is created once, and later calls only refill it with SetTrophy.
        if (_instantiatedTrophy == null) {
            if (_loadedTrophyPrefab == null) {
                GameObject loadedTrophyPrefab = Resources.Load(GameSettings.instance._footprint.trophyCardTrophyPrefab) as GameObject;
                _loadedTrophyPrefab = loadedTrophyPrefab.transform;
            }

            var trophyT = FCUtils.InstantiateAsChild(_loadedTrophyPrefab, _trophyRoot, true);
            _instantiatedTrophy = trophyT.GetComponent<TrophyPrefab>();
        }
        // PrepareCountRootAnimation gets the follower. ShowTrophyAnimations later starts that
        // animation on the same instance.
        _instantiatedTrophy.SetTrophy(trophy, true, CardManagerModel.GetTrophyProgress(trophy), 0, false, false);
        _instantiatedTrophy.PrepareCountRootAnimation(_follower);
        var vfx = FCUtils.InstantiateAsChild(_explodeVfx.transform, _instantiatedTrophy.transform, true);
        UITools.SetOrderInLayer(102, vfx.gameObject);

        if (_extraSprites == null) {
            GameObject loadedSprites = Resources.Load(GameSettings.instance._footprint.trophyCardExtraSprites) as GameObject;
            _extraSprites = loadedSprites.GetComponent<TrophyCardsExtraSprites>();
        }
        _completeBackground.sprite = _extraSprites._completeSpriteBackground;

        _trophyName.text = trophy._trophyName;
        // The displayed prize is reset to start from zero. DoPrizeAmountCountUp then counts it up
        // to _currentTrophyReward.
        _prizeAmount.Reset();
        _currentTrophyReward = trophy._completionReward;
        // The showcase button appears only for the last trophy, and only when no season-complete
        // panel follows.
        _trophyShowCaseButton.SetActive(!_hasTrophiesToShow && !CardManagerModel._justCompletedSeason);
        // The reward goes into the player's credit view right away, separate from the displayed
        // count-up.
        Brain.instance._credits._view.AddCredits(trophy._completionReward, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty);
    }

    /// <summary>
    /// Counts the shown prize up to the current trophy's reward over _creditsAnimTime, with the
    /// count-up sound.
    /// </summary>
    public void DoPrizeAmountCountUp() {
        AudioPlayer.instance.PlaySoundEffect(_countUpSound);
        _prizeAmount.AddCredits(_currentTrophyReward, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _creditsAnimTime);
    }

    public void ShowTrophyAnimations() {
        _instantiatedTrophy.ShowCountRootAnimation();
    }

    /// <summary>
    /// Nothing in this class calls this. Until it runs after a trophy is shown, taps only set
    /// _gotClick and do not advance.
    /// </summary>
    public void TrophyAnimationOver() {
        _animating = false;
    }

    /// <summary>
    /// Builds one full trophy per season index, using the required card count as progress, pays the
    /// season prize into the credit view, and starts the season coroutine.
    /// </summary>
    private void ShowSeasonComplete() {
        List<Trophy> allTrophies = CardManagerModel.AllTrophies;
        List<int> trophiesToShow = CardManagerModel.GetTrophiesForSeason();
        _totalTrophies = trophiesToShow.Count;
        for (int i = 0; i < _totalTrophies; i++) {
            if (_loadedTrophyPrefab == null) {
                GameObject loadedTrophyPrefab = Resources.Load(GameSettings.instance._footprint.trophyCardTrophyPrefab) as GameObject;
                _loadedTrophyPrefab = loadedTrophyPrefab.transform;
            }

            var trophyT = FCUtils.InstantiateAsChild(_loadedTrophyPrefab, _trophiesRoot, true);
            var trophy = trophyT.GetComponent<TrophyPrefab>();
            Trophy t = allTrophies[trophiesToShow[i]];
            trophy.SetTrophy(t, true, t._requiredCards.Count, 0, false, true);
        }

        if (_extraSprites == null) {
            GameObject loadedSprites = Resources.Load(GameSettings.instance._footprint.trophyCardExtraSprites) as GameObject;
            _extraSprites = loadedSprites.GetComponent<TrophyCardsExtraSprites>();
        }
        _logoImage.sprite = _extraSprites._trophyCardLogo;
        _lowerBackground.sprite = _extraSprites._lowerBackgroundLayer;
        Brain.instance._credits._view.AddCredits(CardManagerModel.GetSeasonPrizeAmount(), false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty);

        _congratsText.SetActive(false);
        _completeText.SetActive(true);
        _congratsRoot.localScale = Vector3.zero;
        // Clearing the flag lets CanHide pass once the animation ends. The next ContinueButton
        // call then falls through to hiding.
        CardManagerModel._justCompletedSeason = false;
        _buttons.gameObject.SetActive(false);

        _animating = true;
        StartCoroutine(ShowSeasonCompleteCor());
    }

    /// <summary>
    /// Plays the congrats pop, then the logo and checkmark, then slides the trophy strip, then
    /// reveals the prize count-up and finally the buttons. Taps are not checked here, so the
    /// sequence always runs in full.
    /// </summary>
    IEnumerator ShowSeasonCompleteCor() {
        yield return _congratsRoot.DOScale(1f, _congratsTextAnim).SetEase(Ease.InCirc).WaitForCompletion();

        yield return new WaitForSeconds(_congratsTextHold);
        var vfx = FCUtils.InstantiateAsChild(_explodeVfx.transform, _seasonPanel.transform, true);
        UITools.SetOrderInLayer(102, vfx.gameObject);

        yield return _logoImage.DOFade(1f, _logoShowTime).WaitForCompletion();
        yield return new WaitForSeconds(_logoHoldTime);
        _checkmarkImage.transform.DOScale(2f, _checkMarkShowTime).From().SetEase(Ease.OutBack);
        yield return _checkmarkImage.DOFade(1f, _checkMarkShowTime).WaitForCompletion();
        yield return new WaitForSeconds(_checkMarkHoldTime);

        _logoImage.DOFade(0f, _logoShowTime); // Not awaiting because it will be viziable with the trophies
        _checkmarkImage.DOFade(0f, _logoShowTime);

        // The first slide brings the strip to x = 0. Each later trophy moves it by _trophySpacing,
        // and the exit adds 3 * _trophySpacing. For example, with 4 trophies the strip ends at 3 +
        // 3 = 6 spacings.
        yield return _trophiesRoot.DOLocalMoveX(0f, _firstTrophyShowTime).WaitForCompletion();
        // The burst created earlier is replayed as a particle system once per trophy that arrives.
        ParticleSystem particles = vfx.GetComponent<ParticleSystem>();
        particles.Play();
        yield return new WaitForSeconds(_trophyHoldTime);

        for (int i = 1; i < _totalTrophies; i++) {
            yield return _trophiesRoot.DOLocalMoveX(_trophiesRoot.localPosition.x + _trophySpacing, _trophyShiftTime).WaitForCompletion();
            particles.Play();
            yield return new WaitForSeconds(_trophyHoldTime);
        }

        yield return _trophiesRoot.DOLocalMoveX(_trophiesRoot.localPosition.x + _trophySpacing * 3, _lastTrophyHideTime).WaitForCompletion();
        _confettiVfx.SetActive(true);
        yield return _prizeRoot.DOFade(1f, _prizeShowTime).WaitForCompletion();
        AudioPlayer.instance.PlaySoundEffect(_countUpSound);
        _megaPrizeAmount.AddCredits(CardManagerModel.GetSeasonPrizeAmount(), false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _countUpTime);
        yield return new WaitForSeconds(_countUpTime);

        _buttons.gameObject.SetActive(true);
        // As in the card flow, _animating clears only once the buttons have faded in.
        _buttons.DOFade(1f, 0.2f).OnComplete(() => {
            _animating = false;
        });
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Asks UiManager to unload assets whenever this window is destroyed.
        UiManager.instance.UnloadAssets(0.5f, true);
    }

    /// <summary>
    /// Chooses the card intro and the how-to-win text. StarChest has its own intro and ending, and
    /// FreeCards has no how-to-win text.
    /// </summary>
    public enum GrantType { SpinCards, LevelUp, Event, StarChest, DailyCardQuest, WeeklyChallenge, FreeCards }
}
