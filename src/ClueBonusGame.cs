/*
 * Runs a pick-a-chest bonus round whose outcome is read step by step from a model built from a
 * weights text asset. Awake builds the model and the prize panels. Start syncs winnings, creates
 * one chest per pick button and runs either a tween intro or an animator intro. Each accepted
 * click advances _currentStep, reads that step's prize and animates it onto the panels. Reaching
 * the model's last step switches _state to Ending, reveals the unpicked prizes and shows the end
 * screen; the collect button then tears the round down. Two presentation paths share this flow: an
 * animator path selected by _useAnimationController, and a tween-only path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// High level behaviours for the clue bonus game. Manages session data and gameplay behaviours. 
/// </summary>
public class ClueBonusGame : MiniGameBase
{
    #region Enums#
    /// <summary>
    /// Starting is the default value of _state, so clicks are rejected until StartNewRound or
    /// SetStatePlaying sets Playing; CheckCompletion sets Ending, which blocks further picks and
    /// repeated completion.
    /// </summary>
    public enum State { Starting, Playing, Ending }
    #endregion

    #region Serialized#
    [Header("Game config")]
    [SerializeField] public TextAsset _configWeights;

    [Divider("white", 2), Header("Gameplay objects")]
    [SerializeField] public ProgressivePickChest _chestPrefab;
    [SerializeField] public bool _useSizedChests = false;
    [SerializeField] public ProgressivePickChest[] _sizedChestPrefabs;

    /// <summary>
    /// Only used when _useSizedChests is set. Button index b takes the first cutoff i with b &lt;
    /// cutoff; indexes past every cutoff fall back to size 0. With cutoffs {3, 6}, buttons 0–2 use
    /// size 0, buttons 3–5 use size 1, and button 6 and later use size 0.
    /// </summary>
    [SerializeField] public int[] _sizedIndexCutoffs;

    [SerializeField] public ProgressivePickPrize _prizePrefab;
    [SerializeField] public ClueBonusGamePanel _panelPrefab;

    [SerializeField] public Transform _panelsRoot;
    /// <summary>
    /// These arrays are indexed by panel or prize index, so each needs an entry for every panel
    /// that can be hit.
    /// </summary>
    [SerializeField] public Sprite[] _panelsSprite;
    [SerializeField] public Color[] _panelsColors;
    [SerializeField] public ParticleSystem[] _pickVFX;
    [SerializeField] public ParticleSystem[] _landVFX;
    [SerializeField] public ParticleSystem[] _trailVFX;
    [SerializeField] public ParticleSystem[] _winVFX;

    /// <summary>
    /// Indexed 0–4 by the numbered prizes; Wild and Bump both reuse entry 3.
    /// </summary>
    [SerializeField] public FCSoundClip[] _pickSVX;
    /// <summary>
    /// Not serialized; Start builds it with one clip per initial prize, played when a bump reaches
    /// that panel.
    /// </summary>
    FCSoundClip[] _bumpSVX;
    [SerializeField] public FCSoundClip _prizeTrailSfx;
    [SerializeField] public FCSoundClip _prizeTrailSfxFinal;
    [SerializeField] public FCSoundClip _prizeHitsPanel;
    [SerializeField] public Transform _bumpSprite;
    [SerializeField] public PickGameButton[] _pickButtons;
    /// <summary>
    /// Replaces _pickButtons when the display is not widescreen and this array is non-empty.
    /// </summary>
    [SerializeField] public PickGameButton[] _pickButtonsTablet;
    /// <summary>
    /// One entry per chest; AnimateChestsShow delays each chest by group × 0.1 s, so group 3 pops
    /// in after 0.3 s.
    /// </summary>
    [SerializeField] public int[] _chestAnimGroups;

    [SerializeField] public Transform _prizeViewsRoot;

    [SerializeField] public ParticleSystem _highlightFx;

    [Header("UI config")]
    [SerializeField] public RectTransform _uiRoot;
    [SerializeField] public MiniGameTopBar _topBarPrefab;
    [SerializeField] public bool _premadePanels;
    [SerializeField] public Transform _gameAreaRoot;
    [SerializeField] public Transform _introRoot;
    [SerializeField] public TextBoxProxy _bonusPointsBaseText;
    [SerializeField] public float _introDelay;
    [SerializeField] public float _prizeRevealDelay;
    [SerializeField] public float _endScreenDelay;
    #endregion


    #region Not Serialized
    /// <summary>
    /// Panel i shows prize i of step 0. On the premade and animator paths it is filled in the
    /// inspector; otherwise InitUI fills it.
    /// </summary>
    public List<ClueBonusGamePanel> _panels = new List<ClueBonusGamePanel>();

    ClueBonusGameModel _model;
    List<ProgressivePickChest> _chests = new List<ProgressivePickChest>();
    List<ProgressivePickPrize> _prizeViews = new List<ProgressivePickPrize>();

    /// <summary>
    /// Index into _model._steps. Step 0 is the starting state, and each accepted pick increments
    /// before reading, so the first pick shows step 1. The round ends when the index reaches
    /// _steps.Count - 1.
    /// </summary>
    int _currentStep;

    MiniGameTopBar _topBar;

    TextBoxProxy _hintLabel;

    State _state;

    /// <summary>
    /// Set by CollectButtonPressed so the delayed end tune in ShowEndScreen does not start after
    /// the player has collected.
    /// </summary>
    bool _closingGame;

    /// <summary>
    /// Cooldown applied after every accepted pick. It is copied into _pickChestDelay, which Update
    /// counts down.
    /// </summary>
    public float _pickBlockTime;
    public float _defaultPrizeTweenDelay = 0.5f;
    float _pickChestDelay;
    /// <summary>
    /// Starts at 0, so the first highlight spawns on the first Playing frame; afterwards it is
    /// reset to 2–4 s.
    /// </summary>
    float _highLightTime;

    /// <summary>
    /// Passed to the audio player so the coin fountain stops this many seconds before the long end
    /// tune finishes.
    /// </summary>
    [SerializeField] private float _almostFinishCbDelta = 1.5f;

    /// <summary>
    /// Raised after the step has advanced and before any prize visuals start.
    /// </summary>
    public event Action<ClueBonusGame, ProgressivePickChest, ClueBonusGameModel.Prize> OnChestPick;
    public event Action<ClueBonusGame> OnStart;
    #endregion


    #region Unity Functions
    /// <summary>
    /// In edit mode only the base setup runs. In play mode this builds the model, records the reel
    /// holder position and builds the panels for the active presentation path.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (!Application.isPlaying)
            return;

        // The model must exist before InitUI or InitUIForAnimator runs, because both read
        // _model._steps[0].
        _model = new ClueBonusGameModel(_configWeights.text, _useCustomBonusFromSymbolsPrizeBase);
        _trackingVal1 = _model.PrizeBase;
        _minigameBetSize = _model.PrizeBase;
        // The reel holder's start position is stored so SpineBgIntroCor can slide the reels away
        // and snap them back.
        _reelHolderTf = SlotMachine.instance._reelsHolder;
        _reelsStartPos = _reelHolderTf.position;
        if (_useAnimationController)
            InitUIForAnimator();
        else
            InitUI();

        if (FCSoundClip.IsValid(_introSound))
        {
            // The playing source is kept so SkipIntro can fade the intro sound out early.
            AudioPlayer.instance.PlaySoundEffect(_introSound, 0f, 1f, (source) => _introSource = source);
        }
    }

    protected override void Start()
    {
        if (!Application.isPlaying)
            return;

        base.Start();
        
        // Winnings come from the model before any pick is made, so the coin display is set up
        // front.
        _totalWinnings = (ObscuredDouble)_model._totalWinnings;
        _genericCoinPrize.SetQuantity(_totalWinnings, true);
        HandlePrizes(SyncType.Model);
        
        if (_totalCoinsCreditBalance != null)
            _totalCoinsCreditBalance.Reset();

        StartNewRound();

        // Decide which of the multiple prizes to play when the chest is clicked, based on its order
        // For example, if its the first chest, play the first prize sound
        _bumpSVX = new FCSoundClip[_model.INITIAL_PRIZES.Count];
        // If there are fewer global clips than prizes, the later prizes reuse the last clip. With
        // 3 clips and 5 prizes, entries 3 and 4 both get clip 2. With no clips at all, the entries
        // stay unset.
        var shuffledSVX = AudioPlayer.instance._globalAudio._goodPickSounds;
        for (int i = 0; i < _model.INITIAL_PRIZES.Count; ++i)
        {
            if (shuffledSVX.Length > 0)
            {
                if (i < shuffledSVX.Length)
                    _bumpSVX[i] = shuffledSVX[i];
                else
                    _bumpSVX[i] = shuffledSVX[shuffledSVX.Length - 1];
            }
        }

        // Tween path: the game area is collapsed on X and the intro is collapsed on Y so that
        // IntroCor can expand them.
        if (!_useAnimationController)
        {
            // Just scale things down
            _gameAreaRoot.localScale = new Vector3(0f, 1f, 1f);
            _introRoot.localScale = new Vector3(1f, 0f, 1f);
            _introRoot.gameObject.SetActive(true);

            StartCoroutine(IntroCor());
        }

        if (_spineBgTransition)
        {
            _spineBgAnims = SlotMachine.instance.GetComponentsInChildren<CustomSpineBackground>();
            StartCoroutine(AnimIntroCor());
        }
    }

    /// <summary>
    /// Grows the intro over 0.3 s, holds it for _introDelay, then shrinks and disables it while the
    /// game area widens over 0.5 s at the same time.
    /// </summary>
    IEnumerator IntroCor()
    {
        //Delay by 1 frame to make sure the rect root is updated.
        yield return null;
        // A second frame is awaited as well before the tweens read the layout.
        yield return null;

        yield return _introRoot.DOScaleY(1f, 0.3f).WaitForCompletion();
        yield return new WaitForSeconds(_introDelay);

        _introRoot.DOScaleY(0f, 0.3f)
            .OnComplete(() => { _introRoot.gameObject.SetActive(false); });

        _gameAreaRoot.DOScaleX(1f, 0.5f);
    }

    /// <summary>
    /// Animator-path counterpart of IntroCor: the intro is hidden by trigger after the same
    /// _introDelay.
    /// </summary>
    IEnumerator AnimIntroCor()
    {
        yield return new WaitForSeconds(_introDelay);
        _animator.SetTrigger(ANIM_HASH_HIDEINTRO);
    }



    /// <summary>
    /// Public entry point that starts the two-phase spine background transition.
    /// </summary>
    public void DoSpineBgTransition()
    {
        StartCoroutine(SpineBgIntroCor());
    }

    /// <summary>
    /// In phase one the fade canvas goes from clear to opaque while the reels can slide toward the
    /// offscreen offset. Under full cover the bonus UI is shown, the reels are restored and Setup
    /// fires. Phase two fades back to clear. progress is timer / _transitionDuration, so a duration
    /// of 0 or less skips both loops.
    /// </summary>
    IEnumerator SpineBgIntroCor()
    {
        for (var i = 0; i < _spineBgAnims.Length; i++)
        {
            _spineBgAnims[i].PlayBonusInTransition(0);
        }

        var newReelPos = _reelsStartPos + _reelsOffscreenOffset;
        _fadeCanvasGroup.alpha = 0f;
        _fadeCanvasGroup.gameObject.SetActive(true);
        float timer = 0f;

        while (timer < _transitionDuration)
        {
            float progress = timer / _transitionDuration;
            if (_movesReels)
                _reelHolderTf.position = Vector3.Lerp(_reelsStartPos, newReelPos, progress);
            _fadeCanvasGroup.alpha = progress;
            timer += Time.deltaTime;
            yield return null;
        }

        _uiRoot.gameObject.SetActive(true);

        // The reels snap back while the screen is covered, so the jump is hidden.
        _reelHolderTf.position = _reelsStartPos;
        _animator.SetTrigger(ANIM_HASH_SETUP);
        timer = 0f;

        while (timer < _transitionDuration)
        {
            float progress = timer / _transitionDuration;
            _fadeCanvasGroup.alpha = 1f - progress;
            timer += Time.deltaTime;
            yield return null;
        }

        _fadeCanvasGroup.gameObject.SetActive(false);

        for (var i = 0; i < _spineBgAnims.Length; i++)
        {
            _spineBgAnims[i].PlayIdle();
        }
    }

    /// <summary>
    /// Counts down the pick cooldown. While playing, every 2–4 s it picks a random chest and spawns
    /// a highlight effect on it, skipping chests the user already opened but still resetting the
    /// timer.
    /// </summary>
    void Update()
    {
        if (_pickChestDelay > 0f)
            _pickChestDelay -= Time.deltaTime;

        if (_highlightFx != null && _state == State.Playing)
        {
            _highLightTime -= Time.deltaTime;
            if (_highLightTime <= 0f)
            {
                // Integer Random.Range excludes its upper bound, so the index always falls within
                // _chests.
                ProgressivePickChest chest = _chests[UnityEngine.Random.Range(0, _chests.Count)];
                if (!chest._clickedByUser)
                {
                    ParticleSystem vfx = Instantiate(_highlightFx);
                    vfx.transform.parent = _prizeViewsRoot;
                    // Offset the effect up and to the left of the chest's centre.
                    vfx.transform.position = chest.transform.position + new Vector3(-30, 40, 0);
                }
                _highLightTime = UnityEngine.Random.Range(2f, 4f);
            }
        }
    }
    #endregion


    /// <summary>
    /// Chests are created first. Playing is set here unless the animator is responsible for it
    /// through SetStatePlaying.
    /// </summary>
    void StartNewRound()
    {
        InitChests();

        if (!_animatorSetsPlaying)
            _state = State.Playing;

        if (OnStart != null)
            OnStart(this);
    }

    /// <summary>
    /// Fill the panels with the initial values and prepare them for the thing, if not ready, instantiate
    /// </summary>
    void InitUI()
    {
        if (_topBarPrefab != null)
        {
            _topBar = Instantiate(_topBarPrefab);
            _topBar.transform.SetParent(_uiRoot, false);

            _totalCoinsCreditBalance = _topBar._creditBalance;
            _hintLabel = _topBar._hintText;
        }

        // Show panel for each initial prize
        // Panels should always reference the prizes of Step 0
        // have the same prize base
        for (int i = 0; i < _model.INITIAL_PRIZES.Count; ++i)
        {
            // With premade panels, _panels must already hold at least INITIAL_PRIZES.Count
            // entries.
            var panel = _premadePanels ? _panels[i] : Instantiate(_panelPrefab);
            panel.gameObject.SetActive(true);
            panel.SetPrizeAmount(_model._steps[0]._prizes[i] * SlotMachine.instance._model._lastBetAmount);
            panel.Fill(_panelsSprite[i], _panelsColors[i], _model._numToComplete);

            if (_topBar != null && _topBar._prizesTexts.Count > 0)
            {
                // Moves the panel's amount text into top bar slot i, so that slot list must be as
                // long as the prize list.
                panel.ReparentTextTo(_topBar._prizesTexts[i]);
            }
            if (!_premadePanels)
            {
                panel.transform.SetParent(_panelsRoot, false);
                _panels.Add(panel);
            }
            // Forces a layout rebuild on each pass so later positioning reads up-to-date rects.
            Canvas.ForceUpdateCanvases();
        }
    }

    /// <summary>
    /// Fill the panels with the initial values and prepare them for the thing, if not ready, instantiate
    /// </summary>
    void InitUIForAnimator()
    {
        // Show panel for each initial prize
        // Panels should always reference the prizes of Step 0
        // have the same prize base
        for (int i = 0; i < _model.INITIAL_PRIZES.Count; ++i)
        {
            var panel = _panels[i];
            panel.SetPrizeMultiplier(_model._steps[0]._prizes[i]);
            panel.Fill(_panelsSprite[i], _panelsColors[i], _model._numToComplete);
        }

        _bonusPointsBaseText.text = _model.PrizeBase.ToString("N0");
    }

    /// <summary>
    /// Flies a copy of the base-points text into each panel, then counts the panel up to its amount
    /// and destroys the copy. Panel 0 waits 2 s and plays sound 2, panels 1–2 wait 1 s and play
    /// sound 1, and the rest go immediately with sound 0.
    /// </summary>
    public void AnimatePrizeAmounts()
    {
        for (int i = 0, count = _panels.Count; i < count; ++i)
        {
            var bonusTextCopy = FCUtils.InstantiateAsChild(_bonusPointsBaseText.transform, _bonusPointsBaseText.transform.parent, false);
            float delay = 0f;
            int sfxIndex = 0;
            if (i == 0)
            {
                delay = 2f;
                sfxIndex = 2;
            }
            else if (i < 3)
            {
                delay = 1f;
                sfxIndex = 1;
            }
            var panel = _panels[i];
            // The amount is truncated to three decimals: multiplier × 1000 × base is cast to ulong
            // and divided by 1000. Multiplier 1.2345 with base 100 gives 123450 and then 123.45;
            // 0.0015 with base 1 gives 1.5, truncated to 1, and then 0.001.
            double rawFinalPrize = _model._steps[0]._prizes[i] * 1000;
            ulong intFinalPrize = (ulong) (rawFinalPrize * _model.PrizeBase);
            double finalPrize = intFinalPrize / 1000d;
            // The sound is scheduled with the same delay as the flight, so it starts with the
            // move.
            HelperMethods.CallAfterDelay(() => PlayBonusPointsNumbersSfx(sfxIndex), delay);
            bonusTextCopy
                .DOMove(panel._text.transform.position, 0.2f)
                .SetDelay(delay)
                .OnComplete(() => {
                    panel.SetPrizeAmount(finalPrize, true, 0.75f);
                    Destroy(bonusTextCopy.gameObject);
                });
        }
    }

    /// <summary>
    /// Chests pop from zero scale with an OutBack ease, staggered by their anim group. Music starts
    /// here only when the animator is not responsible for it.
    /// </summary>
    public void AnimateChestsShow()
    {
        for (int i = 0, count = _chests.Count; i < count; ++i)
        {
            _chests[i].transform.localScale = Vector3.zero;
            float delay = _chestAnimGroups[i] * 0.1f;
            _chests[i].transform.DOScale(Vector3.one, 0.3f)
                .SetEase(Ease.OutBack)
                .SetDelay(delay);
        }

        if (!_animatorStartsMusic)
            MusicController.instance.PlayBonusMusic(_music);
    }

    /// <summary>
    /// Jumps the animator past the intro and sets every panel's final amount immediately, using the
    /// same truncation as AnimatePrizeAmounts. It also fades the intro sound over 0.2 s and starts
    /// the bonus music.
    /// </summary>
    public void SkipIntro()
    {
        _animator.SetTrigger(ANIM_HASH_SKIP);
        _skipButton.SetActive(false);
        for (int i = 0, count = _panels.Count; i < count; ++i)
        {
            double rawFinalPrize = _model._steps[0]._prizes[i] * 1000;
            ulong intFinalPrize = (ulong) (rawFinalPrize * _model.PrizeBase);
            double finalPrize = intFinalPrize / 1000d;
            _panels[i].SetPrizeAmount(finalPrize, false);
        }

        if (_introSource != null && _introSource.clip != null)
            AudioPlayer.instance.FadeAudioSource(_introSource, 0.2f, 0f, 0f, false);

        MusicController.instance.PlayBonusMusic(_music);
    }

    /// <summary>
    /// Each chest is parented under its button and listens to that button, so a click flows button
    /// → chest.OnClickEvent → chest.OnClick → PickButtonOnClick.
    /// </summary>
    void InitChests()
    {
        var whichChest = _pickButtons;
        if (!Brain._widescreen && _pickButtonsTablet.Length > 0)
            whichChest = _pickButtonsTablet;

        // Create chest for each button
        if (_useSizedChests)
        {
            // figure out which size to use
            for (var b = 0; b < whichChest.Length; b++)
            {
                // Size 0 is kept when b is at or past every cutoff.
                int whichSize = 0;
                for (var i = 0; i < _sizedIndexCutoffs.Length; i++)
                {
                    if (b < _sizedIndexCutoffs[i])
                    {
                        whichSize = i;
                        break;
                    }
                }

                var chest = Instantiate(_sizedChestPrefabs[whichSize]);
                chest._t.SetParent(whichChest[b].transform, false);
                chest._uGUIButton = whichChest[b]._button;
                chest._uGUIButton.onClick.AddListener(chest.OnClickEvent);
                chest.OnClick += PickButtonOnClick;
                chest.Show();
                chest.SetForPicking();
                _chests.Add(chest);

            }
        }
        else
        {
            foreach (var btn in whichChest)
            {
                var chest = Instantiate(_chestPrefab);
                chest._t.SetParent(btn.transform, false);
                chest._uGUIButton = btn._button;
                chest._uGUIButton.onClick.AddListener(chest.OnClickEvent);
                chest.OnClick += PickButtonOnClick;
                chest.Show();
                chest.SetForPicking();
                _chests.Add(chest);
            }
        }
    }

    /// <summary>
    /// Returns false to reject the click while not Playing or during the cooldown. An accepted pick
    /// marks and hides the chest, advances the step, raises OnChestPick, shows the prize icon,
    /// animates the prize by type and then checks for completion.
    /// </summary>
    bool PickButtonOnClick(ProgressivePickChest chest)
    {
        if (_state != State.Playing)
            return false;

        if (_pickChestDelay > 0f)
            return false;

        _pickChestDelay = _pickBlockTime;

        // Player
        chest._clickedByUser = true;

        // Setup clicked chest
        chest.Hide();

        // Incrementing before indexing means the model needs one step per possible pick plus step
        // 0.
        _currentStep += 1;
        var step = _model._steps[_currentStep];

        if (OnChestPick != null)
            OnChestPick(this, chest, step._prize);

        ShowPrize(step._prize, chest._uGUIButton.transform.position, false);

        float delay = 0f;
        float animTime = 0.7f;
        int index = 0;
        switch (step._prize)
        {
            // Wild sends a trail to every panel, with a 1 s flight and no delay.
            case ClueBonusGameModel.Prize.Wild:
                for (var i = 0; i < _panels.Count; i++)
                {
                    PrizeReveal(i, chest, 1f);
                }
                PlaySound(_pickSVX[3]);
                break;
            case ClueBonusGameModel.Prize.Bump:
                // Chest
                if (_pickVFX != null && _pickVFX.Length > 0)
                {
                    chest._clickFxPrefab = _pickVFX[0];
                }

                PlaySound(_pickSVX[3]);

                // Any bump sequence still running is finished first, so its callbacks complete
                // before this sequence takes over the single bump sprite.
                DG.Tweening.DOTween.Complete("bump_seq");
                _bumpSprite.gameObject.SetActive(true);

                var temp = _bumpSprite.position;
                // The sprite restarts below the screen so each bump rises into view.
                temp.y = -500;
                _bumpSprite.position = temp;

                var sequence = DOTween.Sequence()
                .SetId("bump_seq")
                .SetDelay(1f).OnComplete(() => _bumpSprite.gameObject.SetActive(false));

                // Visits panels from last to first. The locals declared per iteration give each
                // completion callback its own panel, prize and sound index, and each hit sets the
                // panel to the new step's multiplier × bet.
                for (int i = step._prizes.Count - 1; i >= 0; i--)
                {
                    var panelIndex = i;
                    var panel = _panels[i];
                    var stepPrize = step._prizes[i];
                    var shot = _bumpSprite.DOMove(panel._bumpPos.position, 0.7f)
                    .SetEase(Ease.InOutElastic)
                    .OnComplete(() =>
                    {
                        panel.SetPrizeAmount(stepPrize * SlotMachine.instance._model._lastBetAmount, true);
                        PlaySound(_bumpSVX[panelIndex]);
                    });
                    sequence.Append(shot);
                }
                break;
            // Numbered prizes map to panels 0–4, using the default tween delay before the trail
            // leaves.
            case ClueBonusGameModel.Prize.FirstPrize:
                index = 0;
                delay = _defaultPrizeTweenDelay;
                PrizeReveal(index, chest, animTime, delay);
                PlaySound(_pickSVX[0]);
                break;
            case ClueBonusGameModel.Prize.SecondPrize:
                index = 1;
                delay = _defaultPrizeTweenDelay;
                PrizeReveal(index, chest, animTime, delay);
                PlaySound(_pickSVX[1]);
                break;
            case ClueBonusGameModel.Prize.ThirdPrize:
                index = 2;
                delay = _defaultPrizeTweenDelay;
                PrizeReveal(index, chest, animTime, delay);
                PlaySound(_pickSVX[2]);
                break;
            case ClueBonusGameModel.Prize.FourthPrize:
                index = 3;
                delay = _defaultPrizeTweenDelay;
                PrizeReveal(index, chest, animTime, delay);
                PlaySound(_pickSVX[3]);
                break;
            case ClueBonusGameModel.Prize.FifthPrize:
                index = 4;
                delay = _defaultPrizeTweenDelay;
                PrizeReveal(index, chest, animTime, delay);
                PlaySound(_pickSVX[4]);
                break;
        }

        // Runs after the visuals are launched, so the final pick still animates before the round
        // ends.
        CheckCompletion();
        return true;
    }

    /// <summary>
    /// The panel reserves its next slot and returns the landing point, given the total time the
    /// trail takes to arrive. The trail flies along a curved path from the chest; on landing it
    /// spawns the land effect, destroys itself and plays the hit sound. If the trail entry for this
    /// index is null, no trail is shown.
    /// </summary>
    void PrizeReveal(int index, ProgressivePickChest chest, float animTime = 0.7f, float delay = 0f)
    {
        Vector3 landPosition = _panels[index].RevealNext(animTime + delay);
        chest._prizeIndex = index;

        // Chest
        if (_pickVFX != null && _pickVFX.Length > index)
        {
            chest._clickFxPrefab = _pickVFX[index];
        }

        if (_trailVFX[index] != null)
        {
            ParticleSystem trail = Instantiate(_trailVFX[index]);
            var trailT = trail.transform;
            trailT.position = chest._uGUIButton.transform.position;
            var trailSfx = _prizeTrailSfx;
            // The last step uses the final trail sound when one is assigned.
            if (_prizeTrailSfxFinal != null && _currentStep == _model._steps.Count - 1)
            {
                trailSfx = _prizeTrailSfxFinal;
            }
            HelperMethods.CallAfterDelay(() => PlaySound(trailSfx), delay);
            // The curve control offset is random: x in 0–99 and y in −200–199, because integer
            // Range excludes its upper bound.
            trailT.DOCurvedMove(landPosition, new Vector3(UnityEngine.Random.Range(0, 100), UnityEngine.Random.Range(-200, 200), 0f), animTime)
                    .SetDelay(delay)
                    .OnComplete(() =>
                    {
                        var vfx = Instantiate(_landVFX[index]);
                        var t = vfx.transform;
                        t.position = landPosition;
                        Destroy(trailT.gameObject);
                        PlaySound(_prizeHitsPanel);
                    });
        }
    }

    /// <summary>
    /// Switching to Ending before anything else makes this block run at most once.
    /// </summary>
    void CheckCompletion()
    {
        if (_state != State.Playing)
            return;

        // Completed
        if (_currentStep == _model._steps.Count - 1)
        {
            _state = State.Ending;

            AnimateWinPanel();

            // Both coroutines run side by side. Leftover prizes appear after _prizeRevealDelay,
            // and the end screen grows after that plus _endScreenDelay, so the prizes are revealed
            // first.
            StartCoroutine(ShowAllPrizesCor(_prizeRevealDelay));
            StartCoroutine(ShowEndScreen());
            UnsetChestsForPicking();
        }
    }

    /// <summary>
    /// The end screen starts collapsed at the winning panel's position, then moves to its authored
    /// position and grows, with the collect button appearing 0.5 s after the growth starts.
    /// </summary>
    IEnumerator ShowEndScreen()
    {
        SetupEndScreen();
        _endScreenRoot.localScale = _endScreenPreScale;

        var finalPos = _endScreenRoot.position;
        var startPos = _panels[GetWinningPanelIndex()].transform.position;
        _endScreenRoot.position = startPos;

        _endScreenRoot.gameObject.SetActive(true);

        // For default game
        var prizeName = _model._steps[_model._steps.Count-1]._prize.ToString();
        // Looks for a child named after the final prize value, such as "ThirdPrize", and activates
        // it once the screen has grown.
        Transform root = HelperMethods.FindDeepChild(_endScreenRoot, prizeName);

        _endScreenCoins.text = _model._totalWinnings.ToString("N0");

        yield return new WaitForSeconds(_prizeRevealDelay + _endScreenDelay);

        _endScreenRoot.DOMove(finalPos, 0.3f);
        _endScreenRoot.DOScale(Vector3.one, 0.5f).SetEase(_endScreenShowEase);

        if (root != null)
        {
            // try to find prize that matches win
            root.gameObject.SetActive(true);
        }

        if (_showCoinFountain)
            Core.Get<BigWinText>().StartCoins(true, new Vector3(512, 0, 0), null, 0, "Minigame", 205, string.Empty);

        if (FCSoundClip.IsValid(_endScreenSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_endScreenSound);
        }

        // The long tune starts 1.6 s later unless collect was pressed in the meantime. Its source
        // is kept so CollectButtonPressed can fade it.
        HelperMethods.CallAfterDelay(() =>
        {
            if (_closingGame)
                return;
            AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_endScreenLongTune)
            {
                sourceCb = (source) => _endTuneSource = source,
                almostFinishCb = (source) =>
                {
                    if (_showCoinFountain)
                        Core.Get<BigWinText>().StopCoins();
                },
                almostFinishCbDelta = _almostFinishCbDelta
            });
        }, 1.6f);

        yield return new WaitForSeconds(0.5f);
        _endScreenButton.SetActive(true);
    }

    /// <summary>
    /// Stops the fountain and fades the end tune. The animator path plays the outro and ends after
    /// 1.5 s; the tween path destroys chests and prizes after 1.6 s and ends after 0.5 s.
    /// </summary>
    public void CollectButtonPressed()
    {
        _closingGame = true;
        if (_showCoinFountain)
            Core.Get<BigWinText>().StopCoins();
        if (_endTuneSource != null && _endTuneSource.clip != null)
            AudioPlayer.instance.FadeAudioSource(_endTuneSource, 0.5f, 0f, 0f, false);

        float endDelay = 0.5f;
        if (_useAnimationController)
        {
            _animator.SetTrigger("Outro");
            endDelay = 1.5f;
        }
        else
        {
            HideAllChestsAndPrizes(1.6f);
        }

        StartCoroutine(EndGame(endDelay));
    }

    [Header("Sounds")]
    [SerializeField] public bool _animatorStartsMusic = false;
    [SerializeField] public FCSoundClip _panelFullSound;
    [SerializeField] public FCSoundClip _endScreenSound;
    [SerializeField] public FCSoundClip _endScreenLongTune;
    [SerializeField] public FCSoundClip _introSound;
    [SerializeField] public FCSoundClip _titleDialogueSfx;
    [SerializeField] public FCSoundClip _pickTextSfx;
    [SerializeField] public FCSoundClip _chestAppearSfx;
    [SerializeField] public FCSoundClip _bonusPointsDialogueSfx;
    [SerializeField] public FCSoundClip[] _bonusPointsNumbersSfx;
    [SerializeField] public FCSoundClip _jackpotDialogueOutSfx;

    AudioSource _introSource;
    AudioSource _endTuneSource;

    int _bonusPointsSfxCurIndex = 0;

    /// <summary>
    /// The winning panel's parent gets a punch scale after the darken and punch delays, every other
    /// panel is darkened, and the panel-full sound plays after the punch delay.
    /// </summary>
    void SetupEndScreen()
    {
        _endScreenButton.SetActive(false);

        int index = GetWinningPanelIndex();
        for (int i = 0, count = _panels.Count; i < count; ++i)
        {
            var panel = _panels[i];
            if (i == index)
                panel.transform.parent.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.7f, 0, 1f).SetDelay(_panelDarkenDelay + _panelPunchDelay);
            else
                panel.DarkenPremadePanel(_panelDarkenDelay);

        }
        PlaySound(_panelFullSound, _panelPunchDelay);
    }

    [Header("Settings")]
    [SerializeField] public bool _showCoinFountain = false;
    [SerializeField] public bool _useAnimationController = false;
    [SerializeField] public bool _animatorSetsPlaying = false;

    [SerializeField] public bool _useCustomBonusFromSymbolsPrizeBase = false;

    [SerializeField] public float _showPrizeDelay = 0f;
    /// <summary>
    /// Unrevealed prizes are consumed in chest order, and the index advances only on unopened
    /// chests. The model therefore needs at least as many unrevealed prizes as there are unopened
    /// chests.
    /// </summary>
    IEnumerator ShowAllPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);

        var index = 0;
        foreach (var chest in _chests)
        {
            if (!chest._clickedByUser)
            {
                ShowPrize(_model._unrevealedPrizes[index], chest._uGUIButton.transform.position, true);
                chest.Hide();
                index += 1;
            }
        }
    }

    /// <summary>
    /// The model decides which panel won from the final step.
    /// </summary>
    int GetWinningPanelIndex()
    {
        var step = _model._steps[_model._steps.Count - 1];
        var winIndex = _model.WinIndex(step);
        return winIndex;
    }
    public float _panelPunchDelay;
    public float _panelDarkenDelay;
    public Transform _endScreenRoot;
    public List<Transform> _endScreenRootDecor = new List<Transform>();
    public Vector3 _endScreenPreScale = new Vector3(1, 0, 1);
    public Ease _endScreenShowEase = Ease.Linear;
    public UnityEngine.UI.Image[] _endScreenBg;
    public UnityEngine.UI.Image _endScreenTitle;
    public TextBoxProxy _endScreenCoins;
    public GameObject _endScreenButton;
    public Animator _animator;
    public GameObject _skipButton;
    private readonly int ANIM_HASH_HIDEINTRO = Animator.StringToHash("HideIntro");
    private readonly int ANIM_HASH_SKIP = Animator.StringToHash("Skip");
    private readonly int ANIM_HASH_OUTRO = Animator.StringToHash("Outro");
    private readonly int ANIM_HASH_SETUP = Animator.StringToHash("Setup");

    /// <summary>
    /// Needs a _winVFX entry at the winning index.
    /// </summary>
    void AnimateWinPanel()
    {
        int index = GetWinningPanelIndex();
        _panels[index].AnimateWin(_winVFX[index]);
    }

    void HideAllPrizes()
    {
        foreach (var prize in _prizeViews)
        {
            Destroy(prize.gameObject);
        }
        _prizeViews.Clear();
    }

    void HidePanelsUI()
    {
        if (_panelsRoot != null)
            _panelsRoot.gameObject.SetActive(false);
    }

    void HideAllChestsAndPrizes(float delay)
    {
        StartCoroutine(HideAllChestsAndPrizesCor(delay));
    }

    /// <summary>
    /// After the delay, destroys the chest objects and prize views and hides the panel root.
    /// </summary>
    IEnumerator HideAllChestsAndPrizesCor(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (var chest in _chests)
        {
            Destroy(chest.gameObject);
        }
        HideAllPrizes();
        HidePanelsUI();
    }

    /// <summary>
    /// Without a prize prefab, no prize icons are shown at all.
    /// </summary>
    void ShowPrize(ClueBonusGameModel.Prize prize, Vector3 position, bool grayed)
    {
        if (_prizePrefab == null)
            return;


        StartCoroutine(ShowPrizeCor(prize, position, grayed));
    }

    IEnumerator ShowPrizeCor(ClueBonusGameModel.Prize aPrize, Vector3 pos, bool gray)
    {
        yield return new WaitForSeconds(_showPrizeDelay);
        var view = Instantiate(_prizePrefab);
        view.transform.parent = _prizeViewsRoot;
        view.transform.position = pos;
        // The view is chosen by matching its tag to the prize name, ignoring case, so the tag
        // "wild" matches Prize.Wild.
        view.Show("", 1, gray, (p) => (p._tag.ToLower() == aPrize.ToString().ToLower()));
        _prizeViews.Add(view);
    }

    void UnsetChestsForPicking()
    {
        foreach (var prize in _chests)
        {
            prize.UnsetForPicking();
        }
    }

    /// <summary>
    /// Adds coins as a slot machine win, adding a sprite tag suffix when GuamStyleTournamentPoints
    /// returns true.
    /// </summary>
    void AddCoins(double coins)
    {
        _totalCoinsCreditBalance.AddCredits(coins, true, false, CreditBalanceModel.Giver.SlotMachineWin, TournamentDataManager.instance.GuamStyleTournamentPoints() ? "<sprite=0>" : "");
    }

    public void SetHintText(string text)
    {
        if (_hintLabel == null)
            return;

        _hintLabel.text = text;
    }

    /// <summary>
    /// Clips that fail IsValid are skipped quietly, so unassigned sound slots are harmless here.
    /// </summary>
    void PlaySound(FCSoundClip sound, float delay = 0f)
    {
        if (FCSoundClip.IsValid(sound))
        {
            AudioPlayer.instance.PlaySoundEffect(sound, delay);
        }
    }
    /// <summary>
    /// AnimatePrizeAmounts passes indexes 0–2, so the array needs at least three entries.
    /// </summary>
    public void PlayBonusPointsNumbersSfx(int index)
    {
        PlaySound(_bonusPointsNumbersSfx[index]);
    }
    public void PlayTitleDialogueSfx()
    {
        PlaySound(_titleDialogueSfx);
    }

    public void PlayPickTextSfx()
    {
        PlaySound(_pickTextSfx);
    }

    public void PlayBonusPointsDialogueSfx()
    {
        PlaySound(_bonusPointsDialogueSfx);
    }

    public void PlayChestAppearSfx()
    {
        PlaySound(_chestAppearSfx);
    }

    public void PlayJackpotDialogueOutSfx()
    {
        PlaySound(_jackpotDialogueOutSfx);
    }
    /// <summary>
    /// Counterpart to AnimateChestsShow: plays the music only when the animator is responsible for
    /// starting it.
    /// </summary>
    public void PlayBonusMusic()
    {
        if (_animatorStartsMusic)
            MusicController.instance.PlayBonusMusic(_music);
    }
    /// <summary>
    /// Used when _animatorSetsPlaying is set, since StartNewRound then leaves the state at
    /// Starting.
    /// </summary>
    public void SetStatePlaying()
    {
        _state = State.Playing;
    }


    #region Scene transition

    [HeaderAttribute("Spine BG Transition Settings")]
    [SerializeField] public bool _spineBgTransition;
    [SerializeField] public float _transitionDuration;
    [SerializeField] public CanvasGroup _fadeCanvasGroup;
    [SerializeField] public bool _movesReels;
    [SerializeField] public Vector3 _reelsOffscreenOffset;

    /// <summary>
    /// Set in Awake; SpineBgIntroCor moves this transform and then restores the stored position.
    /// </summary>
    Transform _reelHolderTf;
    Vector3 _reelsStartPos;

    CustomSpineBackground[] _spineBgAnims;

    #endregion
}
