/*
 * Runs a one-shot reward wheel. Init scales the window in, builds one reel card per tuning entry
 * for the run type and fills in the jackpot cards. DoSpin picks a weighted winner and grants its
 * reward through the persisted data before any animation plays. SpinCor then scrolls the reel,
 * fires one jackpot shuffle per unlocked tier, inserts clones around the winner where the reel
 * will stop, and slows down. PostSpinCor focuses the winning clone and hides the window, and
 * OnAfterHide passes the stored reward to the owning window; _didSpin allows one spin until
 * ResetWheel clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ZENLANIX;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Math = System.Math;
using Random = UnityEngine.Random;

public class SupplyRunWheel : WindowV2
{
    public Transform _windowRoot;
    public Transform _animRoot;
    
    public float _scaleInTime;
    public float _scaleOutTime;

    public Transform _arrow;
    public Transform _cardRoot;
    public Transform _spinButton;

    public GameObject _cardPrefab;
    public JackpotCard[] _jackpotCards;
    public float _postSpinDelay;

    /// <summary>
    /// Seconds for the winning clone to scale up in PostSpinCor.
    /// </summary>
    const float FOCUS_ANIM_TIME = 0.25f;

    [Header("Spin Config")]
    public SpinConfig[] _spinConfigs;

    /// <summary>
    /// Indexed by run type.
    /// </summary>
    [System.Serializable]
    public class SpinConfig
    {
        /// <summary>
        /// Seconds of the whole spin before slow-down, counted from spin start, so the spin-up time
        /// is included.
        /// </summary>
        public float _spinTime;
        /// <summary>
        /// Fractions of _spinTime at which each jackpot tier shuffles; entries 0 to _runType are
        /// read, so at least _runType + 1 are needed. A fraction whose time has already passed
        /// fires its shuffle at once.
        /// </summary>
        [Range(0f, 1f)]
        public float[] _shuffleTimes;
    }

    /// <summary>
    /// One per jackpot tier; the array index matches the _supplyRunCosts index and the run type.
    /// </summary>
    [Serializable]
    public class JackpotCard
    {
        public GameObject _cardObject;
        public Image _cardImage;
        public TextBoxProxy _amountText;
        public GameObject _lockedObj;
    }

    /// <summary>
    /// Cards on each side of the centre; windows of 2 * _centerIndex + 1 cards are shuffled and
    /// cloned.
    /// </summary>
    public int _centerIndex;

    public float _speed;
    public float _spinUpTime;
    public AnimationCurve _spinUpCurve;

    /// <summary>
    /// Length of the slow-down phase, in card widths.
    /// </summary>
    public int _spinDownCards;
    public AnimationCurve _spinDownCurve;

    HeroCollectTuning _tuning;
    HeroCollectPersistedData _pd;

    [Header("Shuffle Settings")]
    public Transform _shuffleRoot;
    public float _shuffleTweenSpeed;
    public Vector3 _swellScale;
    public float _shuffleSwellTime;
    public float _shuffleSlamTime;
    public float _shakeDuration;
    public Vector3 _shakeStr;
    public int _shakeVib;

    List<SupplyRunWheelCard> _cards;

    SupplyRunWheelCard _winningCard;
    WeightedItems<SupplyRunWheelCard> _cardWeights;

    /// <summary>
    /// Set in the inspector for debug targeting, otherwise overwritten with the weighted pick's
    /// index.
    /// </summary>
    public int _targetCardIndex;
    Transform _targetCardTf;

    HorizontalLayoutGroup _cardLayoutGroup;

    SupplyRunWindow _supplyRunWindow;

    int _activeHeroId;
    int _runModelIndex;

    SpinConfig _spinConfig;

    /// <summary>
    /// Offset of one card in the reel: prefab width plus layout spacing.
    /// </summary>
    float _cardDistance;

    public bool _isSpinning { get; private set; }
    bool _didSpin;

    RectTransform _spinRect;
    Vector2 _startPos;
    /// <summary>
    /// One card left of the start. Once the reel passes it, CycleCard moves the first child to the
    /// end and shifts the reel back, so the reel loops while its position stays within one card of
    /// the start.
    /// </summary>
    float _cutPosX;

    Vector3 _shuffleTargetPos;

    Transform _winningCloneTf;

    [Header("Vfx")]
    public Transform _spinVfx;

    public float _vfxFadeInTime;
    public float _vfxFadeOutTime;

    /// <summary>
    /// Returned by GiveSupplyRunWheelRewards and paid out in OnAfterHide.
    /// </summary>
    double _finalRewardAmount;

    int _runType;

    [Header("Sfx")]
    public FCMusicClip _music;
    public FCSoundClip _spinUpSfx;
    public FCSoundClip _spinLoopSfx;
    public FCSoundClip _spinDownSfx;
    public FCSoundClip _spinLandSfx;
    public float[] _spinDownSfxDelay;
    public FCSoundClip[] _jpShuffleSfx;

    ParticleSystem[] _spinVfxPs;
    MaterialPropAnimatorV2 _spinVfxPropAnim;

    public static SupplyRunWheel instance;

    [Header("Debug")]
    public bool _debugSpin;
    public bool _debugSetTarget;
    public GameObject _resetSpinButton;
    [HideInInspector]
    public bool _isTutorial;

    /// <summary>
    /// Keeps a single instance by destroying any later copy.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
    }

    protected override void OnBeforeShow()
    {
        base.OnBeforeShow();

        // Debug flags are cleared on each show, so a debug target or a spin without closing does
        // not carry over.
        _debugSpin = false;
        _debugSetTarget = false;
        _resetSpinButton.SetActive(false);

        // Starts at zero scale so the scale-in tween in Init grows the window from nothing.
        _animRoot.localScale = Vector3.zero;
    }

    /// <summary>
    /// Returns the tween so PostSpinCor can wait for the scale-out to finish.
    /// </summary>
    Tween TransitionWindow(bool transIn)
    {
        _spinVfx.gameObject.SetActive(false);

        Vector3 endScale = Vector3.zero;
        float scaleTime = _scaleOutTime;
        if (transIn)
        {
            endScale = Vector3.one;
            scaleTime = _scaleInTime;
        }

        var scaleTween = _animRoot.DOScale(endScale, scaleTime);
        return scaleTween;
    }

    /// <summary>
    /// Also called again by ResetWheel. _runType, _tuning and _activeHeroId must be set before
    /// SetupJackpotCards and CreateCards, which read them.
    /// </summary>
    public void Init(int runType, SupplyRunWindow supplyRunWindow)
    {
        TransitionWindow(true);

        _runType = runType;
        _spinConfig = _spinConfigs[runType];

        _supplyRunWindow = supplyRunWindow;

        _tuning = HeroCollectDataCollector.instance._tuningObject;
        _pd = HeroCollectDataCollector.instance._pdObject;
        _activeHeroId = _supplyRunWindow._activeHeroId;
        _runModelIndex = _supplyRunWindow._viewedModelIndex;

        _spinRect = _cardRoot.GetComponent<RectTransform>();
        _startPos = _spinRect.anchoredPosition;

        _cardLayoutGroup = _cardRoot.GetComponent<HorizontalLayoutGroup>();
        // Example: width 200 and spacing 20 give 220, so _cutPosX is the start x minus 220.
        _cardDistance = _cardPrefab.GetComponent<RectTransform>().rect.width + _cardLayoutGroup.spacing;
        _cutPosX = _startPos.x - 1 * _cardDistance;

        // jp card references
        SetupJackpotCards();

        // spin reel cards
        CreateCards();

        if (FCMusicClip.IsValid(_music))
        {
            MusicController.instance.PlayBonusMusic(_music);
        }


        // SpinCor's vfx calls rely on these references.
        _spinVfxPropAnim = _spinVfx.GetComponent<MaterialPropAnimatorV2>();
        _spinVfxPs = _spinVfx.GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Tiers above the run type are shown locked. The tier equal to the run type gets the active
    /// hero's art, unless the hero's rarity differs, which logs an error and leaves the sprite
    /// unchanged.
    /// </summary>
    void SetupJackpotCards()
    {
        for (int i = 0; i < _jackpotCards.Length; i++)
        {
            _jackpotCards[i]._amountText.text = _tuning._supplyRunCosts[i]._jackpotAmount.ToString("N0");
            _jackpotCards[i]._lockedObj.SetActive(i > _runType);

            if (i == _runType)
            {
                if ((int)_tuning._tuningPerHero[_activeHeroId]._rarity != _runType)
                {
                    ZENLANIX.Debug.LogError("SupplyRunWheel:SetupJackpotCards - Active hero rarity does not match supply run type.\n Active Hero Id = " + _activeHeroId + " | Run Type = " + _runType);
                    continue;
                }

                _jackpotCards[i]._cardImage.sprite = _tuning._heroCardsById[_activeHeroId];
            }
        }
    }

    /// <summary>
    /// Each (amount, weight) tuning entry for the run type becomes one card, in tuning order. The
    /// amount is scaled by the VIP multiplier, and the weight goes into _cardWeights for
    /// SetTargetCard.
    /// </summary>
    void CreateCards()
    {
        _cards = new List<SupplyRunWheelCard>();
        _cardWeights = new WeightedItems<SupplyRunWheelCard>();

        int i = 0;
        foreach (var cardData in _tuning._supplyRunWheelTunings[_runType])
        {
            var cardTf = FCUtils.InstantiateAsChild(_cardPrefab.transform, _cardRoot, true);
            cardTf.gameObject.name = "Card " + i;
            var card = cardTf.GetComponent<SupplyRunWheelCard>();

            var rewardAmount = cardData.Key;
            var weight = cardData.Value;

            // vip multiplier
            rewardAmount *= Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._supplyRunMultiplier;

            // handle jackpot amounts
            SupplyRunWheelCard.SupplyRunCardType cardType = SupplyRunWheelCard.SupplyRunCardType.Generic;
            double fakeValue = 0;

            // Exact equality on the scaled amount. Example: an entry of 500 with multiplier 2
            // matches a jackpot of 1000. A matching card shows a decoy generic value until it is
            // revealed.
            if (rewardAmount == _tuning._supplyRunCosts[0]._jackpotAmount)
            {
                cardType = SupplyRunWheelCard.SupplyRunCardType.Common;
                fakeValue = GenerateGenericValue();
            }
            else if (rewardAmount == _tuning._supplyRunCosts[1]._jackpotAmount)
            {
                cardType = SupplyRunWheelCard.SupplyRunCardType.Rare;
                fakeValue = GenerateGenericValue();
            }
            else if (rewardAmount == _tuning._supplyRunCosts[2]._jackpotAmount)
            {
                cardType = SupplyRunWheelCard.SupplyRunCardType.Epic;
                fakeValue = GenerateGenericValue();
            }
            else
            {
                // add additive value to generic card
                rewardAmount += _tuning._supplyRunCosts[_runType]._genericAdditive;
            }
            
            card.SetData(rewardAmount, cardType, fakeValue);
            _cards.Add(card);
            _cardWeights.Add(card, weight);

            i++;
        }

        // The background colour is based on the displayed value. The jackpot image for the current
        // run type gets the hero's art.
        for (int i1 = 0; i1 < _cards.Count; i1++)
        {
            _cards[i1].SetGenericBg(_runType);
            _cards[i1]._jpCardImages[_runType].sprite = _tuning._heroCardsById[_activeHeroId];
        }
    }

    /// <summary>
    /// Draws raw tuning keys until one is non-zero and differs from all three jackpot amounts,
    /// compared before scaling. It then applies the same multiplier and additive as a generic card,
    /// so the decoy matches real generic values.
    /// </summary>
    double GenerateGenericValue()
    {
        double fakeValue = 0;
        while (fakeValue == 0 || 
               fakeValue == _tuning._supplyRunCosts[0]._jackpotAmount ||
               fakeValue == _tuning._supplyRunCosts[1]._jackpotAmount ||
               fakeValue == _tuning._supplyRunCosts[2]._jackpotAmount)
        {
            var randomIndex = Random.Range(0, _tuning._supplyRunWheelTunings[_runType].Count - 1);
            fakeValue = _tuning._supplyRunWheelTunings[_runType][randomIndex].Key;
        }

        // vip multiplier
        fakeValue *= Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._supplyRunMultiplier;
        // add additive value to generic card
        fakeValue += _tuning._supplyRunCosts[_runType]._genericAdditive;

        return fakeValue;
    }

    /// <summary>
    /// Each card flips only if its own type equals cardType.
    /// </summary>
    void RevealJackpots(SupplyRunWheelCard.SupplyRunCardType cardType)
    {
        for (int i = 0; i < _cards.Count; i++)
        {
            _cards[i].RevealJackpot(cardType);
        }
    }

    /// <summary>
    /// The debug path uses the inspector index and skips the reward grant, so _finalRewardAmount
    /// keeps its previous value.
    /// </summary>
    void SetTargetCard()
    {
        if (_debugSetTarget)
        {
            _winningCard = _cards[_targetCardIndex];
            _targetCardTf = _cards[_targetCardIndex].transform;
            _targetCardTf.gameObject.name = "target";

            return;
        }

        _winningCard = _cardWeights.GetRandomItem();

        for (int i = 0; i < _cards.Count; i++)
        {
            if (_cards[i] == _winningCard)
            {
                _targetCardIndex = i;
                _targetCardTf = _cards[_targetCardIndex].transform;
                _targetCardTf.gameObject.name = "target";
                break;
            }
        }

        // The reward is granted before any animation; the returned amount is held for OnAfterHide.
        _finalRewardAmount = _pd.GiveSupplyRunWheelRewards((SupplyRunType)_runType, _winningCard, _runModelIndex);
    }

    /// <summary>
    /// Clones tier jackpotIndex's card 2 * _centerIndex + 1 times and flies each clone to a slot
    /// next to the captured reel position. Each clone then swells and slams the shuffle root,
    /// shakes, moves onto the reel child with the same index, and is destroyed after 0.5 s. Each
    /// clone's chain also reveals the matching jackpot cards.
    /// </summary>
    void ShuffleOnJackpots(int jackpotIndex)
    {
        for (int i = 0; i < (_centerIndex * 2) + 1; i++)
        {
            // Each closure needs its own copy of the loop index.
            var index = i;
            var cardTf = FCUtils.InstantiateAsChild(_jackpotCards[jackpotIndex]._cardObject.transform, _jackpotCards[jackpotIndex]._cardObject.transform.parent, true);
            cardTf.SetParent(_shuffleRoot);

            var offsetPos = _shuffleTargetPos;
            // World-space spacing, so the window scale applies. Example: 220 * 2 * 0.5 puts clone
            // 2 220 units right.
            offsetPos.x += _cardDistance * i * _windowRoot.localScale.x;

            cardTf.DOMove(offsetPos, _shuffleTweenSpeed).OnComplete(() =>
            {
                _shuffleRoot.DOScale(_swellScale, _shuffleSwellTime).OnComplete(() =>
                {
                    _shuffleRoot.DOScale(Vector3.one, _shuffleSlamTime).SetDelay(0.1f).OnComplete(() =>
                    {
                        cardTf.DOShakeRotation(_shakeDuration, _shakeStr, _shakeVib).OnComplete(() =>
                        {
                            cardTf.SetParent(_cardRoot.GetChild(index));
                            cardTf.localPosition = Vector3.zero;
                            Destroy(cardTf.gameObject, 0.5f);

                            // The enum has Generic at 0, so tier 0 maps to Common.
                            RevealJackpots((SupplyRunWheelCard.SupplyRunCardType)jackpotIndex + 1);
                        });
                    });
                });
            });
        }
    }

    public void DoSpin()
    {
        // _didSpin is set before anything else, so a second call does nothing until ResetWheel.
        if (_isSpinning || _didSpin)
            return;

        _didSpin = true;

        _isTutorial = false;

        // Captured while the reel is still at rest, as the anchor for the shuffle clones.
        _shuffleTargetPos = _cardRoot.GetChild(0).position;

        SetTargetCard();

        _spinButton.GetComponent<Button>().interactable = false;

        StartCoroutine(SpinCor());
    }

    /// <summary>
    /// Each frame adds Time.fixedDeltaTime rather than the real frame time. Every phase therefore
    /// lasts a fixed number of frames and moves the reel a fixed distance per frame.
    /// </summary>
    IEnumerator SpinCor()
    {
        _isSpinning = true;

        _spinVfx.gameObject.SetActive(true);
        FadeSpinVfx(false, _vfxFadeInTime);

        float totalSpinIdleTime = _spinConfig._spinTime;

        float spinTime = 0;

        StartCoroutine(SfxTimerCor());

        while (spinTime < _spinUpTime)
        {
            spinTime += Time.fixedDeltaTime;

            // The curve value times _speed gives the step; mult is the curve value itself,
            // reaching 1 at full speed.
            var speed = _spinUpCurve.Evaluate(Mathf.Min(1, spinTime / _spinUpTime)) * _speed * Time.fixedDeltaTime;

            // spin vfx
            var mult = speed / (_speed * Time.fixedDeltaTime);
            SetSpinVfxSpeed(mult);

            var move = new Vector2(speed, 0);
            _spinRect.anchoredPosition -= move;

            if (_spinRect.anchoredPosition.x < _cutPosX)
            {
                CycleCard();
            }

            yield return null;
        }

        int shuffleIndex = 0;
        // One shuffle per tier from 0 up to the run type.
        while (shuffleIndex <= _runType)
        {
            // Example: _spinTime 4 and fractions [0.5, 0.8] fire shuffles at spinTime 2 and 3.2.
            while (spinTime < totalSpinIdleTime * _spinConfig._shuffleTimes[shuffleIndex])
            {
                spinTime += Time.fixedDeltaTime;

                var speed = _speed * Time.fixedDeltaTime;
                var move = new Vector2(speed, 0);
                _spinRect.anchoredPosition -= move;

                if (_spinRect.anchoredPosition.x < _cutPosX)
                {
                    CycleCard();
                }

                yield return null;
            }

            ShuffleOnJackpots(shuffleIndex);

            // play shuffle sfx
            if (FCSoundClip.IsValid(_jpShuffleSfx[shuffleIndex]))
            {
                AudioPlayer.instance.PlaySoundEffect(_jpShuffleSfx[shuffleIndex]);
            }

            shuffleIndex++;
        }

        while (spinTime < totalSpinIdleTime)
        {
            spinTime += Time.fixedDeltaTime;

            var speed = _speed * Time.fixedDeltaTime;
            var move = new Vector2(speed, 0);
            _spinRect.anchoredPosition -= move;

            if (_spinRect.anchoredPosition.x < _cutPosX)
            {
                CycleCard();
            }

            yield return null;
        }

        // cut cards
        List<Transform> cutCards = new List<Transform>();
        // Example: 12 children, target at sibling 1, _centerIndex 2 gives start -1; Mod then maps
        // -1..3 to 11, 0, 1, 2, 3.
        var start = (_targetCardTf.GetSiblingIndex() - _centerIndex) % _cardRoot.childCount;
        for (int i = start; i <= start + (_centerIndex * 2); i++)
        {
            var index = HelperMethods.Mod(i, _cardRoot.childCount);
            cutCards.Add(_cardRoot.GetChild(index));
        }

        var children = _cardRoot.childCount;
        // Inserting in reverse at one fixed index leaves the clones in their original order.
        for (int i = cutCards.Count - 1; i >= 0; i--)
        {
            var cutCardTf = FCUtils.InstantiateAsChild(cutCards[i], _cardRoot, true);
            // Example: _spinDownCards 20, 12 children and 5 cut cards give 8 - 1 * 5 = 3.
            var index = _spinDownCards % children - (_spinDownCards / children) * cutCards.Count;
            cutCardTf.SetSiblingIndex(index);
            // Added to _cards so ResetWheel destroys them; they are not in _cardWeights, so they
            // can never be picked.
            _cards.Add(cutCardTf.GetComponent<SupplyRunWheelCard>());

            // Matches by transform to find the winner's clone, which gets the landing vfx and
            // focus.
            if (cutCards[i] == _winningCard.transform)
            {
                _winningCloneTf = cutCardTf;
            }
        }

        float spinDownDistance = _spinDownCards * _cardDistance;
        float disCovered = 0;

        // Re-evaluated every frame with the reel's current offset past _cutPosX. The loop ends
        // once the covered distance plus that offset reaches spinDownDistance.
        while (disCovered < spinDownDistance - (_spinRect.anchoredPosition.x - _cutPosX))
        {
            var speed = _spinDownCurve.Evaluate(Mathf.Min(1, disCovered / spinDownDistance)) * _speed * Time.fixedDeltaTime;

            // spin vfx
            var mult = speed / (_speed * Time.fixedDeltaTime);
            SetSpinVfxSpeed(mult);

            var move = new Vector2(speed, 0);
            _spinRect.anchoredPosition -= move;
            disCovered += speed;

            if (_spinRect.anchoredPosition.x < _cutPosX)
            {
                CycleCard();
            }

            yield return null;
        }

        // play land sfx
        if (FCSoundClip.IsValid(_spinLandSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_spinLandSfx);
        }

        // spin vfx
        _winningCloneTf.GetComponent<SupplyRunWheelCard>().ActivateVfx();
        FadeSpinVfx(true, _vfxFadeOutTime);

        _isSpinning = false;

        // A debug spin leaves the window open.
        if (!_debugSpin)
        {
            StartCoroutine(PostSpinCor());
        }
    }

    /// <summary>
    /// Moving the first child to the end reflows the layout one card left; shifting the reel right
    /// by _cardDistance cancels that jump.
    /// </summary>
    void CycleCard()
    {
        _cardRoot.GetChild(0).SetAsLastSibling();
        var move = new Vector2(_cardDistance, 0);
        _spinRect.anchoredPosition += move;
    }

    IEnumerator PostSpinCor()
    {
        // The layout is disabled so that removing the clone from the reel does not reflow the
        // other cards.
        _cardLayoutGroup.enabled = false;
        _winningCloneTf.SetParent(_shuffleRoot);
        _winningCloneTf.DOScale(new Vector3(1.5f, 1.5f, 1f), FOCUS_ANIM_TIME);
        yield return new WaitForSeconds(_postSpinDelay);

        MusicController.instance.PlaySavedMusic();

        // Waits for the scale-out to finish before closing.
        yield return TransitionWindow(false).WaitForCompletion();

        _isTutorial = false;
        CloseButton();
    }

    /// <summary>
    /// Uses real Time.deltaTime, unlike SpinCor. The loop clip's source arrives through the
    /// callback and is faded over 0.2 s only if the spin-down clip is valid.
    /// </summary>
    IEnumerator SfxTimerCor()
    {
        // sfx spin up
        if (FCSoundClip.IsValid(_spinUpSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_spinUpSfx);
        }

        AudioSource spinLoopSource = null;
        if (FCSoundClip.IsValid(_spinLoopSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_spinLoopSfx, callback0: (source) =>
            {
                spinLoopSource = source;
            });
        }

        float t = 0;
        while (t < _spinDownSfxDelay[_runType])
        {
            t += Time.deltaTime;
            yield return null;
        }

        // play sfx spin down
        if (FCSoundClip.IsValid(_spinDownSfx))
        {
            AudioPlayer.instance.PlaySoundEffect(_spinDownSfx);

            if (spinLoopSource != null)
            {
                AudioPlayer.instance.FadeAudioSource(spinLoopSource, 0.2f, 0);
            }
        }
    }

    /// <summary>
    /// A multiplier of 1 means the particles move at full speed.
    /// </summary>
    void SetSpinVfxSpeed(float mult)
    {
        for (int i = 0; i < _spinVfxPs.Length; i++)
        {
            var velModule = _spinVfxPs[i].velocityOverLifetime;
            velModule.speedModifierMultiplier = mult;
        }
    }

    void FadeSpinVfx(bool isOut, float duration)
    {
        _spinVfxPropAnim.Fade(isOut, duration);
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();

        // Closing without a spin pays nothing.
        if (_didSpin)
        {
            _supplyRunWindow.CollectRunReward(_finalRewardAmount);
        }
    }

    /// <summary>
    /// Destroys every card, clones included, resets the reel position and re-runs Init, which
    /// scales the window in and restarts the music again.
    /// </summary>
    public void ResetWheel()
    {
        for (int i = _cards.Count - 1; i >= 0; i--)
        {
            Destroy(_cards[i].gameObject);
        }

        _spinRect.anchoredPosition = _startPos;
        Init(_runType, _supplyRunWindow);
        _spinButton.GetComponent<Button>().interactable = true;
        _didSpin = false;
    }

    /// <summary>
    /// Hiding is blocked during the tutorial and while the reel is moving.
    /// </summary>
    protected override bool CanHide()
    {
        return !_isTutorial && !_isSpinning;
    }
}
