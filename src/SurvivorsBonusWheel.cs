/*
 * Drives the on-screen survivors bonus wheel. It builds the wheel's slices from the mechanic's
 * starting slice set, reveals the hero after an intro, and runs a spin whenever the button is
 * pressed while CanSpin is true. Its public methods take results one step at a time: spins, bonus
 * credits, winnings, replacement slice sets and survivor states. The wheel itself keeps only
 * display state and the running totals it shows. Winnings play a burst from the shared coin pile,
 * whose wind and explosion settings are overridden while the wheel exists and put back afterwards.
 * Hide plays the outro, raises the fade event and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SurvivorsBonusWheel : BonusWheelBaseV2 
{
    private SlotMachine _sm;
    /// <summary>
    /// Mechanic whose precomputed starting slice set and bonus credits Init reads to build the
    /// display.
    /// </summary>
    private SurvivorsBonusWheelMechanic _model;

    [SerializeField] private Color _survivorDisabledColor;
    [SerializeField] private Color _survivorEnabledColor;

    [Header("Survivors")]
    public SurvivorSettings[] _survivorSettings = new SurvivorSettings[0];
    /// <summary>
    /// Per-survivor latch, sized in Init to match _survivorSettings; the first SetSurvivorEnabled
    /// call for an index sets it, and later calls for that index are ignored.
    /// </summary>
    private bool[] _survivorsActivated = new bool[0];

    [Header("UI")]
    [SerializeField] private TextBoxProxy _winningsText;
    [SerializeField] private TextBoxProxy _spinsText;
    [SerializeField] private TextBoxProxy _bonusCreditsText;
    /// <summary>
    /// Displayed running total; it only advances when a count-up finishes.
    /// </summary>
    private double _winnings = 0;
    private double _bonusCredits = 0;

    [Header("Slices")]
    [SerializeField] private BonusWheelSlice[] _amountSlicePrefabs;
    [SerializeField] private BonusWheelSlice _extraWheelSpinsSlicePrefab;
    [SerializeField] private BonusWheelSlice _teamUpSlicePrefab;
    [SerializeField] private BonusWheelSlice _jackpotSlicePrefab;
    
    [SerializeField] private Color[] _amountSliceColors = new Color[0];
    [SerializeField] private Color _extraWheelSpinsSliceColor;
    [SerializeField] private Color _teamUpSliceColor;
    [SerializeField] private Color _jackpotSliceColor;
    
    [Header("Wheel")]
    [SerializeField] private Animator _spinTextAnimator;

    [Header("Intro")]
    [SerializeField] private Animator _animator;
    [SerializeField] private Animator _heroIntroAnimator;
    [SerializeField] private float _dissolveEffectDuration = 1f;
    [SerializeField] private float _introAnimationDuration = 1.733f;

    [Header("Outro")]
    [SerializeField] private GameEvent _playFadeEvent;
    [SerializeField] private float _fadeDelay = 0.18f;
    [SerializeField] private float _outroAnimationDuration = 1f;

    [Header("TeamUp")]
    [SerializeField] private Animator _teamUpAnimator;
    [SerializeField] private float _teamUpAnimationDuration = 1f;
    /// <summary>
    /// Survivor enabled without team-up; the hero intro uses its number as an animator trigger
    /// name.
    /// </summary>
    private int _playerSurvivor;

    [Header("Zombies")]
    [SerializeField] private SkeletonAnimation _zombieArmSkeletonAnimation;

    [Header("Events")]
    [SerializeField] private GameEvent _wheelSpinStartEvent;
    [SerializeField] private GameEvent _wheelSpinStopEvent;

    [Header("CoinPile")]
    [SerializeField] private float _coinPileWindForce = -300f;
    [SerializeField] private CoinPileController.Range _coinPileAmount;
    [SerializeField] private float _coinPileCountUpDelay = 0.75f;
    [SerializeField] private float _coinPileCountDuration = 0.6f;
    private CoinPileController _coinPile;
    /// <summary>
    /// Original wind and explosion values of the shared pile, captured on the first win so
    /// OnDestroy can put them back.
    /// </summary>
    private float _coinPileMainCache;
    private CoinPileController.Range _coinPileAmountCache;
    private bool _coinPileSettingsCached;

    public Action SpinStart;
    public Action SpinComplete;

    /// <summary>
    /// Starts at 0 and only changes by deltas, so Init's UpdateSpins(STARTING_SPINS) brings it to
    /// 3, and calling Init twice would double it.
    /// </summary>
    private int _spins = 0;
    private bool _canSpin = false;

    /// <summary>
    /// Needs the mechanic to have filled _initialSliceSet and _credits already, since the slices
    /// and bonus text are built from them. Slice values are cast to int only to pick the prefab and
    /// colour; the prize keeps the full double value.
    /// </summary>
    public void Init()
    {
        _sm = SlotMachine.instance;
        _model = _sm._model.GetCustomMechanics<SurvivorsBonusWheelMechanic>();

        _survivorsActivated = new bool[_survivorSettings.Length];
        UpdateSpins(SurvivorsBonusWheelMechanic.STARTING_SPINS);
        UpdateBonus(_model._credits);
        SetAllSurvivorsEnabled(false);

        Int32 sliceCount = _model._initialSliceSet.Length;
        BonusWheelSlice[] slices = new BonusWheelSlice[sliceCount];
        BonusWheelPrize[] prizes = new BonusWheelPrize[sliceCount];
        // _sliceColors is inherited state, rebuilt here at the new slice count.
        _sliceColors = new Color[sliceCount];

        for (Int32 i = 0; i < sliceCount; i++)
        {
            BonusWheelPrizeType sliceType = _model._initialSliceSet[i].type;
            double sliceValue = _model._initialSliceSet[i].value;

            slices[i] = GetSlicePrefab(sliceType, (int)sliceValue);
            prizes[i] = new BonusWheelPrize(sliceType, sliceValue);
            _sliceColors[i] = GetSliceColor(sliceType, (int)sliceValue);
        }

        SetSlicePrizes(slices, prizes);
    }
    
    public override void Awake()
    {
        // Resets the wheel to the world origin; CoinPileAwake needs SpewManager.instance to exist
        // by the time this object wakes.
        transform.position = Vector3.zero;
        CoinPileAwake();
    }

    private void OnEnable()
    {
        // Runs on every enable, so a wheel that is enabled again replays the hero reveal and sets
        // CanSpin to true again.
        StartCoroutine(PlayHeroIntroEffect());
    }

    private void Start()
    {
        if (_zombieArmSkeletonAnimation != null)
        {
            SkeletonAnimation.PlayAnimation(_zombieArmSkeletonAnimation, false, null, 0.5f);
        }
    }

    /// <summary>
    /// Restores the shared coin pile that SetCoinPileSettings overrode; if no win was ever paid,
    /// nothing was cached and the pile is left as it is.
    /// </summary>
    private void OnDestroy()
    {
        if (_coinPileSettingsCached)
        {
            _coinPile._windZone.windMain = _coinPileMainCache;
            _coinPile._explosionPower = _coinPileAmountCache;
        }
    }

    public void Hide()
    {
        _animator.SetTrigger("Hide");

        // The coroutine runs on this object, so deactivating it before the delays end stops the
        // sequence and the object is not destroyed.
        StartCoroutine(DestroyAfterHideCor());
    }

    private IEnumerator DestroyAfterHideCor()
    {
        // Total time before destruction is _outroAnimationDuration + _fadeDelay, which is 1.18 s
        // with the defaults; the fade event is raised between the two waits.
        yield return new WaitForSeconds(_outroAnimationDuration);

        if (_playFadeEvent != null)
        {
            _playFadeEvent.Raise();
        }

        yield return new WaitForSeconds(_fadeDelay);

        Destroy(gameObject);
    }
    
    public void UpdateSpins(Int32 spinsDelta)
    {
        // Adds a delta rather than setting a total: with 3 spins, a delta of -1 shows 2.
        _spins += spinsDelta;
        _spinsText.text = _spins.ToString();
    }

    public void UpdateBonus(Double bonus)
    {
        // Sets an absolute value. The letter index chosen from this amount is also used by the
        // winnings count-up, so both texts share one short-notation scale.
        _bonusCredits = bonus;
        Int32 letterIndex = HelperMethods.GetLetterIndex(_bonusCredits);
        _bonusCreditsText.text = HelperMethods.ConvertToShortNumberNotation(_bonusCredits, out int _, letterIndex);
    }

    public Boolean CanSpin
    {
        get { return _canSpin; }
        // Every assignment fires the show or hide trigger, even when the value does not change.
        set
        {
            _canSpin = value;
            CanSpinChanged();
        }
    }

    /// <summary>
    /// Ignored while CanSpin is false. The button stays non-interactable until SpinCor turns it
    /// back on, so repeated presses cannot start a second spin meanwhile.
    /// </summary>
    public void Spin(Button button)
    {
        if (CanSpin)
        {
            button.interactable = false;
            StartCoroutine(SpinCor(button));
        }
    }

    private IEnumerator SpinCor(Button spinButton)
    {
        if (SpinStart != null)
        {
            SpinStart();
        }

        if (_wheelSpinStartEvent != null)
        {
            _wheelSpinStartEvent.Raise();
        }
        
        // Waits for the inherited DoSpin to finish, then a fixed 1 s, before the button returns
        // and completion is announced.
        yield return StartCoroutine(DoSpin());

        yield return new WaitForSeconds(1f);

        // The button becomes interactable before the SpinComplete listeners and the stop event
        // run.
        spinButton.interactable = true;

        if (SpinComplete != null)
        {
            SpinComplete();
        }
        
        if (_wheelSpinStopEvent != null)
        {
            _wheelSpinStopEvent.Raise();
        }
    }

    private void CanSpinChanged()
    {
        if (CanSpin)
        {
            _spinTextAnimator.SetTrigger("show");
        }
        else
        {
            _spinTextAnimator.SetTrigger("hide");
        }
    }

    /// <summary>
    /// Replaces only the slices whose type or amount differ from the ones shown. Each replacement
    /// is a new instance placed at the same angle while the old slice fades out. Returns true when
    /// at least one slice changed. data must not be longer than the current slice list, because
    /// each index is compared against it.
    /// </summary>
    public Boolean SetNewSliceSet(SurvivorsBonusWheelMechanic.WheelSliceData[] data)
    {
        Int32 sliceCount = data.Length;
        BonusWheelSlice[] slices = new BonusWheelSlice[sliceCount];
        BonusWheelPrize[] prizes = new BonusWheelPrize[sliceCount];
        _sliceColors = new Color[sliceCount];

        Boolean hasTeamUpSlice = false;
        for (Int32 i = 0; i < sliceCount; i++)
        {
            BonusWheelPrizeType sliceType = data[i].type;
            double sliceValue = data[i].value;
            Color sliceColor = GetSliceColor(sliceType, (int)sliceValue);

            slices[i] = GetSlicePrefab(sliceType, (int)sliceValue);
            prizes[i] = new BonusWheelPrize(sliceType, sliceValue);
            _sliceColors[i] = sliceColor;
            
            // Compares doubles exactly. _slices is only updated after a fade ends, so a second
            // call made during a fade still compares against the outgoing slice.
            if (_slices[i]._type != sliceType || _slices[i]._amount != sliceValue)
            {
                hasTeamUpSlice = true;
                BonusWheelSlice newSlice = Instantiate(GetSlicePrefab(sliceType, (int)sliceValue));
                newSlice.name += " (new slice)";
                newSlice._t.SetParent(_spinRoot.transform, false);
                // The sibling index i + 1 and the rotation _sliceDistance * i give the new slice
                // the draw order and angle of slot i. For example, slot 3 with a spacing of 20
                // degrees sits at 60 degrees.
                newSlice._t.SetSiblingIndex(i + 1);
                newSlice._t.localPosition = Vector3.zero;
                newSlice._t.localRotation = Quaternion.Euler(0, 0, _sliceDistance * i);
                newSlice.SetData(i, sliceColor, sliceValue, sliceType, false);
                StartCoroutine(SliceTransitionRoutine(i, newSlice));
            }
        }

        return hasTeamUpSlice;
    }

    /// <summary>
    /// Fades the old slice's alpha linearly from 1 to 0 over _dissolveEffectDuration (0.75 after a
    /// quarter of it), then destroys the slice and puts newSlice in its slot. With a duration of
    /// zero or less, the loop is skipped and the swap happens at once, within the StartCoroutine
    /// call.
    /// </summary>
    private IEnumerator SliceTransitionRoutine(Int32 sliceIndex, BonusWheelSlice newSlice)
    {
        float time = 0f;
        // Copies the colour so only its alpha changes; the starting alpha is overwritten on the
        // first frame.
        Color newColor = _slices[sliceIndex]._slice.color;
            
        while (time < _dissolveEffectDuration)
        {
            newColor.a = 1 - (time / _dissolveEffectDuration);
            _slices[sliceIndex]._slice.color = newColor;
            time += Time.deltaTime;
            yield return null;
        }

        newColor.a = 0;
        _slices[sliceIndex]._slice.color = newColor;
            
        Destroy(_slices[sliceIndex].gameObject);

        _slices[sliceIndex] = newSlice;
    }

    private BonusWheelSlice GetSlicePrefab(BonusWheelPrizeType type, Int32 value)
    {
        // The value is clamped to 1..prefab count for every type, but only CoinValue uses it.
        // Value n maps to prefab n-1, so 7 with 5 prefabs uses index 4, and 0 uses index 0.
        value = Mathf.Clamp(value, 1, _amountSlicePrefabs.Length);
        
        switch (type)
        {
            case BonusWheelPrizeType.CoinValue:
                if (_amountSlicePrefabs[value - 1] != null)
                {
                    return _amountSlicePrefabs[value - 1];
                }
                
                // An empty entry falls forward to the next filled entry at a higher value; if none
                // follows, the method returns null.
                for (Int32 i = value - 1, length = _amountSlicePrefabs.Length; i < length; i++)
                {
                    if (_amountSlicePrefabs[i] != null)
                    {
                        return _amountSlicePrefabs[i];
                    }
                }

                break;
            case BonusWheelPrizeType.Jackpot:
                return _jackpotSlicePrefab;
            case BonusWheelPrizeType.TeamUp:
                return _teamUpSlicePrefab;
            case BonusWheelPrizeType.ExtraWheelSpins:
                return _extraWheelSpinsSlicePrefab;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        return null;
    }

    /// <summary>
    /// Unlike the prefab lookup, coin colours have no fallback for empty entries; the other types
    /// ignore value.
    /// </summary>
    private Color GetSliceColor(BonusWheelPrizeType type, Int32 value)
    {
        switch (type)
        {
            case BonusWheelPrizeType.CoinValue:
                value = Mathf.Clamp(value, 1, _amountSliceColors.Length);
                return _amountSliceColors[value - 1];
            case BonusWheelPrizeType.Jackpot:
                return _jackpotSliceColor;
            case BonusWheelPrizeType.TeamUp:
                return _teamUpSliceColor;
            case BonusWheelPrizeType.ExtraWheelSpins:
                return _extraWheelSpinsSliceColor;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Only the first call per survivor has an effect; later calls, even with a different enable
    /// value, do nothing. A team-up call shows the walkie and plays the team-up effect. Any other
    /// call records this survivor as the player for the hero intro and shows its hero text.
    /// </summary>
    public void SetSurvivorEnabled(Int32 survivor, Boolean enable, Boolean teamUp = false)
    {
        if (!_survivorsActivated[survivor])
        {
            _survivorsActivated[survivor] = true;
            _survivorSettings[survivor].portraitBackplateImage.color = enable ? _survivorEnabledColor : _survivorDisabledColor;
            _survivorSettings[survivor].portraitImage.color = enable ? _survivorEnabledColor : _survivorDisabledColor;
            _survivorSettings[survivor].arrowImage.color = enable ? _survivorSettings[survivor].arrowEnabledColor : _survivorSettings[survivor].arrowDisabledColor;
            
            if (teamUp)
            {
                _survivorSettings[survivor].walkieObj.SetActive(true);
                StartCoroutine(PlayTeamUpEffect(survivor));
            }
            else
            {
                _playerSurvivor = survivor;
                _survivorSettings[survivor].heroTextObj.SetActive(true);
            }
        }
    }

    public void SetAllSurvivorsEnabled(Boolean enable)
    {
        // Only recolours and leaves the activation latch alone, so survivors can still be enabled
        // one by one afterwards.
        for (Int32 i = 0, length = _survivorSettings.Length; i < length; i++)
        {
            _survivorSettings[i].portraitBackplateImage.color = enable ? _survivorEnabledColor : _survivorDisabledColor;
            _survivorSettings[i].portraitImage.color = enable ? _survivorEnabledColor : _survivorDisabledColor;
            _survivorSettings[i].arrowImage.color = enable ? _survivorSettings[i].arrowEnabledColor : _survivorSettings[i].arrowDisabledColor;
        }
    }

    /// <summary>
    /// Fires the animator trigger named after the index, for example "teamup_2", and runs the
    /// survivor's particles for _teamUpAnimationDuration.
    /// </summary>
    private IEnumerator PlayTeamUpEffect(Int32 survivor)
    {
        _teamUpAnimator.SetTrigger("teamup_" + survivor);
        _survivorSettings[survivor].teamUpParticlePlayer.PlayEffect(true);

        yield return new WaitForSeconds(_teamUpAnimationDuration);

        _survivorSettings[survivor].teamUpParticlePlayer.PlayEffect(false);
    }

    /// <summary>
    /// Uses _playerSurvivor as the trigger name, for example "1". The player survivor must
    /// therefore be set within _introAnimationDuration of enabling, or the default 0 is used.
    /// Spinning is allowed one second after the trigger.
    /// </summary>
    private IEnumerator PlayHeroIntroEffect()
    {
        yield return new WaitForSeconds(_introAnimationDuration);

        _heroIntroAnimator.SetTrigger(_playerSurvivor.ToString());

        yield return new WaitForSeconds(1f);

        CanSpin = true;
    }

    public void PlaySurvivorPortraitVFX(Int32 survivor)
    {
        _survivorSettings[survivor].portraitVFXPlayer.Play(true);
    }
    
    /// <summary>
    /// Starts the coin burst and the count-up without waiting, so control returns to the caller at
    /// once.
    /// </summary>
    public void UpdateWinnings(Double delta, Boolean jackpot = false)
    {
        StartCoroutine(UpdateWinningsRoutine(delta, jackpot));
    }

    private IEnumerator UpdateWinningsRoutine(Double delta, Boolean jackpot)
    {
        SetCoinPileSettings();
        _coinPile.Explode(jackpot ? 1f : 0f, _spinRoot.transform.position, "Minigame");
        // Runs on Brain, so the wind is restored even if this wheel is destroyed before the spew
        // ends.
        Brain.instance.StartCoroutine(CleanupCoinPile());

        yield return new WaitForSeconds(_coinPileCountUpDelay);

        StartCoroutine(WinningsTextCountUpRoutine(delta));
    }
    
    /// <summary>
    /// Counts the text from the current total to total + delta over _coinPileCountDuration,
    /// interpolating in float, then writes the exact double end value. _winnings only advances at
    /// the end, so overlapping count-ups start from the same value, though each delta is still
    /// added.
    /// </summary>
    private IEnumerator WinningsTextCountUpRoutine(double delta)
    {
        int letterIndex = HelperMethods.GetLetterIndex(_bonusCredits);

        var winningsStart = _winnings;
        var winningsEnd = _winnings + delta;
        float winningsAnimated = 0f;
        for (float time = 0f; time < _coinPileCountDuration; time += Time.deltaTime) 
        {
            winningsAnimated = Mathf.Lerp((float)winningsStart, (float)winningsEnd, time / _coinPileCountDuration);
            _winningsText.text = HelperMethods.ConvertToShortNumberNotation(winningsAnimated, out var _, letterIndex);
            yield return null;
        }
        _winningsText.text = HelperMethods.ConvertToShortNumberNotation(winningsEnd, out _, letterIndex);

        _winnings += delta;
    }

    private void CoinPileAwake()
    {
        _coinPile = SpewManager.instance._pile;
    }

    /// <summary>
    /// Caches the pile's original values on the first win only, so overlapping wins keep the
    /// original values for the restore.
    /// </summary>
    private void SetCoinPileSettings()
    {
        _coinPile.SetTarget(_winningsText.transform.position);
        if (!_coinPileSettingsCached)
        {
            _coinPileMainCache = _coinPile._windZone.windMain;
            _coinPileAmountCache = _coinPile._explosionPower;
            _coinPileSettingsCached = true;
        }
        // The overrides are reapplied on every win, because CleanupCoinPile puts the wind back
        // after each burst.
        _coinPile._windZone.windMain = _coinPileWindForce;
        _coinPile._explosionPower = _coinPileAmount;
    }

    private IEnumerator CleanupCoinPile()
    {
        // Polls once per frame until the pile reports no active spew. Only the wind is restored
        // here; the explosion power is restored in OnDestroy.
        while (_coinPile._hasActiveSpew)
            yield return null;
        _coinPile._windZone.windMain = _coinPileMainCache;
    }

    /// <summary>
    /// Per-survivor UI references and arrow colours, indexed by the survivor number passed to
    /// SetSurvivorEnabled and the other survivor methods.
    /// </summary>
    [Serializable]
    public struct SurvivorSettings
    {
        public Image portraitBackplateImage;
        public Image portraitImage;
        public Image arrowImage;
        public GameObject heroTextObj;
        public GameObject walkieObj;
        public Color arrowEnabledColor;
        public Color arrowDisabledColor;
        public ParticlePlayer teamUpParticlePlayer;
        public VFXPlayer portraitVFXPlayer;
    }
}
