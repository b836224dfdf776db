using UnityEngine;
using System.Collections;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using FC;

public class PinballGame : MiniGameBase
{
    public enum PrizeType
    {
        Coin,
        FreeSpin,
        Multiplier
    }

    /// <summary>
    /// Virtual currency of the mini-game.
    /// </summary>
    public class Result
    {
        public ObscuredDouble _coins;       // coins won during the game.
        public ObscuredDouble _freeSpins;   // extra free spins earned.
        /// <summary>
        /// Starts at 1 so free spins are unchanged until a multiplier prize adds to it; values are
        /// added, not multiplied.
        /// </summary>
        public ObscuredDouble _multiplier = 1;  // multiplier. Multiplies the free spins amount and to the coins.
    }

    public const string TAG_BALL = "Ball";      // ball.
    public const string TAG_BUMPER = "Bumper";  // bumpers.
    public const string TAG_PRIZE = "Prize";    // prize (anything that gives you something)

    [Space(20)]
    [Header("Pinball Settings")]
    [SerializeField] private Transform _ballPrefab;  // ball prefab. Where it will start.
    [SerializeField] private PinballUI _uiPrefab;
    [SerializeField] private PinballResultsUI _resultsUiPrefab;
    [SerializeField] private ScoreAnimator _scorePrefab;

    [Header("Physics Settings")]
    public FloatRange _power;

    [Header("Tuning")]
    [SerializeField] private Vector3 _gravity = new Vector3(0, -19.81f, 0);     // world gravity.
    public int _baseFreeSpinsAmount = 5;           // base number of free spins the player gets at then end of the game.

    [Header("Sound Settings")]
    [SerializeField] private FCSoundClip[] _bumperHitSounds = null;

    public Result result { get; private set; }    // wins and stuff.
    public PinballEnvironment _env { get; private set; }    // environment the game is currently placed in.

    private PinballUI _ui;
    private PinballResultsUI _resultsUi;
    private PinballBall _ball;
    private Transform _ballStart;                 // point behind the plunger.
    private bool _leftUp, _rightUp;               // are the flippers being pressed?
    private bool _gameOver;                       // is the game over?
    private bool _initialized;                    // is it setup?
    private bool _debug;
    private UIAlphaAnimator _uiAlphaAnimator;

    protected override void Awake()
    {
        if(SlotMachine.instance == null)
        {
            _debug = true;
        }

        if (!_debug)
        {
            base.Awake();
            _uiAlphaAnimator = SlotMachine.instance.GetMechanicsView<UIAlphaAnimator>();
            if (_uiAlphaAnimator != null)
            {
                _uiAlphaAnimator.SetAlpha(0f);
            }
        }
        result = new Result();
    }
    protected override void Start()
    {
        if (!_debug)
        {
            base.Start();
        }

        // Initialize the game after all the objects have been initialized.
        PinballEnvironment env = FindObjectOfType<PinballEnvironment>();
        StartCoroutine(InitCor(env));
        // Stored at start so the mini-game bet does not follow later changes; in debug mode the
        // fixed test bet is used.
        _minigameBetSize = LastBetAmount();
    }

    /// <summary>
    /// Initialize the system after the mini-game has finished the environment.
    /// </summary>
    private IEnumerator InitCor(PinballEnvironment env)
    {
        // store a reference to the environment.
        _env = env;

        // wait until the environment says it is ready.
        while (!_env._initialized)
        {
            yield return 1;
        }

        // hide the reels on awake.
        _env.HideReels();
        // use the overall camera.
        _env._cameras.LookOverall(false);

        // set the reference to the game on the plunger.
        _env._obj._plunger.Init(this);
        // log the events when the drop target is destryed.
        foreach(PinballDropTarget d in _env._obj._dropTargets)
        {
            d.OnShow += DropTargetOnShow;
        }

        // create the UI for the game.
        CreateUI();

        // start the ball.
        CreateBall(_env._obj._ballStart);

        // initialize physics settings.
        SetupPhysics();

        _initialized = true;
    }

    /// <summary>
    /// Create an UI for the mini-game.
    /// </summary>
    private void CreateUI()
    {
        _ui = Instantiate(_uiPrefab);
        _ui.transform.SetParent(transform);

        // get the credit balance reference direct for money.
        _totalCoinsCreditBalance = _ui._creditBalance;

        _ui.SetMulitplier(result._multiplier);
        _ui.SetFreeSpins(result._freeSpins);
    }

    /// <summary>
    /// Create the ball at the given position.
    /// </summary>
    private void CreateBall(Transform start)
    {
        Transform t = Instantiate(_ballPrefab, start.position, start.rotation);
        _ball = t.GetComponent<PinballBall>();
        _ball.OnPrizeHit += BallOnPrizeHit;
        _ball.OnDie += BallOnDie;
    }

    /// <summary>
    /// set the physics settings for a pinball game.
    /// </summary>
    private void SetupPhysics()
    {
        UiManager._needsPhysics = true;
        // Physics timing is changed globally for the round.
        Time.maximumDeltaTime = 1.0f;
        Time.fixedDeltaTime = 0.01f;
        // relative velocity below which colliding objects don't bounce.
        Physics.bounceThreshold = 0.1f;
        // energy below which a rigidbody may go to sleep.
        Physics.sleepThreshold = 0.15f;
        // amount of calculations pass per physical operation.
        Physics.defaultSolverIterations = 16;
        // world gravity
        Physics.gravity = _gravity;
    }

    private void Update()
    {
        if (!_initialized)
        {
            return;
        }

        // While the ball sits in the plunger lane, input charges the plunger instead of moving the
        // flippers.
        if (_env._obj._trigger._balls.Count > 0)
        {
            // ball is ready.
            _ui.SetMode(PinballUI.Mode.Plunger);
            _ui.SetPower(_env._obj._plunger._powerNormalized);
            if (Input.GetKey(KeyCode.Space) || _ui._plungerButtonStatus)
            {
                _env._obj._plunger._active = true;
            }
            else
            {
                _env._obj._plunger._active = false;
            }
        }
        else
        {
            _ui.SetMode(PinballUI.Mode.Flipper);
            // capture the input
            if (Input.GetKey(KeyCode.LeftArrow) || _ui._leftStatus)
            {
                _leftUp = true;
            }
            else
            {
                _leftUp = false;
            }

            if (Input.GetKey(KeyCode.RightArrow) || _ui._rightStatus)
            {
                _rightUp = true;
            }
            else
            {
                _rightUp = false;
            }
        }

        // update flippers using the input.
        UpdateFlipper(true);
        UpdateFlipper(false);

        // end the game on escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape ends the round at once, with the same payout as losing the ball.
            BallOnDie(null);
        }

        if (_debug && Input.GetKeyDown(KeyCode.R))
        {
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    private void UpdateFlipper(bool left)
    {
        // get active bool
        bool a = left ? _leftUp : _rightUp;

        // get all flippers
        PinballFlipper[] fs = left ? _env._obj._leftFlippers : _env._obj._rightFlippers;
        // update them acordingly.
        foreach (PinballFlipper f in fs)
        {
            f._active = a;
        }
    }

    /// <summary>
    /// this function is executed when the ball hits an object that gives something.
    /// </summary>
    private void BallOnPrizeHit(PinballBall ball, PinballPrize prize)
    {
        if (_gameOver)
        {
            return;
        }

        // check what kind of object it is, calculate what it gives.
        switch (prize._prizeType)
        {
            case TreasurePrizeType.CoinVariableAmount:
                // get the amount to give.
                double win = CoinsBasedOnBet(prize.GetValue());
                // give the amount of money
                if (_totalCoinsCreditBalance != null)
                {
                    _totalCoinsCreditBalance.AddCredits(win, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, LastBetAmount(), 0f, false, false);
                }
                // store it
                result._coins += win;

                // Coin prizes are switched off for their activation time; free spin and multiplier
                // prizes stay active and can pay on every hit.
                prize._active = false;
                prize.CountDown();
                prize.IncNumberOfCollisions();

                // show the score to make it feel better.
                ShowScore(prize.transform, win.ToString("N0"));
                break;
            case TreasurePrizeType.FreeSpins:
                // get the amount to give.
                result._freeSpins += prize.GetValue();
                // show the score.
                string s = string.Format("+1 {0} FREE SPIN{1}", prize.GetValue().ToString("N0"), prize.GetValue() > 1 ? "S" : string.Empty);
                ShowScore(prize.transform, s);
                _ui.SetFreeSpins(result._freeSpins);
                prize.IncNumberOfCollisions();
                break;
            case TreasurePrizeType.Multiplier:
                // get the amount to give.
                result._multiplier += prize.GetValue();
                // show the score.
                ShowScore(prize.transform, "x" + prize.GetValue().ToString("N0"));
                _ui.SetMulitplier(result._multiplier);
                prize.IncNumberOfCollisions();
                break;
            default:
                FC.Debug.LogError("Prize type not supported: " + prize._prizeType);
                break;
        }

        // afterwards, determine if that object has a group and it's all destroyed.
        if (!string.IsNullOrEmpty(prize._groupName))
        {
            PinballObjects.PrizeGroup g = _env._obj.GetGroup(prize._groupName);
            if (g != null)
            {
                // if all items from the group have been destroyed, do it again.
                // are all the prizes...
                bool ok = true;
                foreach (PinballPrize p in g._prizes)
                {
                    // One?
                    if (p._active)
                    {
                        ok = false;
                        break;
                    }
                }

                // When no prize in the group is still active, the group prize is paid through the
                // same method; it can pay again while the group stays inactive.
                if (ok)
                {
                    BallOnPrizeHit(ball, g._groupPrize);
                }
            }
            else
            {
                FC.Debug.LogError("group not found " + prize._groupName);
            }
        }
    }

    private void BallOnDie(PinballBall ball)
    {
        if (_endingGame || _done)
        {
            // If we are already showing results, don't do it again
            return;
        }
        _gameOver = true;

        // calculate wins
        int totalFreeSpins = _baseFreeSpinsAmount + (int)(result._freeSpins * result._multiplier);

        // add the free spins to the slot machine.
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance._model.SetFreeSpins(totalFreeSpins);
            SlotMachine.instance._model.EnableFreeSpinMode();
            SlotMachine.instance.ActivateFreeSpinMode();
        }

        ShowResults(totalFreeSpins);
    }

    private void BumperOnHit(PinballBumper bumper, Collision collision)
    {
        // determine if it is a "strong" hit
        if (collision.relativeVelocity.magnitude > 2)
        {
            AudioPlayer.instance.PlayRandomSoundEffect(_bumperHitSounds);
        }
    }

    /// <summary>
    /// When one target comes back, every target still hidden pays its secondary value times the
    /// bet.
    /// </summary>
    private void DropTargetOnShow(PinballDropTarget target)
    {
        // collect all prize info that are hidden:
        double win = 0;
        foreach (PinballDropTarget t in _env._obj._dropTargets)
        {
            if (!t._hidden)
            {
                continue;   // skip the ones that are not hidden.
            }

            PinballPrize p = t.GetComponent<PinballPrize>();
            if (p == null)
            {
                continue; // no prize on this.
            }

            // only count coins.
            if (p._prizeType == TreasurePrizeType.CoinVariableAmount)
            {
                double pointsWon = CoinsBasedOnBet(p._secondaryValue);
                win += pointsWon;
                ShowScore(t._initialPosition, pointsWon.ToString("N0"));
            }
        }

        // give the amount of money
        if (_totalCoinsCreditBalance != null)
        {
            _totalCoinsCreditBalance.AddCredits(win, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, LastBetAmount(), 0f, false, false);
        }
        // store it
        result._coins += win;
    }

    /// <summary>
    /// Returns either the last amount or hard-cdded amount if debug is enabled.
    /// </summary>
    private double LastBetAmount()
    {
        double bet = 1000; // test amount of credits.
        if (!_debug)
        {
            bet = SlotMachine.instance._model._lastBetAmount;
        }
        return bet;
    }

    /// <summary>
    /// interpolates the amount of cash won based on the potential amount won and the bet.
    /// </summary>
    private double CoinsBasedOnBet(float coins)
    {
        // Example: a bet of 1000 and a prize value of 2.5 pay 2500 coins.
        return LastBetAmount() * coins;
    }

    private void ShowScore(Transform target, string text)
    {
        ShowScore(target.position, text);
    }

    private void ShowScore(Vector3 at, string text)
    {
        ScoreAnimator a = Instantiate(_scorePrefab, at, Quaternion.identity);
        if (a != null)
        {
            a.Animate(text, _env._cameras._camOverlay);
        }
    }

    /// <summary>
    /// displays the results of the game.
    /// </summary>
    private void ShowResults(int totalFS)
    {
        // Guards against more than one results screen.
        if (_resultsUi != null)
        {
            // Avoid making more than one
            return;
        }

        // after the game is closed, return to normal.
        _closeCb += () =>
        {
                // recolocate the reels.
                _env.ShowReels();
            // camera back
            _env._cameras.LookClose(false);
            if (_uiAlphaAnimator != null)
            {
                _uiAlphaAnimator.SetAlpha(1f);
            }
        };

        _resultsUi = Instantiate(_resultsUiPrefab);

        if (_resultsUi != null)
        {
            _resultsUi.transform.SetParent(this.transform);
            _resultsUi.Show(this, totalFS, () =>
            {
                StartCoroutine(EndGame(1f));
                if (_debug)
                {
                    // restart the scene.
                    Application.LoadLevel(Application.loadedLevel);
                }
            });
        }
    }
}
