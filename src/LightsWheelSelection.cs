/*
 * Runs a bonus prize-selection sequence: a timed intro, one light-ray spin around a ring of prize
 * views per winning selection, and an end sequence that hands over to free games. Awake reads the
 * free-spin and symbol counts from the slot machine and starts the intro coroutine. Start builds
 * the model from the weights text, and the intro only reads that model after its first waits. The
 * intro starts the spin coroutine, and the spin coroutine starts the end sequence; the skip
 * methods stop these coroutines and complete tweens grouped by id so the view lands in the
 * matching state. Sounds prefer per-instance overrides and fall back to the global audio and VO
 * packs.
 */
using DG.Tweening;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LightsWheelSelection : MonoBehaviour, iWindow {
    /// <summary>
    /// Tween id shared by every intro tween, so SkipIntro can complete all of them at once through
    /// DOTween.Kill.
    /// </summary>
    private const string INTRO_TWEEN_ID = "intro";
    /// <summary>
    /// Tween id attached to the tweens created during each spin round.
    /// </summary>
    private const string SPIN_TWEEN_ID = "spin";

    /// <summary>
    /// Per-instance sound overrides; every play path below tries these first and uses the global
    /// packs only when an override is missing or invalid.
    /// </summary>
    [Serializable]
    public class SoundOverrides {
        public FCSoundClip _VO_Bonus;
        public FCSoundClip _VO_BonusPrizeSelection;
        public FCSoundClip _VO_TotalBonusPrizes;
        public FCSoundClip _VO_FreeGamesStart;
        public FCSoundClip _VO_Start;
        /// <summary>
        /// Indexed by spin count minus one, so element 0 is used when the bonus has a single spin.
        /// </summary>
        public FCSoundClip[] _VO_YouWonXBonusSelectionAnd7FreeSpins;
        /// <summary>
        /// Indexed by remaining selections minus one: with 3 spins, the first round reads element 2
        /// and the last round reads element 0.
        /// </summary>
        public FCSoundClip[] _VO_SelectionsRemaining;

        public FCSoundClip _bonusImageOut;
        public FCSoundClip _introTextWooshIn;
        public FCSoundClip _introTextWooshOut;
        public FCSoundClip _twinkle;
        public FCSoundClip _startTextWooshIn;
        public FCSoundClip _startTextWooshOut;

        /// <summary>
        /// Indexed by the prize position the ray is on; positions beyond the array fall back to the
        /// global tones.
        /// </summary>
        public FCSoundClip[] _prizeSpinnerTones;
        public FCSoundClip _prizeSelectSound;
        public FCSoundClip _prizeMoveToCenterSound;
        public FCSoundClip _prizeWinSound;
        public FCSoundClip _prizeSpinWhoosh;

        public FCSoundClip _startBurst;

        public FCSoundClip _freeGamesStartTextWooshIn;
        public FCSoundClip _freeGamesStartTextWooshOut;
    }

    [SerializeField] private CreditBalance _winnings;
    [SerializeField] private CanvasGroup _winningsRoot;

    public GameObject _bonusGameMain;
    public GameObject _clickThroughButton;
    public GameObject _skipButton;

    /// <summary>
    /// When false, SetBlackStatus does nothing.
    /// </summary>
    public bool _fadeBackground = true;
    /// <summary>
    /// When true, the intro stops current music and starts bonus music once the trigger sound
    /// finishes; when false, music starts after the center object appears.
    /// </summary>
    public bool _playMusicImmediately = true;

    [Header("Music")]
    [SerializeField] private FCMusicClip _music;
    [SerializeField] private FCSoundClip _bonusTrigger;

    [Header("Intro Sequence")]
    [SerializeField] private float _introShowTime = 4.5f;
    public ParticleSystem[] _startEffectParticles;
    public TextMeshPro _bonusText;
    public SpriteRenderer _bonusTextSprite;
    public GameObject _introGameObject;
    public GameObject _introBlackHase;

    [Header("Explanation Text")]
    public Transform _explanationTextParent;
    public Transform _subTextsParent;
    public Transform _bonusTitleText;
    public TextMeshPro _bonusSymbolsTotalText;
    public TextBoxProxy _bonusSymbolsTotalTextTb;
    public TextMeshPro _spinTotalText;
    public TextBoxProxy _spinTotalTextTb;
    public TextMeshPro _freeSpinsTotalText;
    public TextBoxProxy _freeSpinsTotalTextTb;
    public SpriteRenderer _blackHaze;

    [Header("Spin Sequence Texts")]
    public Transform _spinTextsParent;
    public TextMeshPro _startText;
    public SpriteRenderer _startTextSprite;
    public TextMeshPro _spinsRemainingNumberText;
    public TextBoxProxy _spinsRemainingNumberTextTb;
    public TextMeshPro _spinsRemainingText;
    public TextBoxProxy _spinsRemainingTextTb;

    [Header("Spin Sequence")]
    public int _fastLoopsToComplete = 2;
    /// <summary>
    /// Seconds per step at the start of a spin; each step waits until elapsed frame time reaches
    /// this times the wait modifier.
    /// </summary>
    public float _spinStartSpeed = 0.08f;
    public float _prizeTweenAnimTime = 1f;
    public float _fadeToNormalColorTime = 0.5f;
    public SelectionRayParticles _selectionRayParticle;
    /// <summary>
    /// Second ray instance cloned in Awake; the spin loop only ever deactivates it.
    /// </summary>
    private SelectionRayParticles _leadingSelectionRayParticle;
    public Transform _winningSelectionParticles;
    /// <summary>
    /// One anchor per prize; the prize count in the weights file must not exceed this length.
    /// </summary>
    public Transform[] _selectionPrizePositions;
    public SkeletonAnimation _centerObject;
    public SpriteRenderer _background;
    public SpriteRenderer _prizeFrame;
    public SpriteRenderer[] _prizeFrames;
    [SerializeField] private LightsSelectionPrize _highPrizePrefab;
    [SerializeField] private LightsSelectionPrize _mediumPrizePrefab;
    [SerializeField] private LightsSelectionPrize _lowPrizePrefab;
    [SerializeField] private LightsSelectionPrize _pinkPrizePrefab;
    [SerializeField] private LightsSelectionPrize _yellowPrizePrefab;
    [SerializeField] private LightsSelectionPrize _bluePrizePrefab;
    [SerializeField] private LightsSelectionPrize _greenPrizePrefab;
    [SerializeField] private LightsSelectionPrize _redPrizePrefab;
    [SerializeField] private LightsSelectionPrize _cyanPrizePrefab;
    /// <summary>
    /// Text asset parsed by the model in Start to get prizes, winning selections and total
    /// winnings.
    /// </summary>
    public TextAsset _weights;
    [SerializeField] private FCSoundClip _centerObjectSound;
    public Transform _centerObjectTexts;
    public TextMeshPro _totalWinText;
    public TextBoxProxy _totalWinTextTb;
    public Transform _centerVfx;

    [Header("End Sequence")]
    public Transform _explanationWithSymbolTexts;
    public TextBoxProxy[] _explanationTexts;
    public SpriteRenderer _bonusSymbol;
    public Transform _freeGamesTextsParent;
    public TextMeshPro _freeGamesTotalText;
    public TextBoxProxy _freeGamesTotalTextTb;
    public TextMeshPro _freeGamesText;
    public SpriteRenderer _freeGamesTextSprite;
    public SpriteRenderer _freeGamesTextSprite2;
    public TextMeshPro _freeGamesStartText;
    public SpriteRenderer _freeGamesStartTextSprite;
    public SpriteRenderer _blackBackground;

    public bool _useStaticRayColors;
    public bool _dontHighlightPrizeDuringSpin;

    /// <summary>
    /// Prize views in ring order, one per model prize; filled by the intro, or by SkipIntro when
    /// the intro was cut short.
    /// </summary>
    private LightsSelectionPrize[] _prizeViews;
    /// <summary>
    /// Number of winning selections from the model, which is the number of spin rounds.
    /// </summary>
    private int _totalSpins;
    private int _totalFreeSpins;
    private int _totalSymbols;
    /// <summary>
    /// Running sum of the prizes won so far in the spin coroutine.
    /// </summary>
    private double _currentWinnings;
    private bool _shown;
    /// <summary>
    /// Set when the end sequence finishes or a skip to the end starts; Hide only closes the window
    /// once it is true.
    /// </summary>
    private bool _sequenceDone;
    /// <summary>
    /// Set as soon as the end is reached by either path, so a second Hide during the end sequence
    /// does not skip again.
    /// </summary>
    private bool _reachedEndOfBonus;
    /// <summary>
    /// Alpha of the haze as set up in the prefab, captured before any fade so later fades can
    /// restore it.
    /// </summary>
    private float _blackHazeActiveAlpha;
    /// <summary>
    /// Ring position the ray is on; shared by Spin and SkipToEndofBonus, which hides the glow at
    /// this index.
    /// </summary>
    private int _currentIndex;

    public SoundOverrides _soundOverrides = new SoundOverrides();

    /// <summary>
    /// Handles to the running intro and spin coroutines; null when not running, so the skip paths
    /// know what to stop.
    /// </summary>
    private Coroutine _introCor;
    private Coroutine _spinCor;
    /// <summary>
    /// Audio sources captured from play callbacks so a skip can stop or fade them; each is cleared
    /// once its phase is over.
    /// </summary>
    private AudioSource _youWonXSelectionsAndXFreeSpinsSource;
    private AudioSource _twinkleSource;
    private AudioSource _wooshSoundSource;
    /// <summary>
    /// Static, so it is shared across instances; it is only read when skipping to the spin, to fade
    /// it out.
    /// </summary>
    public static AudioSource _entranceBgmSource;
    /// <summary>
    /// Enlarged copy of the winning prize text that flies to the target; destroyed on arrival or
    /// when skipping to the end.
    /// </summary>
    private Transform _bigPrizeTextCopy;

    private LightsWheelSelectionModel _model;

    private AudioPlayer _audio;
    private MusicController _musicCtrl;
    private AudioPlayerGlobalAudio _globalAudio;
    private AudioVoPack _globalVo;

    /// <summary>
    /// Receives the model's total winnings once, in Start, so only subscribers attached before
    /// Start hear it.
    /// </summary>
    public Action<double> OnSpinResultsCalculated;

    private void Awake() {
        // Replaces the prefab reference with a scene instance parented to this object, hidden
        // until the spin shows it.
        _selectionRayParticle = Instantiate(_selectionRayParticle);
        _selectionRayParticle.transform.SetParent(transform);
        _selectionRayParticle.transform.localPosition = Vector3.zero;
        _selectionRayParticle.gameObject.SetActive(false);

        // Cloned from the already deactivated instance, so the copy also starts inactive.
        _leadingSelectionRayParticle = Instantiate(_selectionRayParticle);
        _leadingSelectionRayParticle.transform.SetParent(transform);
        _leadingSelectionRayParticle.transform.localPosition = Vector3.zero;

        // Free spins and bonus symbol count come from the slot machine's current result; the
        // symbol count is the count of the first free-spins payline.
        _totalFreeSpins = SlotMachine.instance._model._numFreeSpins;
        _totalSymbols = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;

        _audio = AudioPlayer.instance;
        _musicCtrl = MusicController.instance;
        _globalAudio = _audio._globalAudio;
        _globalVo = _audio._globalVo;

        // Read here, before any tween changes the haze alpha.
        _blackHazeActiveAlpha = _blackHaze.color.a;

        // The coroutine's first wait lasts one second, so Start has built the model before the
        // intro reads prize data.
        _introCor = StartCoroutine(IntroSequence());
    }

    private void Start() {
        // Built in Start rather than Awake; the intro coroutine, SkipIntro and the spin loop all
        // read this model.
        _model = new LightsWheelSelectionModel(_weights.text);
        if (OnSpinResultsCalculated != null) {
            OnSpinResultsCalculated.Invoke(_model._totalWinnings);
        }

        // One spin round per winning selection.
        _totalSpins = _model._winningSelections.Length;
        int prizeCount = _model._prizes.Length;
        // Only logs; if there are more prizes than positions, indexing the positions array later
        // goes out of range.
        if (prizeCount > _selectionPrizePositions.Length) {
            FC.Debug.LogError("LightsWheelSelection.Awake: Only " + _selectionPrizePositions.Length + " prizes are currently supported. Adjust weight file or add more positions to the prefab.");
        }
    }

    /// <summary>
    /// Marks the window as shown for the Shown query.
    /// </summary>
    public void Show() {
        gameObject.SetActive(true);
        _shown = true;
    }
    /// <summary>
    /// Doubles as a skip: before the sequence is done it jumps to the end, and the end sequence
    /// calls Hide again once it has set the done flag.
    /// </summary>
    public void Hide() {
        // Closing path: the reels hidden during the intro come back and this object is
        // deactivated.
        if (_sequenceDone) {
            ReelManagerView.instance.ShowReels();
            gameObject.SetActive(false);
            _shown = false;
        } else {
            // Guards against restarting the end sequence when it is already running.
            if (!_reachedEndOfBonus) {
                SkipToEndofBonus();
            }
        }
    }

    /// <summary>
    /// Timeline, with the waits as written: bonus title and VO at 0 s, start particles at 1 s,
    /// title out and background in at 2.7 s, then the center object and a staggered reveal of the
    /// prizes. After that come the explanation texts, the sub-texts shown for the intro show time,
    /// and finally the spin coroutine. Every tween carries the intro id so SkipIntro can complete
    /// them.
    /// </summary>
    private IEnumerator IntroSequence() {
        // The bonus music starts only in the finish callback of the trigger sound, so the two do
        // not overlap.
        if (_playMusicImmediately) {
            MusicController.instance.StopMusic();
            PlaySound(_bonusTrigger, (AudioSource audioSource) => {
                StartMusic();
            });
        }

        if (_centerObject != null) {
            _centerObject.gameObject.SetActive(false);
        }

        _background.gameObject.SetActive(false);
        if (_bonusTextSprite != null) {
            _bonusTextSprite.gameObject.SetActive(true);
            // From() makes this fade in from alpha 0 to the sprite's current alpha over half a
            // second.
            _bonusTextSprite.DOFade(0, 0.5f).From().SetId(INTRO_TWEEN_ID);
        }
        else {
            _bonusText.gameObject.SetActive(true);
            // Text variant of the same fade-in, for when no title sprite is linked.
            DOTween.ToAlpha(() => _bonusText.color, x => _bonusText.color = x, 0, 0.5f).From().SetId(INTRO_TWEEN_ID);
        }


        PlayVO(() => _globalVo._lights_VO_bonus, _soundOverrides._VO_Bonus);

        yield return new WaitForSeconds(1f);

        var totalParticles = _startEffectParticles.Length;
        for (int i = 0; i < totalParticles; i++) {
            _startEffectParticles[i].gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(1.7f);

        // Fade out and deactivate the title by whichever form it has, sprite or text.
        if (_bonusTextSprite != null) {
            PlaySound(_soundOverrides._bonusImageOut);
            _bonusTextSprite.DOFade(0, 0.5f)
                .SetId(INTRO_TWEEN_ID)
                .OnComplete(() => {
                    _bonusTextSprite.gameObject.SetActive(false);
                });
        }
        else {
            var bonusT = _bonusText.transform;
            UITools.TweenTextOutLeft(bonusT, 1f, 0, () => {
                    bonusT.gameObject.SetActive(false);
                })
                .SetId(INTRO_TWEEN_ID);
        }

        _background.gameObject.SetActive(true);
        // Background fades in over 3 s; the start particles are deactivated only when this fade
        // completes.
        _background.DOFade(0, 3)
            .From()
			.SetId(INTRO_TWEEN_ID)
			.OnComplete(() => {
            for (int i = 0; i < totalParticles; i++) {
                _startEffectParticles[i].gameObject.SetActive(false);
            }
        });
        if (_prizeFrame != null) {
            TweenSpriteColor(_prizeFrame).SetId(INTRO_TWEEN_ID);
        }
        if (_prizeFrames != null) {
            for (int i = 0, iMax = _prizeFrames.Length; i < iMax; i++) {
                TweenSpriteColor(_prizeFrames[i]).SetId(INTRO_TWEEN_ID);
            }
        }

        for (int i = 0; i < totalParticles; i++) {
            // Emission is stopped now so that no new particles spawn while the existing ones play
            // out during the background fade.
            _startEffectParticles[i].enableEmission = false;
        }

        yield return new WaitForSeconds(1.2f);
        // Reels are hidden only here, once the background covers the screen.
        _introGameObject.SafeSetStatus(false);
        ReelManagerView.instance.HideReels();
        _centerObject.SafeSetStatus(true);
        PlaySound(_centerObjectSound);

        if (!_playMusicImmediately) {
            StartMusic();
        }

        var totalPrizes = _model._prizes.Length;
        _prizeViews = new LightsSelectionPrize[totalPrizes];

        // Spreads the prize reveal over about half a second: with 10 prizes each one waits 0.05 s
        // before the next appears.
        float pauseBetweenSelectionTween = 0.5f / (float)totalPrizes;
        for (int i = 0; i < totalPrizes; i++) {
            var prizeModel = _model._prizes[i];
            var prefab = GetPrefabForType(prizeModel._type);
            // Each prize is created under the position anchor with the same index, so prize i
            // always sits at anchor i.
            var prize = FCUtils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i], true).GetComponent<LightsSelectionPrize>();
            prize._prize = prizeModel._value;
            // The notation index comes from the model and is the same for every prize.
            prize._prizeNotationLetterIndex = _model._prizeShortNotationNumberIndex;
            prize.TweenAlpha(_prizeTweenAnimTime).SetId(INTRO_TWEEN_ID);
            _prizeViews[i] = prize;
            yield return new WaitForSeconds(pauseBetweenSelectionTween);
        }
        yield return new WaitForSeconds(_prizeTweenAnimTime);

        for (int i = 0; i < totalPrizes; i++) {
            // Runs once every prize has finished its alpha reveal.
            _prizeViews[i].FadeToNormalColor(_fadeToNormalColorTime).SetId(INTRO_TWEEN_ID);
        }

        yield return new WaitForSeconds(1.5f + _prizeTweenAnimTime);

        // Cleared so that a later skip through SkipIntro does not try to fade this source.
        _entranceBgmSource = null;

        _explanationTextParent.gameObject.SetActive(true);
        // SetText fills the TextMeshPro and the TextBoxProxy variants when both are linked.
        SetText(_bonusSymbolsTotalText, _bonusSymbolsTotalTextTb, _totalSymbols.ToString());
        SetText(_freeSpinsTotalText, _freeSpinsTotalTextTb, _totalFreeSpins.ToString());
        SetText(_spinTotalText, _spinTotalTextTb, _totalSpins.ToString());
        UITools.TweenTextInFromRight(_bonusTitleText, 1f).SetId(INTRO_TWEEN_ID);

        PlaySound(_soundOverrides._introTextWooshIn);

        PlayVO(() => _globalVo._bonusPrizeSelectionVO, _soundOverrides._VO_BonusPrizeSelection);

        _blackHaze.gameObject.SetActive(true);
        _blackHaze.DOFade(0, 0.5f).From().SetId(INTRO_TWEEN_ID);

        yield return new WaitForSeconds(1.5f);

        _subTextsParent.gameObject.SetActive(true);
        FCSoundClip youWonX = null;
        // Chooses the spin-count VO by index spin count minus one, first from the overrides and
        // otherwise from the global VO pack; if neither has a valid entry, null is passed to the
        // player.
        if (_soundOverrides._VO_YouWonXBonusSelectionAnd7FreeSpins != null && _soundOverrides._VO_YouWonXBonusSelectionAnd7FreeSpins.Length > _totalSpins - 1 && FCSoundClip.IsValid(_soundOverrides._VO_YouWonXBonusSelectionAnd7FreeSpins[_totalSpins - 1])) {
            youWonX = _soundOverrides._VO_YouWonXBonusSelectionAnd7FreeSpins[_totalSpins - 1];
        }
        else if (_globalVo != null && _globalVo._youWonXBonusSelectionAnd7FreeSpinsVO.Length > _totalSpins - 1 && FCSoundClip.IsValid(_globalVo._youWonXBonusSelectionAnd7FreeSpinsVO[_totalSpins - 1])) {
            youWonX = _globalVo._youWonXBonusSelectionAnd7FreeSpinsVO[_totalSpins - 1];
        }
        // The source is kept so SkipIntro can stop this VO if the intro is skipped while it plays.
        _audio.PlaySoundEffect(youWonX, 0, 1, (AudioSource aSrc) => {
            _youWonXSelectionsAndXFreeSpinsSource = aSrc;
        });

        // Twinkle uses the override when it is valid and falls back to the global clip otherwise;
        // if neither is valid, nothing plays.
        FCSoundClip twinkleSound = _soundOverrides._twinkle;
        if (!FCSoundClip.IsValid(twinkleSound) && FCSoundClip.IsValid(_globalAudio._twinkle)) {
            twinkleSound = _globalAudio._twinkle;
        }
        if (FCSoundClip.IsValid(twinkleSound)) {
            _audio.PlaySoundEffect(twinkleSound, 0, 1, (AudioSource aSrc) => {
                _twinkleSource = aSrc;
            });
        }

        UITools.TweenTextInFromRight(_subTextsParent, 1f).SetId(INTRO_TWEEN_ID);

        yield return new WaitForSeconds(_introShowTime);

        // The VO is left to finish, but its reference is dropped so a later skip does not stop it.
        _youWonXSelectionsAndXFreeSpinsSource = null;
        // The twinkle loop is faded out over half a second together with the text exit.
        if (_twinkleSource != null && _twinkleSource.clip != null) {
            _audio.FadeAudioSource(_twinkleSource, 0.5f);
        }

        UITools.TweenTextOutLeft(_explanationTextParent, 1f, 0, () => _explanationTextParent.gameObject.SetActive(false)).SetId(INTRO_TWEEN_ID);
        _twinkleSource = null;

        PlaySound(_soundOverrides._introTextWooshOut);

        yield return new WaitForSeconds(1f);

        // The intro coroutine starts the spin itself; clearing the handle afterwards stops
        // SkipIntro from redoing the restoration work.
        _spinCor = StartCoroutine(Spin());

        _introCor = null;

        // Winnings display fades in only once spins begin, both here and in the skip paths.
        _winningsRoot.DOFade(1, 0.5f);
    }

    /// <summary>
    /// Activates the sprite and fades it in from alpha 0 over 3 s; the caller adds the tween id.
    /// </summary>
    private Tweener TweenSpriteColor(SpriteRenderer s) {
        s.gameObject.SetActive(true);
        return s.DOFade(0, 3)
            .From();
    }

    /// <summary>
    /// Completes every intro tween so each lands on its end value, then, if the intro coroutine was
    /// still running, stops it and sets by hand the states its remaining steps would have set.
    /// </summary>
    private void SkipIntro() {
        // The true argument completes the tweens before killing them, so From() fades end at full
        // alpha instead of staying hidden.
        DOTween.Kill(INTRO_TWEEN_ID, true);
        _clickThroughButton.gameObject.SetActive(false);
        if (_introCor != null) {
            StopCoroutine(_introCor);
            _introCor = null;

            for (int i = 0; i < _startEffectParticles.Length; i++) {
                _startEffectParticles[i].gameObject.SetActive(false);
            }
            if (_bonusTextSprite != null) {
                _bonusTextSprite.gameObject.SetActive(false);
            }
            else {
                _bonusText.gameObject.SetActive(false);
            }
            _background.gameObject.SetActive(true);
            if (_prizeFrame != null) {
                _prizeFrame.gameObject.SetActive(true);
            }
            if (_prizeFrames != null) {
                for (int i = 0, iMax = _prizeFrames.Length; i < iMax; i++) {
                    _prizeFrames[i].gameObject.SetActive(true);
                }
            }

            // Reels are hidden here because the stopped coroutine may not have reached its own
            // HideReels call.
            ReelManagerView.instance.HideReels();
        }

        if (_youWonXSelectionsAndXFreeSpinsSource != null) {
            _youWonXSelectionsAndXFreeSpinsSource.Stop();
        }

        // Center object is forced on whatever point the intro had reached.
        if (_centerObject != null) {
            _centerObject.gameObject.SetActive(true);
            // If there's skeleton animation setup then jump to the end of it...
            if (_centerObject.state != null) {
                var state = _centerObject.state.GetCurrent(0);
                if (state != null) {
                    // Moving track 0 to its end time shows the final pose of the current
                    // animation.
                    state.Time = state.endTime;
                }
            }
        }

        // Uses the model, so this needs Start to have run; any prize the interrupted reveal had
        // not created yet is built here without the fade tween.
        var totalPrizes = _model._prizes.Length;
        if (_prizeViews == null) {
            _prizeViews = new LightsSelectionPrize[totalPrizes];
        }
        for (int i = 0; i < totalPrizes; i++) {
            if (_prizeViews[i] == null) {
                var prizeModel = _model._prizes[i];
                var prefab = GetPrefabForType(prizeModel._type);
                var prize = FCUtils.InstantiateAsChild(prefab.transform, _selectionPrizePositions[i], true).GetComponent<LightsSelectionPrize>();
                prize._prize = prizeModel._value;
                prize._prizeNotationLetterIndex = _model._prizeShortNotationNumberIndex;
                _prizeViews[i] = prize;
            }

            // Every prize, new or already revealed, is put into its spin state.
            _prizeViews[i].SetPrizeForSpin();
        }


        _introGameObject.SafeSetStatus(false);
        _explanationTextParent.SafeSetStatus(false);

        // Same fade as at the end of the intro, since that line is not reached when the coroutine
        // is stopped.
        _winningsRoot.DOFade(1, 0.5f);

        SetUpAudioForSkippingToSpin();
    }

    /// <summary>
    /// Public entry point for skipping the intro: finish the intro state first, then run the spins
    /// from the first round.
    /// </summary>
    public void SkipToSpin() {
        SkipIntro();
        _spinCor = StartCoroutine(Spin());
    }

    /// <summary>
    /// Jumps straight to the end state: stops intro and spin, clears the spin visuals, shows the
    /// model's full total at once and runs the end sequence in its skipped form.
    /// </summary>
    private void SkipToEndofBonus() {
        _winningsRoot.DOFade(1, 0.5f);

        // Both flags are set first, so a Hide call during the end sequence closes the window
        // instead of skipping again.
        _reachedEndOfBonus = true;
        _sequenceDone = true;

        _clickThroughButton.gameObject.SetActive(false);
        // SkipIntro also runs here, so skipping from any phase leaves the intro state completed.
        SkipIntro();
        if (_spinCor != null) {
            StopCoroutine(_spinCor);
        }
        DOTween.KillAll(true, SPIN_TWEEN_ID);

        _spinTextsParent.gameObject.SetActive(false);

        // Lifts the center texts above the other layers so the total stays visible.
        UITools.SetOrderInLayer(100, _centerObjectTexts.gameObject);
        // A prize text that is still flying is removed; its tween callback would otherwise add
        // credits a second time on top of the total set below.
        if (_bigPrizeTextCopy != null) {
            Destroy(_bigPrizeTextCopy.gameObject);
        }
        _selectionRayParticle.gameObject.SetActive(false);
        // Turns off the glow on the prize the ray was on when the skip happened.
        _prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(false);
        if (_wooshSoundSource != null && _wooshSoundSource.clip != null) {
            _audio.FadeAudioSource(_wooshSoundSource, 0.1f);
        }
        _centerObjectTexts.gameObject.SetActive(true);
        // N0 formats the total with digit grouping and no decimals, for example 12345 as 12,345
        // under an English culture.
        ShowWinningsInCenter(_model._totalWinnings.ToString("N0"));
        if (_winnings != null) {
            // The balance is reset and then credited with the full model total in one step,
            // replacing any partial sums added during the spins.
            _winnings.Reset();
            _winnings.AddCredits(_model._totalWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 1f, false, false);
        }

        StartCoroutine(EndSequence(true));
    }

    /// <summary>
    /// Fades out entrance music and twinkle when they are still playing, and starts the bonus music
    /// when the intro would have started it later.
    /// </summary>
    private void SetUpAudioForSkippingToSpin() {
        if (_entranceBgmSource != null && _entranceBgmSource.clip != null) {
            _audio.FadeAudioSource(_entranceBgmSource, 0.3f);
        }
        if (_twinkleSource != null && _twinkleSource.clip != null) {
            _audio.FadeAudioSource(_twinkleSource, 0.3f);
        }
        if (!_playMusicImmediately) {
            StartMusic();
        }
    }

    /// <summary>
    /// One round per winning selection. Each round shows the remaining-count texts and VO, then
    /// steps a ray around the ring until it stops on that selection. It then flies the prize text
    /// to the winnings and adds its value. The next round starts from the position after the last
    /// win, and the end sequence follows the final round.
    /// </summary>
    private IEnumerator Spin() {
        _clickThroughButton.gameObject.SetActive(false);

        int startIndex = 0;
        for (int i = 0; i < _totalSpins; i++) {

            _spinTextsParent.gameObject.SetActive(true);
            // Counts down: with 3 spins it shows 3, 2, 1 over the rounds.
            var remainingNumber = (_totalSpins - i).ToString();
            if (_spinsRemainingNumberText != null) {
                _spinsRemainingNumberText.text = remainingNumber;
            }
            else if (_spinsRemainingNumberTextTb != null) {
                _spinsRemainingNumberTextTb.text = remainingNumber;
            }
            // Singular wording only when exactly one selection is left.
            var remainingText = (_totalSpins - i == 1) ? "selection remaining" : "selections remaining";
            Transform spinsRemainingT = null;
            if (_spinsRemainingTextTb != null) {
                _spinsRemainingTextTb.text = remainingText;
                spinsRemainingT = _spinsRemainingTextTb.transform;
            }
            else {
                _spinsRemainingText.text = remainingText;
                spinsRemainingT = _spinsRemainingText.transform;
            }


            UITools.TweenTextInFromRight(_spinTextsParent, 1f).SetId(SPIN_TWEEN_ID);

            PlaySound(_soundOverrides._startTextWooshIn);
            FCSoundClip selectionsRemainingVOToPlay = null;
            // The override array is read by remaining count minus one and takes priority; the
            // global list is used only when the override array is too short.
            if (_soundOverrides._VO_SelectionsRemaining.Length > _totalSpins - i - 1) {
                selectionsRemainingVOToPlay = _soundOverrides._VO_SelectionsRemaining[_totalSpins - i - 1];
            }
            else if (_globalAudio != null && _globalAudio._selectionsRemainingVO.Length > _totalSpins - i - 1) {
                selectionsRemainingVOToPlay = _globalAudio._selectionsRemainingVO[_totalSpins - i - 1];
            }
            PlaySound(selectionsRemainingVOToPlay);

            // Sorting order 6 puts the center texts back under the spin visuals during the round.
            UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);

            // The haze is faded in only when it was hidden, which is after ResetSpinStartTexts
            // deactivated it at the end of the previous round's text exit.
            if (!_blackHaze.gameObject.activeSelf) {
                _blackHaze.gameObject.SetActive(true);
                _blackHaze.DOFade(0, 0.5f).From().SetId(SPIN_TWEEN_ID);
            }

            yield return new WaitForSeconds(2f);

            PlayVO(() => _globalVo._startVO, _soundOverrides._VO_Start);
            // The global start burst plays only when no valid override played.
            if (!PlaySound(_soundOverrides._startBurst)) {
                PlaySound(_globalAudio._startBurst);
            }

            _blackHaze.DOFade(0, 0.5f)
                .SetId(SPIN_TWEEN_ID);
            if (_startTextSprite != null) {
                _startTextSprite.DOFade(0, 1)
                .SetId(SPIN_TWEEN_ID);
                _startTextSprite.transform.DOScale(3, 1f)
                .SetId(SPIN_TWEEN_ID);
            }
            else {
                DOTween.ToAlpha(() => _startText.color, x => _startText.color = x, 0, 1)
                .SetId(SPIN_TWEEN_ID);
                _startText.transform.DOScale(3, 1f);
            }

            Transform remainingNumberT = null;
            if (_spinsRemainingNumberText != null) {
                remainingNumberT = _spinsRemainingNumberText.transform;
            }
            else if (_spinsRemainingNumberTextTb != null) {
                remainingNumberT = _spinsRemainingNumberTextTb.transform;
            }
            UITools.TweenTextOutLeft(remainingNumberT, 1f, 0, null)
                .SetId(SPIN_TWEEN_ID);
            // When this slide completes, the texts are hidden and reset for the next round.
            spinsRemainingT.DOMoveX(UITools._offScreenTextPosLeft.x, 1f)
                .SetEase(Ease.OutCubic)
                .SetId(SPIN_TWEEN_ID)
                .OnComplete(() => {
                    _spinTextsParent.gameObject.SetActive(false);
                    ResetSpinStartTexts();
                });

            yield return new WaitForSeconds(1f);

            // Rounds after the first begin at the position after the previous win.
            _currentIndex = startIndex;

            int length = _selectionPrizePositions.Length;

            bool slowDown = false;
            float speed = _spinStartSpeed;
            float slowDownSpeedMod = 1.1f;
            float waitMod = 0.95f;

            // Slow devices start at a fixed 0.1 s per step and wait the full step with no early
            // factor.
            if (Brain._slowDevice) {
                speed = 0.1f;
                slowDownSpeedMod = 1.1f;
                waitMod = 1f;
            }

            // Counts steps taken this round; compared with the ring length times the fast-lap
            // count to allow slowing down.
            float totalPrizes = 0;
            bool firstPassComplete = false;

            // Whoosh source is kept so it can be faded when slowdown starts and when skipping to
            // the end.
            FCSoundClip wooshSound = _soundOverrides._prizeSpinWhoosh;
            if (FCSoundClip.IsValid(wooshSound)) {
                _audio.PlaySoundEffect(wooshSound, 0, 1, (AudioSource aSrc) => {
                    _wooshSoundSource = aSrc;
                });
            }
            else if (_globalAudio != null && FCSoundClip.IsValid(_globalAudio._prizeSpinWhoosh)) {
                _audio.PlaySoundEffect(_globalAudio._prizeSpinWhoosh, 0, 1, (AudioSource aSrc) => {
                    _wooshSoundSource = aSrc;
                });
            }

            while (true) {
                // Shows the ray and glow on the current prize and highlights it alone among all
                // prize views.
                if (_currentIndex >= 0 && _currentIndex < length) {
                    var currentPrize = _prizeViews[_currentIndex];
                    _selectionRayParticle.SetUpSelectionRay(currentPrize, speed, _useStaticRayColors, false);

                    _selectionRayParticle.gameObject.SetActive(true);
                    currentPrize._selectedGlow.gameObject.SetActive(true);

                    for (int z = 0; z < _prizeViews.Length; z++) {
                        var prize = _prizeViews[z];
                        if (z == _currentIndex) {
                            prize.SetHighlight(true);
                        }
                        else {
                            prize.SetHighlight(false);
                        }
                    }
                    _leadingSelectionRayParticle.gameObject.SetActive(false);

                    FCSoundClip spinnerTone = null;
                    // Spinner tone for this position comes from the overrides, or from the global
                    // tones when the override is missing or invalid.
                    if (_currentIndex < _soundOverrides._prizeSpinnerTones.Length) {
                        spinnerTone = _soundOverrides._prizeSpinnerTones[_currentIndex];
                    }
                    if (!FCSoundClip.IsValid(spinnerTone) && _globalAudio != null && _currentIndex < _globalAudio._prizeSpinnerTones.Length) {
                        spinnerTone = _globalAudio._prizeSpinnerTones[_currentIndex];
                    }
                    PlaySound(spinnerTone);

                    // The ray must reach the winning position twice after slowdown begins: the
                    // first arrival only sets the flag, the second ends the loop after a
                    // half-second pause.
                    if (slowDown && _currentIndex == _model._winningSelections[i]) {
                        if (firstPassComplete) {
                            yield return new WaitForSeconds(0.5f);
                            _selectionRayParticle.gameObject.SetActive(false);
                            currentPrize._selectedGlow.gameObject.SetActive(false);
                            break;
                        }
                        else {
                            firstPassComplete = true;
                        }
                    }
                }
                else {
                    FC.Debug.LogError("LightsWheelSelection.Spin: prize index is fucked up!");
                    break;
                }

                // Wraps around the ring: on an 8-position ring, index 7 moves to 0.
                var nextIndex = _currentIndex + 1;
                nextIndex = nextIndex % length;

                totalPrizes++;

                if (slowDown) {
                    // Each step after slowdown is 10% longer: 0.08 s becomes 0.088 s, then 0.0968
                    // s, and so on.
                    speed *= slowDownSpeedMod;
                }

                var waitTime = 0f;
                // Yields frame by frame and sums frame times until they reach the step time; with
                // 0.08 s speed and 0.95 factor that is 0.076 s.
                while (waitTime < speed * waitMod) { // just a little early since we don't wanna do this every frame...
					yield return 1;
                    waitTime += Time.deltaTime;
                }

                _selectionRayParticle.gameObject.SetActive(false);
                _prizeViews[_currentIndex]._selectedGlow.gameObject.SetActive(false);

                // Slowdown can only begin after the fast laps: with 8 positions and 2 laps, after
                // 16 steps.
                if (!slowDown && totalPrizes >= length * _fastLoopsToComplete) {
                    // Slowdown starts on the position opposite the winner: on an 8-position ring
                    // with winner 3 that is (3 + 4) % 8 = 7. The ray then passes 3 once, laps
                    // again and stops on 3, for one and a half slowing laps.
                    if (_currentIndex == (_model._winningSelections[i] + length / 2) % length) {
                        slowDown = true;

                        if (_wooshSoundSource != null) {
                            // Whoosh fades over a long time as the ray slows.
                            _audio.FadeAudioSource(_wooshSoundSource, 7, 0, 0, true);
                        }
                    }
                }

                _currentIndex = nextIndex;
                continue;
            }

            // Celebration particles are spawned under the winning position and destroyed after the
            // two-second pause.
            var winParticles = FCUtils.InstantiateAsChild(_winningSelectionParticles, _selectionPrizePositions[_currentIndex], true);

            FCSoundClip prizeSelectSound = null;
            // Override sound takes priority because it is assigned after the global one.
            if (_globalAudio != null && FCSoundClip.IsValid(_globalAudio._prizeSelectSound)) {
                prizeSelectSound = _globalAudio._prizeSelectSound;
            }
            if (FCSoundClip.IsValid(_soundOverrides._prizeSelectSound)) {
                prizeSelectSound = _soundOverrides._prizeSelectSound;
            }
            PlaySound(prizeSelectSound);

            yield return new WaitForSeconds(2f);

            Destroy(winParticles.gameObject);

            _prizeViews[_currentIndex]._vfxBehindText.SetActive(true);
            // The VFX object is on while the text is cloned and off again afterwards, so the copy
            // carries it enabled while the original does not.
            _bigPrizeTextCopy = FCUtils.InstantiateAsChild(_prizeViews[_currentIndex].GetPrizeTextTransform(), _prizeViews[_currentIndex].transform, true);
            _prizeViews[_currentIndex]._vfxBehindText.SetActive(false);
            _bigPrizeTextCopy.DOScale(3, 1)
                .SetId(SPIN_TWEEN_ID);
            // Order 110 draws the copy above the center texts, which sit at 100 after a reset.
            UITools.SetOrderInLayer(110, _bigPrizeTextCopy.gameObject);

            // When the move-to-center sound plays, the separate win sound on arrival is skipped.
            bool playWinSound = true;
            if (PlaySound(_soundOverrides._prizeMoveToCenterSound)) {
                playWinSound = false;
            }

            yield return new WaitForSeconds(1f);

            var prizeWinnings = _prizeViews[_currentIndex]._prize;
            _currentWinnings += prizeWinnings;
            _bigPrizeTextCopy.DOScale(0, 1)
                .SetEase(Ease.InBack)
                .SetId(SPIN_TWEEN_ID);
            // Target resolution: a fixed fallback point, replaced by the center object's position,
            // then by the winnings coin target as long as the end of the bonus has not been
            // reached.
            var targetPos = new Vector3(512, 386, 0);
            if (_centerObject != null) {
                targetPos = _centerObject.transform.position;
            }
            if (!_reachedEndOfBonus) {
                targetPos = _winnings._coinTarget.position;
            }
            _bigPrizeTextCopy.DOMove(targetPos, 1f)
                .SetEase(Ease.InBack)
                .SetId(SPIN_TWEEN_ID)
                .OnComplete(() => {
                    if (playWinSound) {
                        if (!PlaySound(_soundOverrides._prizeWinSound)) {
                            PlaySound(_globalAudio._prizeWinSound);
                        }
                    }
                    // Credits for this prize are added only when the flying text arrives.
                    _winnings.AddCredits(prizeWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0d, 1f, false, false);
                    Destroy(_bigPrizeTextCopy.gameObject);

                    _prizeViews[_currentIndex]._vfxBehindText.SetActive(false);
                });

            // Next round starts at the following position, wrapping at the ring length.
            _currentIndex++;
            _currentIndex = _currentIndex % length;
            startIndex = _currentIndex;

            yield return new WaitForSeconds(3f);
        }

        _spinCor = null;
        // End sequence runs in its normal, unskipped form after the last round.
        StartCoroutine(EndSequence());
    }

    /// <summary>
    /// Activates the center texts and the total-win text, whichever variant is linked, sets its
    /// value and returns its transform.
    /// </summary>
    private Transform ShowWinningsInCenter(string textVal) {
        _centerObjectTexts.gameObject.SetActive(true);
        var totalWinT = _totalWinTextTb != null ? _totalWinTextTb.transform : _totalWinText.transform;
        totalWinT.gameObject.SetActive(true);
        SetText(_totalWinText, _totalWinTextTb, textVal);
        return totalWinT;
    }

    /// <summary>
    /// Shows the total with the explanation texts, then after 4 s covers the bonus with a black
    /// fade and plays the free-games texts. It then sets the free-spin count on the spin button,
    /// marks the sequence done and closes through Hide. When skipped, the total VO is not played.
    /// </summary>
    private IEnumerator EndSequence(bool skipped = false) {
        _reachedEndOfBonus = true;
        _blackHaze.gameObject.SetActive(true);
        // Restores the captured haze alpha before fading in from 0, since earlier fades may have
        // left it at 0.
        _blackHaze.color = new Color(_blackHaze.color.r, _blackHaze.color.g, _blackHaze.color.b, _blackHazeActiveAlpha);
        _blackHaze.DOFade(0, 0.5f)
            .From();
        // This settings flag chooses between writing the model total into the center text and
        // enlarging and raising the existing center texts.
        if (GameSettings.instance._isDorbetorOrCymerio) {
            ShowWinningsInCenter(_model._totalWinnings.ToString("N0"));
        }
        else {
            _centerObjectTexts.DOScale(1.5f, 1f)
            .SetEase(Ease.OutBack, 2);
            _centerObjectTexts.DOLocalMoveY(85, 0.5f);
        }
        _centerVfx.gameObject.SetActive(true);

        _explanationWithSymbolTexts.gameObject.SetActive(true);
        _bonusSymbol.DOFade(0, 0.5f)
            .From();
        var totalTexts = _explanationTexts.Length;
        for (int i = 0; i < totalTexts; i++) {
            _explanationTexts[i].FadeColor(0, 0.5f, true);
        }

        if (!skipped) {
            PlayVO(() => _globalVo._totalBonusPrizesVO, _soundOverrides._VO_TotalBonusPrizes);
        }

        yield return new WaitForSeconds(4f);

        UITools.SetOrderInLayer(6, _centerObjectTexts.gameObject);

        var totalParticles = _startEffectParticles.Length;
        for (int i = 0; i < totalParticles; i++) {
            _startEffectParticles[i].gameObject.SetActive(true);
            _startEffectParticles[i].enableEmission = true;
        }

        _blackBackground.gameObject.SetActive(true);
        // When the 2 s black fade-in completes, the main bonus object is deactivated behind it.
        _blackBackground.DOFade(0, 2)
            .From()
            .OnComplete(() => {
                _bonusGameMain.gameObject.SetActive(false);
            });

        yield return new WaitForSeconds(1f);

        _explanationWithSymbolTexts.gameObject.SetActive(false);
        _centerObjectTexts.gameObject.SetActive(false);

        _freeGamesTextsParent.gameObject.SetActive(true);
        SetText(_freeGamesTotalText, _freeGamesTotalTextTb, _totalFreeSpins.ToString());
        // Each FadeOneOf call fades the first linked target among text, text box and sprite;
        // From() makes it fade in from 0.
        FadeOneOf(_freeGamesTotalText, _freeGamesTotalTextTb, null, 0, 0.5f)
            .From();
        FadeOneOf(_freeGamesText, null, _freeGamesTextSprite, 0, 0.5f)
            .From();
        FadeOneOf(null, null, _freeGamesTextSprite2, 0, 0.5f)
            .From();
        FadeOneOf(_freeGamesStartText, null, _freeGamesStartTextSprite, 0, 0.5f)
            .From();

        PlayVO(() => _globalVo._freeGamesStartVO, _soundOverrides._VO_FreeGamesStart);
        PlaySound(_soundOverrides._freeGamesStartTextWooshIn);

        yield return new WaitForSeconds(1f);
        // One second later the same targets fade back out to 0.
        FadeOneOf(_freeGamesTotalText, _freeGamesTotalTextTb, null, 0, 0.5f);
        FadeOneOf(_freeGamesText, null, _freeGamesTextSprite, 0, 0.5f);
        FadeOneOf(null, null, _freeGamesTextSprite2, 0, 0.5f);
        FadeOneOf(_freeGamesStartText, null, _freeGamesStartTextSprite, 0, 0.5f);

        for (int i = 0; i < totalParticles; i++) {
            _startEffectParticles[i].enableEmission = false;
        }

        // Detached so that deactivating this object in Hide does not hide the free-games texts
        // while they scale up and are destroyed.
        _freeGamesTextsParent.parent = null;
        _freeGamesTextsParent.DOScale(2, 1)
            .OnComplete(() => {
                Destroy(_freeGamesTextsParent.gameObject);
            });


        // Spin button shows the number of free spins about to be played.
        SlotMachine.instance._uiManagerSlotMachine.SetSpinButtonText(_totalFreeSpins);

        PlaySound(_soundOverrides._freeGamesStartTextWooshOut);

        // Set before Hide so that Hide closes the window instead of skipping again.
        _sequenceDone = true;

        Hide();
    }

    /// <summary>
    /// Undoes the start-text fade and scale and the slide of the remaining texts, hides the haze at
    /// its captured alpha, and restores sorting so the total-win text sits one above the center
    /// texts.
    /// </summary>
    private void ResetSpinStartTexts() {
        if (_startTextSprite != null) {
            _startTextSprite.color = Color.white;
            _startTextSprite.transform.localScale = Vector3.one;
        }
        else {
            _startText.color = Color.white;
            _startText.transform.localScale = Vector3.one;
        }

        var numberT = _spinsRemainingNumberTextTb != null ? _spinsRemainingNumberTextTb.transform : _spinsRemainingNumberText.transform;
        // Only x is reset to 0; y keeps its value, and z becomes 0.
        numberT.localPosition = new Vector3(0, numberT.localPosition.y);
        var textT = _spinsRemainingTextTb != null ? _spinsRemainingTextTb.transform : _spinsRemainingText.transform;
        textT.localPosition = new Vector3(0, textT.localPosition.y);

        _blackHaze.gameObject.SetActive(false);
        _blackHaze.color = new Color(_blackHaze.color.r, _blackHaze.color.g, _blackHaze.color.b, _blackHazeActiveAlpha);

        UITools.SetOrderInLayer(100, _centerObjectTexts.gameObject);
        if (_totalWinTextTb != null) {
            UITools.SetOrderInLayer(101, _totalWinTextTb.gameObject);
        }
        else {
            UITools.SetOrderInLayer(101, _totalWinText.gameObject);
        }
    }

    /// <summary>
    /// Adds or removes the shared black overlay through UiManager; does nothing when background
    /// fading is turned off.
    /// </summary>
    public virtual void SetBlackStatus(bool status) {
        if (!_fadeBackground) {
            return;
        }
        if (status) {
            UiManager.instance.AddBlackLayer(UiManager.BlackLayer.Style.Black, 1f, 0, 0.88f);
        }
        else {
            UiManager.instance.RemoveBlackLayer(1f, 0f);
        }
    }

    /// <summary>
    /// Maps a prize type string from the weights file to its prefab; an unknown type or an unlinked
    /// prefab logs an error and returns null.
    /// </summary>
    private LightsSelectionPrize GetPrefabForType(string type) {
        LightsSelectionPrize prefab = null;
        switch (type) {
            case "high":
                prefab = _highPrizePrefab;
                break;
            case "medium":
                prefab = _mediumPrizePrefab;
                break;
            case "low":
                prefab = _lowPrizePrefab;
                break;
            case "pink":
                prefab = _pinkPrizePrefab;
                break;
            case "yellow":
                prefab = _yellowPrizePrefab;
                break;
            case "green":
                prefab = _greenPrizePrefab;
                break;
            case "blue":
                prefab = _bluePrizePrefab;
                break;
            case "cyan":
                prefab = _cyanPrizePrefab;
                break;
            case "red":
                prefab = _redPrizePrefab;
                break;
        }
        if (prefab == null) {
            FC.Debug.LogError("LightsWheelSelection.GetPrefabForColor: Prefab for type is missing! Either you need to link it into this prefab or add your type to the switch statement");
        }
        return prefab;
    }

    /// <summary>
    /// Fixed answers for the window interface: no top bar, no closing on a black-area click, no
    /// black layer of its own and no custom SKU message; the callback and focus methods do nothing.
    /// </summary>
    public bool StillShowTopBar() {
        return false;
    }

    public void HideImmediately() {
    }

    public bool CanCloseFromBlackClick() {
        return false;
    }

    /// <summary>
    /// True between Show and a finishing Hide.
    /// </summary>
    public bool Shown() {
        return _shown;
    }

    public void AddOnCloseCallback(Action cb) {
    }

    public bool IsBlackEnabled() {
        return false;
    }

    public void LostFocus() {
    }

    public void GainedFocus() {
    }

    public virtual bool HasCustomPendingSkuMessage() {
        return false;
    }

    /// <summary>
    /// Tweens the alpha of the first non-null target, checked in the order text, text box, sprite,
    /// and returns null when all three are null.
    /// </summary>
    private Tweener FadeOneOf(TextMeshPro tm, TextBoxProxy tb, SpriteRenderer sr, float val, float animTime) {
        if (tm != null) {
            return DOTween.ToAlpha(() => tm.color, x => tm.color = x, val, animTime);
        }
        else if (tb != null) {
            return DOTween.ToAlpha(() => tb.color, x => tb.color = x, val, animTime);
        }
        else if (sr != null) {
            return DOTween.ToAlpha(() => sr.color, x => sr.color = x, val, animTime);
        }
        return null;
    }

    /// <summary>
    /// Unlike FadeOneOf, this writes to both targets when both are linked.
    /// </summary>
    private void SetText(TextMeshPro tm, TextBoxProxy tb, string val) {
        if (tb != null) {
            tb.text = val;
        }
        if (tm != null) {
            tm.text = val;
        }
    }

    /// <summary>
    /// Bonus music uses the instance clip when valid, otherwise the global bonus clip, and the two
    /// calls pass different flags.
    /// </summary>
    private void StartMusic() {
        if (FCMusicClip.IsValid(_music)) {
            _musicCtrl.Play(_music, true, 0f, 100, 1f, true);
        }
        else if (_globalAudio != null) {
            _musicCtrl.Play(_globalAudio._bonusMusicClip, false, 0f, 100, 1f, false);
        }
    }
    private void ResumeMusic() {
        _musicCtrl.PlaySavedMusic();
    }

    /// <summary>
    /// Returns whether the clip was valid and started, which the callers use to fall back to a
    /// global clip.
    /// </summary>
    private bool PlaySound(FCSoundClip sound, Action<AudioSource> finishCb = null) {
        if (FCSoundClip.IsValid(sound)) {
            _audio.PlaySoundEffect(sound, 0, 1, null, null, 0, 1, 0, finishCb, AudioPlayer.SoundGroup.Important);
            return true;
        }
        return false;
    }
    /// <summary>
    /// The global clip is passed as a getter and only evaluated after the global VO pack is checked
    /// for null; an invalid override falls through to the global clip.
    /// </summary>
    private void PlayVO(Func<FCSoundClip> snd, FCSoundClip sndOvr, Action<AudioSource> finishCb = null) {
        if (sndOvr != null && FCSoundClip.IsValid(sndOvr)) {
            _audio.PlaySoundEffect(sndOvr, 0, 1, null, finishCb, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
        }
        else if (_globalVo != null && snd != null) {
            var sound = snd();
            if (FCSoundClip.IsValid(sound)) {
                _audio.PlaySoundEffect(sound, 0, 1, null, finishCb, 0, 1, 0, null, AudioPlayer.SoundGroup.Important);
            }
        }
    }
}
