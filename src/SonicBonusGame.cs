/*
 * Runs a capsule-picking bonus game in which every outcome is fixed before the player picks
 * anything. SetupPrizes fills one queue of three picked prizes and one queue of leftover prizes
 * per round, and sums the total winnings. It builds these rounds from a chain of server spins or
 * from a shuffle bag. At play time, clicks queue up to three capsules, and Update sends Sonic at
 * each one in turn. Each hit dequeues the next predetermined prize, so the capsule chosen never
 * changes the result. The Animator triggers and the shared flags _isHandlingPick,
 * _isHandlingRound, _pendingPicks and _forceAdvance gate input, and they move the flow through
 * boards, transitions, tally and exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using FC;
using Sirenix.OdinInspector;
using TMPro;
#pragma warning disable 649
using UnityEngine;
using UnityEngine.UI;
#pragma warning restore 649

public class SonicBonusGame : MiniGameBase
{
    /// <summary>
    /// Server spin reel indexes are cast straight to this enum, so the order of its values matters:
    /// Rabbit is 0 and Strike is 5, and Eggman is the value 4 that SetupPrizes counts toward the
    /// jackpot.
    /// </summary>
    public enum PrizeType
    {
        Rabbit,
        Squirrel,
        Chicken,
        AnimalGroup,
        Eggman,
        Strike
    }

    [System.Serializable]
    public class Prize
    {
        public PrizeType _prizeType;
        public SonicBonusPrize _prize;
        public int _creditIndex;

        public FCSoundClip _onOpen;
        public FCSoundClip[] _onOpenRandom;
    }

    [Header("Setup")]
    public Transform _boardRoot;
    public Transform _eggmanRoot;
    public Transform _sonicRoot;
    public Animator _anim;
    public SonicBonusItem _pickItem;
    /// <summary>
    /// Capsules still unopened on the current board; a capsule is removed when a valid hit lands on
    /// it, so FinishBoard only reveals the rest.
    /// </summary>
    private List<SonicBonusItem> _items = new List<SonicBonusItem>();
    /// <summary>
    /// Clicked capsules waiting for Sonic's attack, in click order; OnItemClickInternal caps it at
    /// three, and JumpAtNextItem dequeues the head on each hit.
    /// </summary>
    private Queue<SonicBonusItem> _targetItems = new Queue<SonicBonusItem>();

    [Header("UI")]
    public Transform _startT;
    public float _startDelay;
    public GameObject[] _eggmanHealth;
    public GameObject _FXEggmanHealth;
    public GameObject _toolTip;
    public GameObject _toolTipButton;
    public TextMeshProUGUI _picksText;
    public CreditBalance _runningCoinBalance;
    public CreditBalance _jackpotCoinBalance;
    public CreditBalance[] _animalCoinTotals;
    [Header("Animal Values")]
    public GameObject _animalValuesBoard;
    public RectTransform _animalsRoot;
    public Transform _animalsValuesBoardBg;
    public TextBoxProxy _animalValuesMultiplier;
    public GameObject _animalValuesMultiplierRoot;
    public Image _tweenImage;
    public Transform _eggmanMeterTarget;
    public GameObject[] _livesObjects;
    public Transform _pickBanner;
    public Transform _crossHairsParent;
    public Transform _crossHairs;
    public GameObject _exclamationPoint;
    public Transform _hitParticles;
    public Transform _defeatExplosionParticles;
    public ParticleSystem _jackpotBoxArrows;
    public CanvasGroup _uiCanvasGroup;
    public Transform _eggmanHitFx;
    public float _hitFxHideDelay;

    [Header("AnimationTuning")]
    public float _capsuleShakeTime;
    public Vector3 _capsuleShakeStrength;
    public int _capsuleShakeVibrato;
    public float _prizePopAnimTime;
    public float _delayBetweenCapsulePop;
    public float _delayBeforeAllReveal;
    public float _crossHairsMoveTime;
    public Vector3 _crosshairScaleMax;
    public Vector3 _boardScaleMax;
    public float _boardTweenOutTime;
    public float _countUpDelay;

    [Header("Tuning")]
    public Prize[] _prizes;
    /// <summary>
    /// One capsule is spawned per offset, so the length of this array sets the board size.
    /// </summary>
    public Vector3[] _spawnOffsets;
    /// <summary>
    /// Only the first config is applied, when the transition into the bonus starts.
    /// </summary>
    public RunningAnimationController.RunnerSpeedConfig[] _roundRunConfigs;

    private RunningAnimationController _rac;
    private Transform _sonicOriginalParent;
    private Transform _eggmanOriginalParent;
    private int _eggmanOriginalLayer;
    private Vector3 _sonicOriginalPos;
    /// <summary>
    /// Per-round queues built by SetupPrizes; index N holds round N's three picked prizes in reveal
    /// order, and _prizeUnpicked holds what the other capsules show at the end of that round.
    /// </summary>
    private List<Queue<SonicTuning.BonusPrize>> _prizePicks;
    private List<Queue<SonicTuning.BonusPrize>> _prizeUnpicked;
    private Transform _currentBoard;
    /// <summary>
    /// Update waits 0.35 s after this time before jumping at the next target; JumpAtNextItem pushes
    /// it far into the future while a jump is in the air.
    /// </summary>
    private float _lastHitTime;
    private List<SonicBonusPrize> _revealedPrizes;
    private Vector3 _eggmanHitPrizePos;
    private bool _skippableIntroPlaying;
    private Sequence _startTextSequence;
    private Coroutine _startTextCor;
    private AudioSource _transitionSfxSource;
    private AudioSource _eggmanVoSource;
    private bool _transitionStarted;

    [Header("Sounds")]
    public float _musicDelay;
    public FCSoundClip _eggmanDeath;
    public FCSoundClip _bonusCountUp;
    public FCSoundClip _bonusCountUpLoop;
    public FCSoundClip _bonusStart;
    public FCSoundClip _bonusVo;
    public FCSoundClip _bonusComplete;
    public FCSoundClip _bonusTrigger;
    public FCSoundClip _popUpOpen;
    public FCSoundClip _popUpClose;
    public FCSoundClip _eggmanVo;
    public FCSoundClip _transitionFx;
    public FCSoundClip _capsulesAppear;
    public FCSoundClip _capsuleClicked;
    public FCSoundClip _capsuleShake;
    public FCSoundClip _prizesIncrease;
    public FCSoundClip _popOpenInGame;
    public FCMusicClip _introMusic;
    public FCSoundClip _eggmanAttackSequence;
    public FCSoundClip _bonusExitIn;
    public FCSoundClip _bonusExitOut;
    public FCSoundClip _eggmanShipIn;
    public FCSoundClip _eggmanShipOut;
    public FCSoundClip[] _sonicCapsuleHit;
    public FCSoundClip _eggmanExcalmation;
    public FCSoundClip _fireworkLoop;
    public FCSoundClip _jackpotVo;

    /// <summary>
    /// When set, SetupPrizes turns every pick into a Strike and adds the last bet amount per pick
    /// to the winnings.
    /// </summary>
    public static bool _shortBonus;
    /// <summary>
    /// When set, SetupPrizes rerolls server spin chains until one holds enough Eggman entries for
    /// the jackpot.
    /// </summary>
    public static bool _forceJackpot;

    public static SonicBonusGame instance;
    /// <summary>
    /// Collects OnOtherCapsuleClicked from each targeted capsule; it is invoked before each new
    /// target is added and reset when a board is built.
    /// </summary>
    public Action OnOtherItemClicked;

    private bool _isHandlingPick;
    private bool _isHandlingRound;
    private int _currentRound;
    private bool _forceAdvance;
    private int _lives;
    private bool _shownBanner;
    private bool _toolTipShowing;
    private WindowV2 _toolTipWindow;
    private Dictionary<PrizeType, double> _animalValues = new Dictionary<PrizeType, double>();
    private double _averageAnimalValue;
    private SonicTuning _tuning;

    /// <summary>
    /// Key in the generic key-value collection whose presence records that the bonus has already
    /// been played.
    /// </summary>
    private const string PD_FTUE_KEY = "son_bonus_ft";
    private bool _firstTimePlay;
    private GameObject FX_Health;
    private AudioSource _fireworkSource;
    /// <summary>
    /// Number of hits whose shake tween hasn't finished yet; OnItemClickInternal rejects clicks
    /// while it is non-zero, and JumpAtNextItem uses it to stagger pops.
    /// </summary>
    private int _pendingPicks;
    private bool _hitEggman;
    /// <summary>
    /// Eggman prizes revealed so far; it indexes the health icons and is compared with
    /// _hitsForJackpot to choose the ending.
    /// </summary>
    private int _eggmanHits;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        _rac = RunningAnimationController.instance;
        _tuning = SonicTuning.instance;
        AudioPlayer.instance.PlaySoundEffect(_bonusTrigger);
        UiManager._needsPhysics = true;
        UiManager.instance.SetPhysicsSettings();
        // Arrows stay off until UpdateEggmanHealth bursts them for one second.
        _jackpotBoxArrows.enableEmission = false;
        _toolTipButton.SetActive(false);
        _animalValuesBoard.SetActive(false);

        var genericKeyValues = Brain.instance.GetGenericKeyValueCollection();
        // On the first play the key is added, so later sessions find it.
        if (genericKeyValues.ContainsKey(PD_FTUE_KEY))
        {
        _firstTimePlay = false;
        }
        else
        {
            genericKeyValues.Add<bool>(PD_FTUE_KEY, true);
            _firstTimePlay = true;
        }
        _firstTimePlay = true;
        // Runs without animation, so the coroutine finishes in its first step.
        AbsorbAnimalContainers();

    }

    /// <summary>
    /// Sets up round state and prize data, reparents the runner and Eggman into the bonus scene,
    /// starts intro music and hooks the escape key.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Blocks capsule clicks until SetupBoard finishes building the first board.
        _isHandlingRound = true;
        _currentRound = 0;
        _lives = _tuning._sonicLives;
        // Eggman and Strike are never added, so GetAnimalValue yields 0 for them and they award no
        // coins; Add would throw if Start ran twice.
        _animalValues.Add(PrizeType.Chicken, 0);
        _animalValues.Add(PrizeType.Rabbit, 0);
        _animalValues.Add(PrizeType.Squirrel, 0);
        _animalValues.Add(PrizeType.AnimalGroup, 0);
        SetupPrizes();
        SetupSonic();
        SetupEggman();
        Camera3DController.instance._3DSceneOrthographic.gameObject.SetActive(true);
        SlotMachine.instance.SetUiActive(false);

        MusicController.instance.Play(_introMusic, true, 0, 100, 0.5f, false);

        // Removed again in EndGameComplete and OnDestroy.
        UiManager.instance._escapeKeyOverrideCb += GoBackOverride;

        _genericCoinPrize.SetQuantity(_totalWinnings, true);
        HandlePrizes(SyncType.Model);
    }

    /// <summary>
    /// Starts the entry transition once; a repeat call returns at once. With skippingAnimations
    /// set, it leaves out the sliding start text and the transition sound, but camera, reel and
    /// music changes still happen. Each camera animation calls StartAnimation when it completes,
    /// and that fires the CreateBoard trigger.
    /// </summary>
    public void StartTransitionIn(bool skippingAnimations)
    {
        if (_transitionStarted)
        {
            return;
        }

        SetupUI();

        if (!skippingAnimations)
        {
            _startTextCor = StartCoroutine(ShowStartText());
        }
        _rac.ChangeSpeed(_roundRunConfigs[0]);
        _rac.SwitchGroundTiles(true);
        _rac._swapAssets.SwitchAssets(true);
        foreach (var anim in RunningAnimationController.instance._camAnims)
        {
            anim.Animate("SonicBonusEnter", StartAnimation);
        }
        SlotMachine.instance._reelHolderAnimator.SetTrigger("BonusGameStart");

        ReelHolderSonicMachine.instance.HideVfxForBonus();
        RectTransform topBarRT = LobbyTopBar.instance.GetComponent<RectTransform>();
        // Slides the lobby top bar up by 150; EndGameComplete slides it back down by the same
        // amount.
        topBarRT.DOAnchorPosY(topBarRT.anchoredPosition.y + 150, 0.5f);
        _rac._eggmanRoot.gameObject.ChangeLayer(Layers.scene3dMidId);

        if (!skippingAnimations)
        {
            // The source is captured so SkipIntro can cut the sound off.
            AudioPlayer.instance.PlaySoundEffect(_transitionFx,
            0, 1f, (source) =>
            {
                _transitionSfxSource = source;
            });
        }

        
        MusicController.instance.StopMusic();
        MusicController.instance.Play(_music, true, 0, 100, 1, true);
        _transitionStarted = true;
    }

    /// <summary>
    /// Jumps the intro to its end state. If the transition hasn't started yet, it runs it first
    /// without animations, then sends Skip to every animator involved and stops the start text, the
    /// transition sound and the Eggman voice.
    /// </summary>
    private void SkipIntro()
    {
        if (!_transitionStarted)
        {
            StartTransitionIn(true);
        }

        _skippableIntroPlaying = false;
        _forceAdvance = false;
        _anim.SetTrigger("Skip");
        // Clears any CreateBoard trigger already set, so the Animator consumes Skip rather than a
        // pending board build.
        _anim.ResetTrigger("CreateBoard");
        SlotMachine.instance._reelHolderAnimator.SetTrigger("Skip");
        SlotMachine.instance.SetChildRendering(false);
        foreach (var anim in RunningAnimationController.instance._camAnims)
        {
            anim.Animate("Skip", null);
        }

        if (_startTextCor != null)
        {
            StopCoroutine(_startTextCor);
        }

        if (_startTextSequence != null)
        {
            _startTextSequence.Kill();
        }
        _startT.gameObject.SetActive(false);

        if (_transitionSfxSource != null)
        {
            _transitionSfxSource.Stop();
        }

        ToggleExclamationPoint(false);

        RunningAnimationController.instance.EggmanAnimTrigger("Skip");

        if (_eggmanVoSource != null)
        {
            _eggmanVoSource.Stop();
        }
    }

    /// <summary>
    /// Marks the intro as skippable so Update calls SkipIntro when ForceAdvance arrives; returning
    /// players (not _firstTimePlay) skip at once.
    /// </summary>
    public void SkippableIntroStarted()
    {
        _skippableIntroPlaying = true;
        _forceAdvance = false;
        if (!_firstTimePlay)
        {
            SkipIntro();
        }
    }

    /// <summary>
    /// After _startDelay, slides the start text in from 1000 units left with an overshoot, holds it
    /// for 0.5 s and slides it 1000 units past its start to the right. The whole sequence takes 1.5
    /// s, and the text is hidden on completion.
    /// </summary>
    private IEnumerator ShowStartText()
    {
        yield return new WaitForSeconds(_startDelay);

        float startX = _startT.position.x;
        _startT.position += Vector3.left * 1000;
        _startT.gameObject.SetActive(true);
        PlaySfx(_bonusStart, 0.5f);
        _startTextSequence = DOTween.Sequence()
        .Append(_startT.DOMoveX(startX, 0.5f).SetEase(Ease.OutBack))
        .AppendInterval(0.5f)
        .Append(_startT.DOMoveX(startX + 1000, 0.5f).SetEase(Ease.InBack))
        .OnComplete(() =>
        {
            _startT.gameObject.SetActive(false);
            _startTextSequence = null;
        });
        // The coroutine handle is cleared once the sequence exists; from then on SkipIntro stops
        // the text by killing _startTextSequence.
        _startTextCor = null;
    }

    public void PlayEggmanVo()
    {
        AudioPlayer.instance.PlaySoundEffect(_eggmanVo,
        0, 1f, (source) =>
        {
            _eggmanVoSource = source;
        });
    }

    /// <summary>
    /// Shows the tooltip window even if another window is busy. _toolTipShowing is set right after
    /// the request, before the window callback runs, so clicks are refused at once; the hide
    /// callback clears both the flag and the window reference.
    /// </summary>
    public void ShowJackpotAreaToolTip()
    {
        WindowManager.instance.TryShowWindow(
        new WindowRequest(_toolTip, "sonic-bonus-tooltip", 0,
       (window) => 
       {
           _toolTipWindow = window;
           _toolTipWindow.AddOnHideCallback((wV2) =>
           {
               _toolTipShowing = false;
               _toolTipWindow = null;
           });
       }),
       BusyBehaviour.ForceShow);
       _toolTipShowing = true;
    }

    /// <summary>
    /// Acts only once the window reference has come back from WindowManager; before that, nothing
    /// is hidden.
    /// </summary>
    private void HideToolTip()
    {
        if(_toolTipShowing && _toolTipWindow != null)
        {
            _toolTipWindow.TryHide();
            _toolTipShowing = false;
        }
    }

    private void StartAnimation()
    {
        _anim.SetTrigger("CreateBoard");
    }

    /// <summary>
    /// Rebuilds every prize queue and the total from scratch, replacing any state from an earlier
    /// call.
    /// </summary>
    public double GetSimulatorWinnings()
    {
        SetupPrizes();
        return _totalWinnings;
    }

    private void SetupUI()
    {
        _pickItem.gameObject.SetActive(false);

        UpdateEggmanHealth();
        _runningCoinBalance.Reset();
        _jackpotCoinBalance.Reset();
        _jackpotCoinBalance.AddCredits(GetJackpotAmount(), true);
    }

    /// <summary>
    /// Missing keys (Eggman, Strike) give 0. Example: Rabbit worth 200 with modifier 1.5 returns
    /// 300.
    /// </summary>
    private double GetAnimalValue(PrizeType prizeType, double modifier = 1)
    {
        return _animalValues.ContainsKey(prizeType) ? _animalValues[prizeType] * modifier : 0;
    }

    /// <summary>
    /// Fixes all bonus results in advance: animal values, the per-round pick and leftover queues,
    /// _totalWinnings, and the tracking values. With server spins, each spin in a randomly chosen
    /// chain supplies one round's three picks. Otherwise the picks are drawn from a shuffle bag,
    /// and rounds are limited by the number of multipliers.
    /// </summary>
    private void SetupPrizes()
    {
        if(_tuning == null)
        {
            _tuning = SonicTuning.instance;
        }
        CustomSonicSpins sonicSpinsCustomMechanics = SlotMachine.instance._model.GetCustomMechanics<CustomSonicSpins>();
        // Average animal value for the current bet, divided by the tuning's bet modifier; every
        // animal and jackpot value scales from it.
        _averageAnimalValue = sonicSpinsCustomMechanics.GetAverageAnimalBonusValue() / _tuning._animalBetMod;


        // Rounded to the nearest 10. Example: average 1234 with modifier 0.5 gives 617, then 61.7,
        // rounded to 62, so 620. Math.Round uses banker's rounding here, so 62.5 becomes 62.
        _animalValues[PrizeType.Rabbit] = System.Math.Round((_averageAnimalValue * _tuning._rabbitPrizeMod) / 10) * 10;
        _animalValues[PrizeType.Squirrel] = System.Math.Round((_averageAnimalValue * _tuning._squirrelPrizeMod) / 10) * 10;
        _animalValues[PrizeType.Chicken] = System.Math.Round((_averageAnimalValue * _tuning._chickenPrizeMod) / 10) * 10;

        bool useOldMethod = false;
        List<ServerSpin> spinconfigs = null;
        ServerSpin simulatedFirstSpin = null;

        if (ServerSpinsManager.UseServerSpins && !useOldMethod)
        {
            // find first spin with target win ratio
            List<ServerSpin> allSpins = MiniGameBase.LoadGames(3);
            int spinsCount = allSpins.Count;
            spinconfigs = new List<ServerSpin>();
            int sanityMax = 0;
            while (true)
            {
                sanityMax += 1;
                spinconfigs.Clear();

                // get a spin
                int randomIndex = UnityEngine.Random.Range(0, spinsCount);
                ServerSpin randomSpin = allSpins[randomIndex];

                double randomSpinWinRatio = randomSpin.GetRoundedWinRatioForSequence();
                bool ftueSequence = false;
                // In the first-time spin phase, the first bonus looks for a win ratio of 20 and
                // the second for 10, within 1 either way. Later bonuses compare the spin with
                // itself and always pass. Example: first bonus, spin ratio 19.4, difference 0.6,
                // accepted; 21.3 is rejected and the loop draws again.
                if (ServerSpinsManager.InFtueSpins && !_shortBonus && !_forceJackpot)
                {
                    if (sanityMax <= 5000)
                    {
                        int playedBonusGames = DataPersister.instance._data.bonusGamesPlayed;

                        double targetWinRatio =
                        playedBonusGames == 0 ? 20 :
                        playedBonusGames == 1 ? 10 :
                        randomSpinWinRatio;
                        if (Mathf.Abs((float)(randomSpinWinRatio - targetWinRatio)) > 1f)
                        {
                            // keep looking
                            continue;
                        }
                        else
                        {
                            ftueSequence = true;
                        }
                    }
                    else
                    {
                        FC.Debug.LogError("couldn't find game with target win ratio!");
                    }
                }

                spinconfigs.Add(randomSpin);
                if (!SlotMachine.instance._simulatorSkipLogs)
                {
                    FC.Debug.Log("found valid game! idx=" + randomIndex + ", ftue=" + ftueSequence + ", winRatio=" + randomSpinWinRatio.ToString("N2") + ", tries=" + sanityMax.ToString("N0"));
                    FC.Debug.Log("round picks: winRatio=" + randomSpin.GetRoundedWinRatio().ToString("N2") + ", " + (PrizeType)randomSpin._reelIndexes[0] + ", " + (PrizeType)randomSpin._reelIndexes[1] + ", " + (PrizeType)randomSpin._reelIndexes[2] + "");
                }

                // build all the prizes and the jackpot based on this server spin
                int sonicsFound = 0;
                // Follows the _nextSpin links, adding each later spin as another round, and counts
                // reel entries equal to 4 (Eggman) across the whole chain.
                while (true)
                {
                    for (int reelIndex = 0; reelIndex < 3; reelIndex++)
                    {
                        if (randomSpin._reelIndexes[reelIndex] == 4)
                        {
                            sonicsFound += 1;
                        }
                    }

                    randomSpin = randomSpin._nextSpin;
                    if (randomSpin != null)
                    {
                        spinconfigs.Add(randomSpin);
                        if (!SlotMachine.instance._simulatorSkipLogs)
                        {
                            FC.Debug.Log("round picks: winRatio=" + randomSpin.GetRoundedWinRatio().ToString("N2") + ", " + (PrizeType)randomSpin._reelIndexes[0] + ", " + (PrizeType)randomSpin._reelIndexes[1] + ", " + (PrizeType)randomSpin._reelIndexes[2] + "");
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // A forced jackpot rerolls chains with fewer Eggman entries than _hitsForJackpot,
                // keeping the last chain with an error after 1000 tries; without the flag the
                // first chain accepted here is used.
                if (_forceJackpot && sanityMax >= 1000)
                {
                    FC.Debug.LogError("couldn't find valid sonic bonus game results for _forceJackpot");
                    break;
                }
                else if (_forceJackpot && sonicsFound < _tuning._hitsForJackpot)
                {
                    FC.Debug.Log("not a valid game. we want a jackpot");
                    spinconfigs.Clear();
                    sonicsFound = 0;
                }
                else
                {
                    break;
                }
            }
        }


        // The group prize is worth the three single animals together. Example: 620 + 400 + 300 =
        // 1320.
        _animalValues[PrizeType.AnimalGroup] =
            _animalValues[PrizeType.Chicken] +
            _animalValues[PrizeType.Rabbit] +
            _animalValues[PrizeType.Squirrel];


        //Determine the prizes
        int numRounds = 0;
        int jackpotCheck = 0;
        int _whileLoopFailsafe = 10000;
        // With a server chain the rounds come from the chain, so no cap applies; otherwise each
        // round needs its own entry in _roundMultipliers.
        int roundMultiplierCount =  (spinconfigs != null) ? 0 : _tuning._roundMultipliers.Length;

        if(Brain.instance._slotMachineModel.SimulatorAnyRunning())
        {
            _whileLoopFailsafe = 5;
        }

        while (true)
        {
            if(spinconfigs == null)
            {
                if(--_whileLoopFailsafe <= 0)
                {
                    if(!Brain.instance._slotMachineModel.SimulatorAnyRunning())
                    {
                        FC.Debug.LogError("Couldn't get bonus config");
                    }
                    break;
                }
            }

            // Starts at -1 so the pre-increment below makes the first round index 0.
            numRounds = -1;
            jackpotCheck = 0;
            _totalWinnings = 0;
            _prizePicks = new List<Queue<SonicTuning.BonusPrize>>();
            _prizeUnpicked = new List<Queue<SonicTuning.BonusPrize>>();

                int sonicLives = _tuning._sonicLives;
                // Rounds are built until Strike picks use up all lives or enough Eggman picks
                // reach the jackpot. Example: 3 lives and rounds of (Strike, Rabbit, Chicken),
                // (Strike, Strike, Squirrel) stop after the second round.
                while (sonicLives > 0 && jackpotCheck < _tuning._hitsForJackpot)
                {
                    ++numRounds;
                    if (spinconfigs != null)
                    {
                        // Round N takes its three picks from the Nth spin of the chain.
                        simulatedFirstSpin = spinconfigs[numRounds];
                    }
                    else if (numRounds >= roundMultiplierCount)
                    {
                        --numRounds;
                        break;
                    }

                    // The bag is filled from round 0's prize config for every round. Copies
                    // already fixed by the server spin are subtracted, so the leftovers exclude
                    // them. Example: config holds 3 Rabbits and the spin picked 1, so 2 go in the
                    // bag.
                    URandom.ShuffleBagCollection<SonicTuning.BonusPrize> coll
                        = new URandom.ShuffleBagCollection<SonicTuning.BonusPrize>(Brain.instance._rnd._rand);
                    int prizeCount = 0;
                    for (int j = 0; j < _tuning._rounds[0]._prizes.Length; ++j)
                    {
                        SonicTuning.BonusPrize prizeConfig = _tuning._rounds[0]._prizes[j];
                        int numPrizes = prizeConfig._numPrizes;
                        if(simulatedFirstSpin != null)
                        {
                            for (int i = 0; i < 3; ++i)
                            {
                                if ((byte)prizeConfig._type == simulatedFirstSpin._reelIndexes[i])
                                {
                                    --numPrizes;
                                }
                            }
                        }
                        if (numPrizes > 0)
                        {
                            coll.Add(prizeConfig, numPrizes);
                        }
                        // Adds the full configured count, before the subtraction above, so
                        // prizeCount is the total capsule count of the board.
                        prizeCount += prizeConfig._numPrizes;
                    }

                    _prizePicks.Add(new Queue<SonicTuning.BonusPrize>());
                    _prizeUnpicked.Add(new Queue<SonicTuning.BonusPrize>());
                    for (int j = 0; j < 3; ++j)
                    {
                        PrizeType type = PrizeType.Strike;
                        if (simulatedFirstSpin != null)
                        {
                            type = (PrizeType)simulatedFirstSpin._reelIndexes[j];
                        }
                        else
                        {
                            type = coll.Next()._type;
                        }

                        SonicTuning.BonusPrize prizeConfig = new SonicTuning.BonusPrize
                        {
                            _type = type
                        };
                        // A short bonus replaces each pick with a Strike and pays the last bet
                        // amount for it instead of an animal value.
                        if (_shortBonus)
                        {
                            prizeConfig = new SonicTuning.BonusPrize();
                            prizeConfig._type = PrizeType.Strike;
                            _totalWinnings += Brain.instance._slotMachineModel._lastBetAmount;
                        }

                        _prizePicks[numRounds].Enqueue(prizeConfig);
                        // Each pick adds its animal value times this round's multiplier; Eggman
                        // and Strike add 0.
                        _totalWinnings += GetAnimalValue(prizeConfig._type, _tuning._roundMultipliers[numRounds]);

                        if (prizeConfig._type == PrizeType.Strike)
                        {
                            --sonicLives;
                        }
                        else if (prizeConfig._type == PrizeType.Eggman)
                        {
                            ++jackpotCheck;
                        }
                    }

                    // Fills the leftover queue with board size minus the three picks. Example: 12
                    // prizes gives 9 leftovers drawn from the bag.
                    for (int j = 0; j < prizeCount - _prizePicks[numRounds].Count; ++j)
                    {
                        SonicTuning.BonusPrize unpickedPrize = coll.Next();
                        _prizeUnpicked[numRounds].Enqueue(unpickedPrize);
                    }
                }

                // The jackpot is added on top of the animal winnings only when Eggman picks reach
                // _hitsForJackpot.
                if (jackpotCheck >= _tuning._hitsForJackpot)
                {
                    _totalWinnings += GetJackpotAmount();
                }
                // Records the group value divided by 9 and by the bet modifier, and the number of
                // rounds built.
                _trackingVal1 = _animalValues[PrizeType.AnimalGroup] / 9d / (double)_tuning._animalBetMod;
                _minigameBetSize = _trackingVal1;
                _trackingVal2 = _prizePicks.Count;

                break;
        }
    }

    /// <summary>
    /// Offline check of board tuning that logs statistics over 100 simulated boards. A weighted bag
    /// picks each board's size from 5 to 15, and a second weighted bag spreads size minus 2 prizes
    /// over six slots, capped at 3 each. A board counts as valid only when the first two slots each
    /// hold at least one prize; otherwise it is rebuilt, up to 100 times.
    /// </summary>
    public static void TestBonusTuning()
    {
        var rnd = Brain.instance._secureRnd._rand;

        var roundPrizeCt = new URandom.ShuffleBagCollection<int>(rnd);
        roundPrizeCt.Add(5, 10);
        roundPrizeCt.Add(6, 10);
        roundPrizeCt.Add(7, 10);
        roundPrizeCt.Add(8, 10);
        roundPrizeCt.Add(9, 10);
        roundPrizeCt.Add(10, 10);
        roundPrizeCt.Add(11, 10);
        roundPrizeCt.Add(12, 10);
        roundPrizeCt.Add(13, 10);
        roundPrizeCt.Add(14, 5);
        roundPrizeCt.Add(15, 5);

        var prizeCts = new URandom.ShuffleBagCollection<int>(rnd);
        prizeCts.Add(1, 10);
        prizeCts.Add(2, 7);
        prizeCts.Add(3, 10);
        prizeCts.Add(4, 5);
        prizeCts.Add(5, 10);
        prizeCts.Add(6, 3);

        int prizeTotal = 0;
        int prizeMax = 0;
        int prizeMin = 100;

        int[] roundTotals = new int[6];
        int[] roundMin = {100, 100, 100, 100, 100, 100};
        int[] roundMax = new int[6];

        for (int i = 0; i < 100; ++i)
        {
            int[] prizes = new int[6];
            int roundPrizes = roundPrizeCt.Next();
            bool validBoard = false;

            int timeout = 0;

            while (!validBoard)
            {
                // When the chosen slot is already at 3, --j repeats the draw. At most 15 - 2 = 13
                // draws go into 6 × 3 = 18 places, so the retry always ends.
                for (int j = 0; j < roundPrizes - 2; ++j)
                {
                    int prizeIndex = prizeCts.Next();
                    // The bag yields 1 to 6, so subtracting 1 gives slot indexes 0 to 5.
                    int current = prizes[prizeIndex - 1];
                    if (current < 3)
                    {
                        ++prizes[prizeIndex - 1];
                    }
                    else
                    {
                        --j;
                    }
                }

                if (prizes[0] >= 1 && prizes[1] >= 1)
                {
                    validBoard = true;
                }
                else
                {
                    prizes = new int[6];
                }

                ++timeout;
                if (timeout > 100)
                {

                    if(!Brain.instance._slotMachineModel.SimulatorAnyRunning())
                    {
                        FC.Debug.LogError("Something broke!");
                    }
                    break;
                }
            }

            prizeTotal += roundPrizes;
            if (roundPrizes > prizeMax)
            {
                prizeMax = roundPrizes;
            }
            else if (roundPrizes < prizeMin)
            {
                prizeMin = roundPrizes;
            }

            for (int j = 0; j < roundTotals.Length; ++j)
            {
                roundTotals[j] += prizes[j];

                if (prizes[j] > roundMax[j])
                {
                    roundMax[j] = prizes[j];
                }
                else if (prizes[j] < roundMin[j])
                {
                    roundMin[j] = prizes[j];
                }
            }
        }

        FC.Debug.LogError("Total Animals: " + prizeTotal / 100f + "Min: " + prizeMin + "Max: " + prizeMax + "\n" +
        "Round 1 animals: " + roundTotals[0] / 100f + "Min: " + roundMin[0] + "Max: " + roundMax[0] + "\n" +
        "Transition 1 animals: " + roundTotals[1] / 100f + "Min: " + roundMin[1] + "Max: " + roundMax[1] + "\n" +
        "Round 2 animals: " + roundTotals[2] / 100f + "Min: " + roundMin[2] + "Max: " + roundMax[2] + "\n" +
        "Transition 2 animals: " + roundTotals[3] / 100f + "Min: " + roundMin[3] + "Max: " + roundMax[3] + "\n" +
        "Round 3 animals: " + roundTotals[4] / 100f + "Min: " + roundMin[4] + "Max: " + roundMax[4] + "\n" +
        "Transition 3 animals: " + roundTotals[5] / 100f + "Min: " + roundMin[5] + "Max: " + roundMax[5]);
    }

    /// <summary>
    /// Linear search of the inspector entries; returns null when no entry has the type.
    /// </summary>
    private Prize GetPrizeForType(PrizeType type)
    {
        for (int i = 0, cnt = _prizes.Length; i < cnt; ++i)
        {
            if (_prizes[i]._prizeType == type)
            {
                return _prizes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Stops the runner's position tweens, then saves its parent and world position so
    /// EndGameTransition can put it back exactly.
    /// </summary>
    private void SetupSonic()
    {
        _rac.KillRunnerXPosTweens();
        Transform sonicT = _rac._runnerRoot;
        _sonicOriginalPos = sonicT.position;
        _sonicOriginalParent = sonicT.parent;
        sonicT.SetParent(_sonicRoot);
    }

    /// <summary>
    /// Saves Eggman's parent and layer for EndGameTransition, then seats him at the bonus root with
    /// identity local transform and moves him to the layer drawn above the scene.
    /// </summary>
    private void SetupEggman()
    {
        Transform eggT = _rac._eggmanRoot;
        _eggmanOriginalParent = eggT.parent;
        _eggmanOriginalLayer = eggT.gameObject.layer;
        eggT.SetParent(_eggmanRoot);
        eggT.localPosition = Vector3.zero;
        eggT.localRotation = Quaternion.identity;
        eggT.gameObject.ChangeLayer(Layers.scene3dAboveId);
        _rac._eggmanRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds a fresh board for _currentRound. An existing board is destroyed first. If there is
    /// none and the banner hasn't been shown, the banner runs for first-time players and is marked
    /// as shown for others. Unless immediate, capsule sprites start at Eggman's position, shake,
    /// then fly out to their slots over 0.5 s, and only then do the handling flags clear to allow
    /// clicks.
    /// </summary>
    public void SetupBoard(bool immediate = false)
    {
        FC.Debug.Log("SonicBonusGame.SetupBoard: round=" + _currentRound);

        if (_currentBoard != null && _currentBoard.gameObject != null)
        {
            Destroy(_currentBoard.gameObject);
            _items.Clear();
        }
        else if (!_shownBanner)
        {
            if (_firstTimePlay)
            {
                StartCoroutine(ShowPickBanner(immediate));
                _skippableIntroPlaying = false;
                _toolTipButton.SetActive(true);
            }
            else
            {
                _shownBanner = true;
            }
        }

        // Pending hits from the previous board no longer apply to the new capsules.
        _pendingPicks = 0;
        _currentBoard = new GameObject("Current Board").transform;
        _currentBoard.SetParent(_boardRoot);
        _currentBoard.localPosition = Vector3.zero;
        _currentBoard.localRotation = Quaternion.identity;
        // Old subscribers belonged to capsules of the previous board.
        OnOtherItemClicked = null;
        Vector3 startPos = _eggmanRoot.position;
        for (int i = 0; i < _spawnOffsets.Length; ++i)
        {
            SonicBonusItem item = Instantiate(_pickItem);
            item.SetOnClick(OnItemClick);
            item.SetSpriteForRound(_currentRound, i);
            Transform t = item.transform;
            t.SetParent(_currentBoard);
            t.localRotation = Quaternion.identity;
            t.localPosition = _spawnOffsets[i];
            if (!immediate)
            {
                item._spriteT.position = startPos;
            }
            item.gameObject.SetActive(true);
            _items.Add(item);
        }

        if (_revealedPrizes == null)
        {
            _revealedPrizes = new List<SonicBonusPrize>();
        }
        else
        {
            _revealedPrizes.Clear();
        }

        if (!immediate)
        {
            PlaySfx(_capsulesAppear);
            Sequence sequence = DOTween.Sequence();

            for (int i = 0; i < _items.Count; i++)
            {
                sequence.Join(_items[i]._spriteT.DOShakePosition(_capsuleShakeTime, _capsuleShakeStrength, _capsuleShakeVibrato));
            }

            // Drives t from 0 to 1 over 0.5 s, and each sprite lerps from Eggman's position to its
            // capsule. At t = 0.5 a sprite sits halfway.
            sequence.Append(DOTween.To(() => 0f, (t) =>
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    SonicBonusItem item = _items[i];
                    item._spriteT.transform.position = Vector3.Lerp(startPos, item.transform.position, t);
                }
            }, 1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                _isHandlingPick = false;
                _isHandlingRound = false;
            }));
        }
        else
        {
            _isHandlingPick = false;
            _isHandlingRound = false;
        }
    }

    /// <summary>
    /// Pops the pick banner in after 1.5 s (no wait if immediate) and holds it up to 2 s or until
    /// ForceAdvance. _shownBanner becomes true only after it shrinks away, so clicks stay blocked
    /// until then, and the jackpot tooltip may follow.
    /// </summary>
    private IEnumerator ShowPickBanner(bool immediate)
    {
        if (!immediate)
        {
            yield return new WaitForSeconds(1.5f);
        }

        _pickBanner.localScale = new Vector3(0.05f, 0.05f, 1f);
        _pickBanner.gameObject.SetActive(true);
        _pickBanner.DOScale(Vector3.one, 0.1f);

        _forceAdvance = false;

        float startTime = Time.time;
        while (startTime + 2 > Time.time)
        {
            if(_forceAdvance)
            {
                break;
            }
            yield return null;
        }

        _pickBanner.DOScale(new Vector3(0.05f, 0.05f, 1f), 0.1f).OnComplete(() =>
        {
            _pickBanner.gameObject.SetActive(false);
            _shownBanner = true;
            if (ToolTipShowDataManager.ShouldShow(ToolTipShowData.Type.SonicBonus))
                ShowJackpotAreaToolTip();
        });
    }

    /// <summary>
    /// Null clips, or clips without audio, are skipped silently.
    /// </summary>
    private void PlaySfx(FCSoundClip clip, float delay = 0)
    {
        if (clip != null && clip._audioClip != null)
        {
            AudioPlayer.instance.PlaySoundEffect(clip, delay);
        }
    }

    /// <summary>
    /// Ends a round once the last pick's prize has spawned. Setting _isHandlingRound makes
    /// SpawnNextPrize show leftover prizes as unopened, without awarding them. The method waits for
    /// the jump chain to end, reveals the other capsules, pauses (skippable), then tweens the board
    /// out and picks the next Animator trigger.
    /// </summary>
    private IEnumerator FinishBoard()
    {
        FC.Debug.Log("SonicBonusGame.FinishBoard Start");
        _isHandlingRound = true;
        // Lets Sonic's last jump finish before the rest of the board is revealed.
        while (_isHandlingPick)
        {
            yield return null;
        }
        FC.Debug.Log("SonicBonusGame.FinishBoard Picks Done");

        for (int i = 0; i < _revealedPrizes.Count; ++i)
        {
            SonicBonusPrize prize = _revealedPrizes[i];
            prize.transform.DOPunchScale(Vector3.one * 0.1f, _prizePopAnimTime, 0, 0);
        }
        yield return new WaitForSeconds(_delayBeforeAllReveal);

        for (int i = 0; i < _items.Count; ++i)
        {
            SonicBonusItem item = _items[i];
            // The pick queue is empty by now, so each capsule takes its prize from _prizeUnpicked.
            SpawnNextPrize(item.transform.position);
            Destroy(item.gameObject);
        }
        _items.Clear();

        FC.Debug.Log("SonicBonusGame.FinishBoard unpicked prizes shown");

        float startTime = Time.time;
        _forceAdvance = false;
        while (startTime + _tuning._pauseAfterPrizeReveal > Time.time)
        {
            yield return null;

            if(_forceAdvance)
            {
                break;
            }
        }
        TweenOutBoard();
        // The jackpot branch is reachable even with no lives left. Example: lives 0 and hits 3
        // with _hitsForJackpot 3 still ends on EggmanDefeated.
        if (_lives > 0 || _eggmanHits >= _tuning._hitsForJackpot)
        {
            if (_hitEggman)
            {
                ShowCrosshairs();
                PlaySfx(_eggmanAttackSequence);
                yield return new WaitForSeconds(_boardTweenOutTime / 2);
            }

            if (_eggmanHits >= _tuning._hitsForJackpot)
            {
                FC.Debug.Log("SonicBonusGame.FinishBoard end 1");
                _anim.SetTrigger("TransitionAnimals");
                _anim.SetBool("Finished", true);
                _toolTipButton.SetActive(false);
                _anim.SetTrigger("EggmanDefeated");
                HideToolTip();
            }
            else
            {
                FC.Debug.Log("SonicBonusGame.FinishBoard end 2");
                // A round with an Eggman hit goes through TransitionAnimals before the next board;
                // otherwise CreateBoard follows directly. The round index advances only on this
                // branch.
                _anim.SetTrigger(_hitEggman ? "TransitionAnimals" : "CreateBoard");
                _hitEggman = false;
                ++_currentRound;
            }
        }
        else
        {
            FC.Debug.Log("SonicBonusGame.FinishBoard end 3");
            _anim.SetBool("Finished", true);
            _toolTipButton.SetActive(false);
            HideToolTip();
        }
    }

    /// <summary>
    /// Scales the board up to three times its size over _boardTweenOutTime, then destroys it; prize
    /// views tween out over the same time.
    /// </summary>
    public void TweenOutBoard()
    {
        TweenOutPrizes(_boardTweenOutTime);
        _currentBoard.DOScale(new Vector3(3, 3, 3), _boardTweenOutTime).OnComplete(() =>
        {
            Destroy(_currentBoard.gameObject);
        });
    }

    public void TweenOutPrizes(float time)
    {
        for (int i = 0, cnt = _revealedPrizes.Count; i < cnt; ++i)
        {
            _revealedPrizes[i].TweenPrizeOut(time);
        }
    }

    public void ToggleExclamationPoint(bool active)
    {
        _exclamationPoint.gameObject.SetActive(active);
        if (active)
        {
            PlaySfx(_eggmanExcalmation);
        }
    }

    /// <summary>
    /// Maps a key string to one of the sound clips; unknown keys play nothing.
    /// </summary>
    public void AnimPlaySfx(string key)
    {
        if (key == "Bonus")
        {
            PlaySfx(_bonusVo);
        }
        else if (key == "EggmanDefeated")
        {
            PlaySfx(_eggmanDeath);
        }
        else if (key == "BonusComplete")
        {
            PlaySfx(_bonusComplete);
        }
        else if (key == "EggmanVo")
        {
            PlaySfx(_eggmanVo);
        }
        else if (key == "PopUpOpen")
        {
            PlaySfx(_popUpOpen);
        }
        else if (key == "PopUpClose")
        {
            PlaySfx(_popUpClose);
        }
        else if (key == "PopUpOpenInGame")
        {
            PlaySfx(_popOpenInGame);
        }
        else if (key == "BonusExitIn")
        {
            PlaySfx(_bonusExitIn);
        }
        else if (key == "BonusExitOut")
        {
            PlaySfx(_bonusExitOut);
        }
        else if (key == "EggmanHitSequence")
        {
            PlaySfx(_eggmanAttackSequence);
        }
        else if (key == "EggmanShipIn")
        {
            PlaySfx(_eggmanShipIn);
        }
        else if (key == "EggmanShipOut")
        {
            PlaySfx(_eggmanShipOut);
        }
    }

    public void SetSonicAnim(string trigger)
    {
        _rac._runner.SetTrigger(trigger);
    }

    public void EggmanRootSetActive(bool active)
    {
        _rac._eggmanRoot.gameObject.SetActive(active);
    }

    /// <summary>
    /// Single input used for every skip and continue; each waiting loop reads it and resets it
    /// itself.
    /// </summary>
    public void ForceAdvance()
    {
        _forceAdvance = true;
        HideToolTip();
    }

    public void StartScoreTallyUp()
    {
        StartCoroutine(ScoreTallyUp());
    }

    public void DebugButtonClick(string anim)
    {
        Destroy(_currentBoard.gameObject);
        _anim.SetTrigger(anim);
    }

    /// <summary>
    /// Counts the winnings up, then exits. Without a jackpot, the total counts into the main
    /// balance with a loop sound, and a tap cuts both short; a skippable pause follows. With a
    /// jackpot, the count goes into the jackpot balance and can't be cut short, then the code waits
    /// for a tap. Both paths fade the UI out over 0.3 s before the TransitionOut trigger.
    /// </summary>
    private IEnumerator ScoreTallyUp()
    {
        Core.Get<BigWinText>().StartCoins(true, new Vector3(512, 0, 0), null);

        if (_eggmanHits < _tuning._hitsForJackpot)
        {

            AudioSource countUpAudioSource = null;
            _totalCoinsCreditBalance.AddCredits(_totalWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _tuning._endCountUpTime);
            AudioPlayer.instance.PlaySoundEffectForTime(_bonusCountUpLoop, _tuning._endCountUpTime, (_) => countUpAudioSource = _);
            _forceAdvance = false;

            float startTime = Time.time;
            while (startTime + _tuning._endCountUpTime > Time.time)
            {
                if (_forceAdvance)
                {
                    // Clearing the flag here keeps the same tap from also skipping the pause that
                    // follows.
                    _forceAdvance = false;
                    _totalCoinsCreditBalance.StopCreditsAnimation(false);
                    if (countUpAudioSource != null)
                    {
                        countUpAudioSource.Stop();
                    }
                    break;
                }
                yield return null;
            }

            PlaySfx(_bonusCountUp);

            startTime = Time.time;
            while (startTime + _tuning._endPauseTime > Time.time)
            {
                if (_forceAdvance)
                {
                    break;
                }
                yield return null;
            }

            _forceAdvance = false;
        }
        else
        {
            _jackpotCoinBalance.Reset();
            _jackpotCoinBalance.AddCredits(_totalWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, _tuning._endCountUpTime);
            AudioPlayer.instance.PlaySoundEffectForTime(_bonusCountUpLoop, _tuning._endCountUpTime);
            yield return new WaitForSeconds(_tuning._endCountUpTime);
            PlaySfx(_bonusCountUp);
            PlaySfx(_jackpotVo, 0.5f);
            yield return new WaitForSeconds(_tuning._endJackpotPauseTime);
            while (!_forceAdvance)
            {
                yield return null;
            }
            _forceAdvance = false;
        }

        DOTween.To(() => 1f, (a) => {
            _uiCanvasGroup.alpha = a;
        }, 0f, 0.3f);

        yield return new WaitForSeconds(0.3f);
        Core.Get<BigWinText>().StopCoins();


        _anim.SetTrigger("TransitionOut");
    }

    /// <summary>
    /// The source is kept so EndGameTransition can stop the loop.
    /// </summary>
    public void OnFireworksStart()
    {
        AudioPlayer.instance.PlaySoundEffect(_fireworkLoop,
        0, 1f, (source) => { _fireworkSource = source; });
    }

    /// <summary>
    /// Undoes SetupSonic and SetupEggman: ground tiles, assets, parents, layer, position and speed
    /// go back. Only the first camera animation gets the callback, so BonusGameEnd is triggered
    /// once.
    /// </summary>
    public void EndGameTransition()
    {
        _rac.SwitchGroundTiles(false);
        _rac._swapAssets.SwitchAssets(false);
        SlotMachine.instance.SetChildRendering(true);

        if (_fireworkSource != null)
        {
            _fireworkSource.Stop();
            _fireworkSource = null;
        }
        _rac._eggmanRoot.SetParent(_eggmanOriginalParent);
        _rac._eggmanRoot.gameObject.ChangeLayer(_eggmanOriginalLayer);
        _rac._eggmanRoot.gameObject.SetActive(false);
        _rac.RestoreEggman(1f);
        _rac._runnerRoot.transform.SetParent(_sonicOriginalParent);
        _rac._runnerRoot.transform.position = _sonicOriginalPos;
        _rac.MoveAtNormalSpeed();
        _rac._runner.gameObject.ChangeLayer(Layers.scene3dAboveId);

        ReelHolderSonicMachine.instance.ResetAfterBonus();
        bool first = true;
        foreach (var anim in RunningAnimationController.instance._camAnims)
        {
            if(first)
            {
                anim.Animate("SonicBonusExit", () =>
                {
                    SlotMachine.instance._reelHolderAnimator.SetTrigger("BonusGameEnd");
                });
            }
            else
            {
                anim.Animate("SonicBonusExit", null);
            }
            first = false;
        }
        _rac._runner.SetBool("BonusGame", false);
        _rac._runner.SetInteger("VictoryPoseIndex", 0);

    }

    /// <summary>
    /// Hands control back to the slot machine: unhooks the escape key, shows its UI, runs the base
    /// EndGame, restores the top bar and resumes music.
    /// </summary>
    public void EndGameComplete()
    {
        UiManager.instance._escapeKeyOverrideCb -= GoBackOverride;
        SlotMachine.instance.SetUiActive(true);
        StartCoroutine(EndGame(0, true));
        RectTransform topBarRT = LobbyTopBar.instance.GetComponent<RectTransform>();
        topBarRT.DOAnchorPosY(topBarRT.anchoredPosition.y - 150, 0.5f);
        MusicController.instance.PlayMusic();
    }

    private void OnItemClick(SonicBonusItem item)
    {
        OnItemClickInternal(item);
    }

    /// <summary>
    /// Accepts a click only when no round or jump is in progress, no hits are still shaking, the
    /// banner is done and no tooltip is open. The capsule also has to be new, and fewer than three
    /// can be queued. Earlier targets are notified before this one subscribes, so a capsule never
    /// hears its own click. The returned flag tells GoBackOverride whether the click took.
    /// </summary>
    private bool OnItemClickInternal(SonicBonusItem item)
    {
        int targetCount = _targetItems.Count;
        bool alreadyClicked = _targetItems.Contains(item);
        bool allowClick = false;
        if (!_isHandlingRound && !_isHandlingPick && _pendingPicks == 0 && _shownBanner)
        {
            if (targetCount < 3 && !alreadyClicked && !_toolTipShowing)
            {
                allowClick = true;
            }
        }
        FC.Debug.Log("SonicBonusGame.OnItemClick: itemIdx=" + item._idx + ", allowClick=" + allowClick + ", _isHandlingRound=" + _isHandlingRound + ", _isHandlingPick=" + _isHandlingPick + ", _pendingPicks=" + _pendingPicks + ", targetItemsCnt=" + targetCount + ", alreadyClicked=" + alreadyClicked + ", _shownBanner=" + _shownBanner + ", _toolTipShow="+_toolTipShowing);

        if (allowClick)
        {
            if (OnOtherItemClicked != null)
            {
                OnOtherItemClicked();
            }
            _targetItems.Enqueue(item);
            OnOtherItemClicked += item.OnOtherCapsuleClicked;
            item.SetTargetVisible(true);
            PlaySfx(_capsuleClicked);
        }

        return allowClick;
    }

    private void JumpAtNextItem(bool instant = false)
    {
        // Peeks rather than dequeues; onHit removes the head, and Update then sees the remaining
        // count.
        SonicBonusItem item = _targetItems.Peek();
        Vector3 itemPos = item.transform.position;
        // Picks the hit sound by position in the chain. With 3 targets queued it uses index 0,
        // then 1, then 2.
        FCSoundClip hitSound = _sonicCapsuleHit[3 - _targetItems.Count];
        Action onHit = () =>
        {
            PlaySfx(_capsuleShake);
            bool validPick = false;
            // A hit is valid while fewer shakes are pending than picks remain queued. Example: 3
            // picks queued, with pendingPicks 0, 1, 2 on the three hits, so all three are valid.
            if (_pendingPicks < _prizePicks[_currentRound].Count)
            {
                validPick = true;
                _items.Remove(item);
            }
            item.SetTargetVisible(false);
            // Each extra pending hit lengthens the shake by _delayBetweenCapsulePop, so the prizes
            // pop one after another; the prize spawns only when the shake completes.
            item.transform.DOShakePosition(_tuning._shakeDuration + (_pendingPicks * _delayBetweenCapsulePop), _tuning._shakeStrength, _tuning._shakeVibrato, 90, false, false).OnComplete(() =>
            {
                _pendingPicks--;
                if (validPick)
                {
                    Destroy(item.gameObject);
                    SpawnNextPrize(itemPos);
                }
            });
            _targetItems.Dequeue();
            _lastHitTime = Time.time;
            // Counted after the tween is created, so this hit's own shake uses the count from
            // before it.
            _pendingPicks++;
            FC.Debug.Log(string.Format("SonicBonusGame.onHit: valid={0} _targetItemCount={1}", validPick, _targetItems.Count));
        };

        Action onComplete = () =>
        {
            // Jumping ends only when no targets remain; clicks stay blocked until _pendingPicks
            // also drops back to 0.
            if (_targetItems.Count == 0)
            {
                _isHandlingPick = false;
            }
            FC.Debug.Log(string.Format("SonicBonusGame.onComplete: _isHandlingPick={0} _targetItemCount={1}", _isHandlingPick, _targetItems.Count));
        };

        // Pushed far ahead so Update doesn't start another jump before this one's hit sets the
        // real time.
        _lastHitTime = Time.time + 1000;
        PlaySfx(hitSound);
        FC.Debug.Log(string.Format("SonicBonusGame.JumpAtNextItem: instant={0} _targetItemCount={1}", instant, _targetItems.Count));
        // Later targets use the short spin attack and cancel the current jump; the first one uses
        // the full attack.
        if (instant)
        {
            _rac.KillJumpingTween();
            _rac.SpinAttackAtTarget(itemPos, onHit, onComplete);
        }
        else
        {
            _rac.SpinAttackAtTargetFull(itemPos, onHit, onComplete);
        }
    }

    /// <summary>
    /// Hides every queued target marker and empties the queue.
    /// </summary>
    private void ClearTargets()
    {
        while (_targetItems.Count > 0)
        {
            _targetItems.Dequeue().SetTargetVisible(false);
        }
    }

    private void Update()
    {
        // The chain starts only when the third capsule is queued; the first jump is the full
        // attack, and later ones fire 0.35 s after the previous hit.
        if (_targetItems.Count > 0)
        {
            int targetCount = _targetItems.Count;
            if (targetCount == 3 || _isHandlingPick)
            {
                if (_isHandlingPick)
                {
                    if (Time.time > _lastHitTime + 0.35f)
                    {
                        JumpAtNextItem(true);
                    }
                }
                else
                {
                    _isHandlingPick = true;
                    JumpAtNextItem();
                }
            }
        }

        // Skips the intro only in its skippable window, so taps at other times are left for other
        // loops.
        if (_skippableIntroPlaying && _forceAdvance)
        {
            SkipIntro();
        }
    }

    /// <summary>
    /// Spawns the next prize view at a capsule's position. Picks drain first, then leftovers.
    /// During a round it plays the sounds, awards coins, records Eggman hits and Strike lives, and
    /// starts FinishBoard after the last pick. During FinishBoard it only labels the prize with its
    /// value and shows it unopened.
    /// </summary>
    private void SpawnNextPrize(Vector3 spawnPos)
    {
        SonicTuning.BonusPrize prizeConfig = _prizePicks[_currentRound].Count > 0 ?
            _prizePicks[_currentRound].Dequeue() : _prizeUnpicked[_currentRound].Dequeue();
        Prize prize = GetPrizeForType(prizeConfig._type);

        SonicBonusPrize prizeView = Instantiate(prize._prize);
        prizeView.transform.position = spawnPos;
        prizeView.transform.SetParent(_currentBoard);
        prizeView.gameObject.SetActive(true);
        _revealedPrizes.Add(prizeView);
        if (!_isHandlingRound)
        {
            PlaySfx(prize._onOpen);
            if (prize._onOpenRandom.Length > 0)
            {
                PlaySfx(prize._onOpenRandom[UnityEngine.Random.Range(0, prize._onOpenRandom.Length)]);
            }
            GivePrize(prizeConfig, prizeView);

            if (prizeConfig._type == PrizeType.Eggman)
            {
                _eggmanHits += 1;
                _hitEggman = true;
                _eggmanHitPrizePos = spawnPos;
                // Icon for this hit; the first hit uses slot 0. The effect placed here is
                // destroyed by ShowEggmanHit.
                GameObject eggmanHealth = _eggmanHealth[_eggmanHits - 1];
                Vector3 healthPos = eggmanHealth.transform.position;
                FX_Health = Instantiate(_FXEggmanHealth, healthPos, Quaternion.identity);
                FX_Health.transform.SetParent(eggmanHealth.transform, false);
            }

            // Lives drop first and then index the icon. Example: 3 lives leave 2, so slot 2 lights
            // up when the flying sprite arrives.
            if (prizeConfig._type == PrizeType.Strike && _lives > 0)
            {
                _lives -= 1;
                GameObject targetObj = _livesObjects[_lives];
                TweenImage(spawnPos, targetObj.transform.position, 0.85f, prizeView._prizeSR.sprite, () =>
                {
                    targetObj.SetActive(true);
                }, true);
            }

            // Checked after the dequeue above, so the third pick's spawn starts the round's end.
            if (_prizePicks[_currentRound].Count == 0)
            {
                StartCoroutine(FinishBoard());
            }
        }
        else
        {
            double prizeCoins = GetCurrentAnimalValue(prizeConfig._type);
            if (prizeCoins > 0)
            {
                prizeView.SetPrizeText(prizeCoins);
            }
            prizeView.SetUnopened();
        }
    }

    /// <summary>
    /// Shows the first _eggmanHits icons (2 hits light slots 0 and 1), then bursts the jackpot
    /// arrows for one second.
    /// </summary>
    private void UpdateEggmanHealth()
    {
        for( int i = 0, cnt = _eggmanHealth.Length; i < cnt; ++i)
        {
            _eggmanHealth[i].SetActive(i < _eggmanHits);
        }
        _jackpotBoxArrows.enableEmission = true;
        HelperMethods.CallAfterDelay(() =>
        {
            _jackpotBoxArrows.enableEmission = false;
        }, 1f);
    }

    /// <summary>
    /// Animates each animal total toward its value at this round's multiplier by adding the
    /// difference over one second. Example: shown 200, current 300, adds 100.
    /// </summary>
    public void UpdateAnimalPrizeView(bool playSound)
    {
        if (playSound)
        {
            PlaySfx(_prizesIncrease);
        }

        for (int i = 0; i < _prizes.Length; ++i)
        {
            Prize prize = _prizes[i];
            if (prize._creditIndex >= 0)
            {
                CreditBalance cb = _animalCoinTotals[prize._creditIndex];
                cb.AddCredits(GetCurrentAnimalValue(prize._prizeType) - cb._actualCredits, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 1f);
            }
        }

        if (playSound)
        {
            AudioPlayer.instance.PlaySoundEffectForTime(_bonusCountUpLoop, 1);
        }
    }

    /// <summary>
    /// Sets each animal total instantly to its value at the previous round's multiplier (round 0
    /// uses its own), so UpdateAnimalPrizeView can then count up to the current one.
    /// </summary>
    public void SetUpAllAnimalPrizesValue()
    {
        for (int i = 0; i < _prizes.Length; ++i)
        {
            Prize prize = _prizes[i];
            if (prize._creditIndex >= 0)
            {
                _animalCoinTotals[prize._creditIndex].Reset();
                int tuningRoundIndex = _currentRound - 1;
                if(tuningRoundIndex < 0)
                {
                    tuningRoundIndex = 0;
                }
                float roundMult = _tuning._roundMultipliers[tuningRoundIndex];
                _animalCoinTotals[prize._creditIndex].AddCredits(GetAnimalValue(prize._prizeType, roundMult), true);
            }
        }
    }


    /// <summary>
    /// Hides the multiplier label at about 1x; otherwise formats it with up to two decimals, so 2
    /// shows "2x!" and 1.25 shows "1.25x!".
    /// </summary>
    public void PrizeIncreaseShowing()
    {
        _forceAdvance = false;
        float multiplier = _tuning._roundMultipliers[_currentRound];

        if (Mathf.Approximately(multiplier, 1f))
        {
            _animalValuesMultiplierRoot.gameObject.SetActive(false);
        }
        else
        {
            _animalValuesMultiplierRoot.gameObject.SetActive(true);
            _animalValuesMultiplier.text = multiplier.ToString("0.##") + "x!";
        }
    }

    private double GetCurrentAnimalValue(PrizeType prizeType)
    {
        return GetAnimalValue(prizeType, _tuning._roundMultipliers[_currentRound]);
    }

    /// <summary>
    /// Zero-value types get no label or coins. The prize's 3D position is turned into a UI position
    /// through viewport space for the coin spew, and the running balance counts up after
    /// _countUpDelay.
    /// </summary>
    private void GivePrize(SonicTuning.BonusPrize prizeConfig, SonicBonusPrize prizeView)
    {
        double prizeCoins = GetCurrentAnimalValue(prizeConfig._type);
        if (prizeCoins > 0)
        {
            prizeView.SetPrizeText(prizeCoins);
            HelperMethods.CallAfterDelay(() =>
            {
                _runningCoinBalance.AddCredits(prizeCoins, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 0.55f, false);
            },
            _countUpDelay);

            Vector3 prizePos3d = Camera3DController.instance._3DSceneOrthographic.WorldToViewportPoint(prizeView.transform.position);
            Vector3 prizePos = CameraLocator.instance._ui.ViewportToWorldPoint(prizePos3d);
            Vector3 coinTargetPos = _runningCoinBalance._coinTarget.position;
            prizePos.z = coinTargetPos.z;
            SpewManager.instance._pile.SetTarget(coinTargetPos);
            SpewManager.instance._pile.Explode(1, prizePos, "FSW", int.MaxValue, false);
        }
    }

    public void AbsorbAnimalContainers()
    {
        StartCoroutine(AbsorbAnimalContainersCor(false));
    }
    /// <summary>
    /// In animated mode, waits while the animal values board is visible and turns a tap into the
    /// skip trigger for the absorb animations; with false it returns after starting collection.
    /// </summary>
    private IEnumerator AbsorbAnimalContainersCor(bool animated)
    {
        ReelHolderSonicMachine.instance.CollectAnimalsForBonus(_animalCoinTotals, animated);
        _forceAdvance = false;
        if (animated)
        {
            while (_animalValuesBoard.gameObject.activeSelf)
            {
                yield return null;
                if (_forceAdvance)
                {
                    _anim.SetTrigger("SkipFirstIntro");
                    ReelHolderSonicMachine.instance.SkipAbsorbAnimations();
                }
            }
        }
    }

    public void ShowCrosshairs()
    {
        _crossHairs.gameObject.SetActive(true);
        _crossHairs.SetParent(_t, true); // make sure they're showing above all 3D stuffs

        //Set the position of the crosshairs
        Vector3 prizePos3d = Camera3DController.instance._3DSceneOrthographic.WorldToViewportPoint(_eggmanHitPrizePos);
        Vector3 prizePos = Camera3DController.instance._3DSceneAbove.ViewportToWorldPoint(prizePos3d);

        StartCoroutine(MoveCrosshairs(prizePos, _crossHairsParent, _crossHairsMoveTime));
        _crossHairs.DOPunchScale(_crosshairScaleMax, _crossHairsMoveTime / 2, 0, 0);
    }

    public void ShowPrizeIncrease()
    {
        StartCoroutine(ShowPrizeIncreaseCor());
    }

    /// <summary>
    /// Opens the animal values board by growing its background and sliding the values in from 1500
    /// to the right. The board stays up to 6 s or until a jump chain starts, then slides out to the
    /// left and hides.
    /// </summary>
    private IEnumerator ShowPrizeIncreaseCor()
    {
        _animalsValuesBoardBg.localScale = new Vector3(1, 0, 1);
        _animalsRoot.anchoredPosition3D = new Vector3(1500, 12, 0);

        DOTween.Sequence()
            .Append(_animalsValuesBoardBg.transform.DOScaleY(1, 0.1f))
            .Append(_animalsRoot.DOAnchorPosX(0, 0.3f));

        _animalValuesBoard.SetActive(true);

        float waitEndTime = Time.time + 6f;
        while(Time.time < waitEndTime)
        {
            if(_isHandlingPick)
            {
                break;
            }
            yield return null;
        }

        DOTween.Sequence()
            .AppendCallback(()=> {PlaySfx(_popUpClose);})
            .Append(_animalsRoot.DOAnchorPosX(-1500, 0.3f))
            .Append(_animalsValuesBoardBg.transform.DOScaleY(0, 0.1f))
            .AppendCallback(() =>{  _animalValuesBoard.SetActive(false);  });
        
    } 

    private IEnumerator MoveCrosshairs(Vector3 startPos, Transform endTransform, float time)
    {
        float t = 0;

        while (t < time)
        {
            // Lerp clamps its factor at 1, so the crosshairs stay on the target once t passes 1
            // until the loop ends.
            _crossHairs.transform.position = Vector3.Lerp(startPos, endTransform.position, t);
            t += Time.deltaTime;
            yield return null;
        }

        // Reparenting and resetting the local transform snaps the crosshairs exactly into their
        // slot.
        _crossHairs.SetParent(_crossHairsParent);
        _crossHairs.localPosition = Vector3.zero;
        _crossHairs.localRotation = Quaternion.identity;
        _crossHairs.localScale = Vector3.one;
    }

    private double GetJackpotAmount()
    {
        // Example: jackpot multiplier 50 and average value 120 give 6000.00.
        return (_tuning._jackpotAmount * _averageAnimalValue).RoundToDigits(2);
    }

    public void ShowEggmanHit()
    {
        // Targets the icon for the latest hit; called with _eggmanHits at 0 this index would be
        // -1.
        Vector3 eggmanHealthPos = _eggmanHealth[_eggmanHits - 1].transform.position;
        Vector3 screenPos3d = Camera3DController.instance._3DSceneOrthographic.WorldToViewportPoint(_eggmanRoot.position);
        Vector3 uiFxPos = CameraLocator.instance._ui.ViewportToWorldPoint(screenPos3d);
        _eggmanHitFx.position = uiFxPos;

        // Enable Particle System
        var ps = _eggmanHitFx.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var p in ps)
        {
            p.enableEmission = true;
        }

        // Jumps the hit effect from Eggman's screen position to that icon, then swaps the
        // placeholder effect for the lit icon state and hides the effect after _hitFxHideDelay.
        _eggmanHitFx.DOJump(eggmanHealthPos, UnityEngine.Random.Range(100f, 250f), 1, 0.85f).OnComplete(() =>
        {
            GameObject.Destroy(FX_Health);
            UpdateEggmanHealth();


            // At exactly 5 hits the jackpot is also counted into the running balance over 1.5 s.
            if(_eggmanHits == 5)
            {
                _runningCoinBalance.AddCredits(GetJackpotAmount(), false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, 1.5f);
            }

            foreach (var p in ps)
            {
                p.enableEmission = false;
            }

            HelperMethods.CallAfterDelay(() =>
            {
                _eggmanHitFx.gameObject.SetActive(false);
            }, _hitFxHideDelay);
        });
        _eggmanHitFx.gameObject.SetActive(true);
        _crossHairs.gameObject.SetActive(false);

        // Particles are parented to Eggman so they follow him, and are destroyed after 2 s.
        Transform hitParticles = Instantiate(_hitParticles);
        hitParticles.SetParent(_eggmanRoot);
        hitParticles.localPosition = Vector3.zero;
        HelperMethods.CallAfterDelay(() =>
        {
            Destroy(hitParticles.gameObject);
        }, 2f);
    }

    public void PlayEggmanDefeatVfx()
    {
        Transform explosion = Instantiate(_defeatExplosionParticles);
        explosion.SetParent(_eggmanRoot);
        explosion.localPosition = Vector3.zero;

        HelperMethods.CallAfterDelay(() =>
        {
            Destroy(explosion.gameObject);
        }, 2f);
    }

    /// <summary>
    /// Flies a clone of _tweenImage from a 3D world point, converted to UI space, to targetPos, in
    /// a straight move or a random-height jump. It pops to 1.2, shrinks to zero, destroys the
    /// clone, then calls onComplete.
    /// </summary>
    public void TweenImage(Vector3 worldPos, Vector3 targetPos, float duration, Sprite customSprite = null, Action onComplete = null, bool tweenStraight = false)
    {
        Vector3 prizePos3d = Camera3DController.instance._3DSceneOrthographic.WorldToViewportPoint(worldPos);
        Vector3 prizePos = CameraLocator.instance._ui.ViewportToWorldPoint(prizePos3d);
        Image img = Instantiate(_tweenImage).GetComponent<Image>();

        img.transform.SetParent(_tweenImage.transform.parent);
        img.transform.position = prizePos;
        if (customSprite != null)
        {
            img.sprite = customSprite;
        }

        img.gameObject.SetActive(true);
        Sequence s = DOTween.Sequence();

        if (tweenStraight)
        {
            s.Append(img.transform.DOMove(targetPos, duration));
        }
        else
        {
            s.Append(img.transform.DOJump(targetPos, UnityEngine.Random.Range(100f, 250f), 1, duration));
        }

        s.Append(img.transform.DOScale(Vector3.one * 1.2f, 0.1f))
        .Append(img.transform.DOScale(Vector3.zero, 0.2f))
        .SetEase(Ease.Linear)
        .OnComplete(() =>
        {
            Destroy(img.gameObject);
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// Clears the singleton and the physics request; removing the escape handler again does nothing
    /// if EndGameComplete already removed it.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
        UiManager._needsPhysics = false;
        UiManager.instance.SetPhysicsSettings();
        UiManager.instance._escapeKeyOverrideCb -= GoBackOverride;
    }

    public void DebugDisplayRunnerPosition()
    {
        FC.Debug.LogError("SonicBonusGame: SonicRoot: " +
        _sonicRoot.localPosition +
        " Sonic: " +
        _rac._runnerRoot.localPosition);
    }

    /// <summary>
    /// Escape picks a random untargeted capsule as if it had been clicked; if the click is refused,
    /// the current window is hidden instead.
    /// </summary>
    private void GoBackOverride()
    {
        if(_items != null && _items.Count > 0 && !_endingGame && !_isHandlingPick)
        {
            SonicBonusItem item = null;
            while(item == null || _targetItems.Contains(item))
            {
                item = _items.GetRandom();
            }
            bool clicked = OnItemClickInternal(item);
            if (!clicked)
            {
                WindowManager.instance.TryHideCurrentWindow();
            }
        }
    }
}
