/*
 * Runs a ball-drop bonus minigame. Awake registers the static instance and sets global physics;
 * Start prices each bucket from the last bet, sets the ball count and raises OnStart. Update
 * throttles taps into HandleClick, which spends one ball, launches it and raises OnBallDrop. Every
 * 1.5 s, FixedUpdate culls balls that are stuck, too old or fallen, and refunds one ball for each.
 * When BallRemoved finds no balls in play and none left, EndGamePachinko shows the total and
 * raises OnTallyComplete, then ends the game itself unless _endGameManually is set, leaving a
 * listener to call EndGameManually.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class PachinkoGame : MiniGameBase
{
	public System.Action<PachinkoGame> OnStart;
	public System.Action<PachinkoGame> OnBallDrop;
	public System.Action<PachinkoGame> OnTallyComplete;

	public const float BOUNDARY = 500f;
	/// <summary>
	/// Default ball count; Start uses it unless the last spin summary reports more than one
	/// minigame play.
	/// </summary>
	public double _ballTotal = 10;
	public const double IAP_BALLS = 20;

	[Header("Main Pachinko Settings")]
	public Transform _ballRoot;
	public PachinkoBall _ballPrefab;
	public GameObject _ballInBucketParticlePrefab;
	public GameObject _ballCollisionParticlePrefab;
	public PachinkoBucket[] _buckets;

	public bool _generatePegsOnStart = false;
	public GameObject _pachinkoPegPrefab;
	public GameObject[] _pegPositons;
	public TextBoxProxy _ballsRemainingText;
	public TextBoxProxy _helpText;
	public bool _use3DPhysics = true;

	/// <summary>
	/// Goes down by one per drop and up by one per refund; HandleClick and BallRemoved compare it
	/// with exactly 0.
	/// </summary>
	public float _ballsRemaining { get; set; }

	[Header("Animation Settings")]
	public bool _fancyTween;                // easily disable fancy tween in case we need to test in prod
	public float _startAnimTime;
	public Ease _pegEase;
	public Ease _bucketEase;
	public float _bigBucketAnimTime;
	public Ease _bigBucketEaseUp;
	public Ease _bigBucketEaseDown;
	public bool _endGameManually;

	[Header("Banners")]
	public BonusGameSpineBanner _totalWinBanner;
	public UnityEngine.UI.Image _tapTextImage;
	public float _introBannerAnimTime;

	[Header("Editor Config")]
	[Tooltip("number of test balls per pixel")]
	public int _numTestBalls;
	[Tooltip("how many frames between yields (higher is less yields)")]
	public int _testFrameDelay = 0;
	public bool _testMode = false;

	/// <summary>
	/// First cull check runs 5 s after Awake, then every 1.5 s after that.
	/// </summary>
	private float _nextBallStopCheckTime;
	private float _nextBallSpawnTime;
	/// <summary>
	/// Every ball launched by HandleClick is added here; BallRemoved reads its count to decide
	/// whether the game is over.
	/// </summary>
	public HashSet<PachinkoBall> _balls = new HashSet<PachinkoBall>();

	private Camera _camera;
	private Vector3 _helpTextPos;
	private Vector3 _helpTextScale;

	private bool _forceStartGame;

	private float _startTime;
	private bool _tapTextShowing;

	public bool _allowDrop { get; set; }
	public static PachinkoGame instance = null;

	private bool _gameEnded;

	protected override void Awake()
	{
		// Returns early outside play mode so editor-time calls leave global physics and the static
		// instance untouched.
		if (!Application.isPlaying)
		{
			return;
		}

		_testMode = false;

		instance = this;
		base.Awake();

		_miniGameType = TrackingEventType.pachinko;
		_trackingName = "pachinko_bonus";

		if (_use3DPhysics)
		{
			// These are global Physics settings, so they apply to all 3D physics while this game
			// exists; gravity is scaled to UI units.
			Physics.bounceThreshold = 150;
			Physics.sleepThreshold = 500;
			Physics.defaultSolverIterations = 3;
			Physics.gravity = new Vector3(0, -1200, 0);
		}

		// OnDestroy clears this flag and reapplies the settings.
		UiManager._needsPhysics = true;
		UiManager.instance.SetPhysicsSettings();

		_nextBallStopCheckTime = Time.time + 5f;
		_camera = UiManager.instance._cameraUi;
		_forceStartGame = false;

		if (_helpText != null)
		{
			_helpTextScale = _helpText.transform.localScale;
			_helpTextPos = _helpText.transform.localPosition;
			// The help text is parked at this offset, 1.5x larger, during the intro; the saved
			// position and scale are restored later in AfterShowCor.
			_helpText.transform.localPosition = new Vector3(312, -333, 0);
			_helpText.transform.localScale = _helpTextScale * 1.5f;
		}
	}

	protected override void Start()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		Vector3 pos = transform.localPosition;
		// Pushes the game to z = -600 before base.Start runs.
		pos.z = -600;
		transform.localPosition = pos;

		base.Start();

		// Buckets are priced even on a delayed start, which returns before the ball count, pegs
		// and OnStart below.
		SetBucketValue();

		if (_delayedStart)
		{
			return;
		}

		// Since in the case of the small dialog, we force 10 plays, the "_ballsRemaining" needs
		// to be updated as we may have more balls than we expected.
		double plays = _ballTotal;
		int minigamePlays = SlotMachine.instance._lastSpinResultSummary._minigamePlays;
		// Example: with _ballTotal 10 and minigamePlays 15 the game gets 15 balls; with
		// minigamePlays 0 or 1 it keeps 10.
		if (minigamePlays > 1)
		{
			plays = minigamePlays;
		}

		SetBallsRemaining((int)plays);

		if (_generatePegsOnStart)
		{
			for (int i = 0; i < _pegPositons.Length; i++)
			{
				GameObject peg = Instantiate(_pachinkoPegPrefab);
				GameObject pegPosition = _pegPositons[i];
				peg.transform.parent = pegPosition.transform;
				peg.transform.localPosition = Vector3.zero;
				peg.transform.localScale = Vector3.one;
			}
		}

		// Listeners run after the ball count is set, so hint conditions and the intro see the
		// final count.
		if (OnStart != null)
		{
			OnStart(this);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		UiManager._needsPhysics = false;
		UiManager.instance.SetPhysicsSettings();
	}

	private void FixedUpdate()
	{
		// Uses Time.time, so the checks follow the 1.5 s timer rather than running on every
		// physics step.
		if (Time.time >= _nextBallStopCheckTime)
		{
			_nextBallStopCheckTime = Time.time + 1.5f;

			if (_balls.Count <= 0)
			{
				return;
			}

			// A ball is culled once its counter reaches 3. In 3D the counter resets when the ball
			// moves. In 2D it resets only when the ball has moved at least 30 units, and one check
			// can add 2. Example: a sleeping 2D ball that has not moved goes 0 → 2 → 4 and is
			// culled on the second check.
			foreach (PachinkoBall b in _balls)
			{
				// already caught, don't bother checking.
				if (b._caught)
				{
					continue;
				}
				// check destroy conditions
				bool destroy = false;

				// destroy if exists > 20 seconds
				if (b._spawnTime <= Time.time - 20f)
				{
					destroy = true;
				}

				// destroy if less than zero Y
				if (b._rb != null)
				{
					if (b._rb.position.y <= -2000)
					{
						destroy = true;
					}

					if (b._rb.IsSleeping())
					{
						b._sleepingCheckCounter++;
					}
					else if (b._rb.velocity.sqrMagnitude <= 0.05f && b._rb.angularVelocity.sqrMagnitude <= 0.05f)
					{
						b._sleepingCheckCounter++;
					}
					else
					{
						b._sleepingCheckCounter = 0;
					}
				}

				if (b._rb2D != null)
				{
					if (b._rb2D.position.y <= -2000)
					{
						destroy = true;
					}

					if (b._rb2D.IsSleeping())
					{
						b._sleepingCheckCounter++;
					}
					else if (b._rb2D.velocity.sqrMagnitude <= 0.05f && b._rb2D.angularVelocity <= 0.05f)
					{
						b._sleepingCheckCounter++;
					}

					float dif = (b._lastTrackedPosition - b._t.position).magnitude;
					if (dif < 30f)
					{
						b._sleepingCheckCounter++;
					}
					else
					{
						b._lastTrackedPosition = b._t.position;
						b._sleepingCheckCounter = 0;
					}
				}

				// Every culled ball is refunded through AddBall, whether it stalled or was lost,
				// so the player does not lose the drop.
				if (b._sleepingCheckCounter >= 3 || destroy)
				{
					// start coroutine to destroy after this ball has movement
					StartCoroutine(b.Destroy());

					// add a ball if the destroy conditions look like death (existence timeout or falling off screen)
					AddBall();
				}
			}
		}
	}

	/// <summary>
	/// Each bucket pays basePoints times its _coinValue rounded to 2 decimals, floored at 1.
	/// Example: a bet of 50 with value 0.333 gives 50 × 0.33 = 16.5; a bet of 2 with value 0.25
	/// gives 0.5, raised to 1.
	/// </summary>
	void SetBucketValue()
	{
		if (_buckets == null || _buckets.Length == 0)
		{
			// Falls back to child buckets when none are assigned.
			_buckets = GetComponentsInChildren<PachinkoBucket>();
		}

		double basePoints = SlotMachine.instance._model._lastBetAmount;

		if (TournamentDataManager.instance.GuamStyleTournamentPoints())
		{
			basePoints = TournamentDataManagerModel.GetBonusGameBasePointsForBet(basePoints);
		}

		_minigameBetSize = basePoints;

		// Starts at MaxValue so the first bucket always becomes the minimum; on ties the first
		// index is kept.
		double minCoins = double.MaxValue;
		int minCoinsIndex = 0;

		for (int i = 0; i < _buckets.Length; i++)
		{
			PachinkoBucket bucket = _buckets[i];
			double mult = System.Math.Round(bucket._coinValue, 2);
			double multBet = basePoints * mult;

			if (multBet < 1)
			{
				multBet = 1;
			}

			bucket.SetCoinValue(multBet);

			if (multBet < minCoins)
			{
				minCoins = multBet;
				minCoinsIndex = i;
			}
		}

		int exponent;
		// The smallest value is formatted first with a free exponent, and that exponent is passed
		// to every other bucket so all labels share the same short-number unit.
		_buckets[minCoinsIndex].SetCoinValueString(HelperMethods.ConvertToShortNumberNotation(minCoins, out exponent, -1));

		for (int i = 0, count = _buckets.Length; i < count; i++)
		{
			// Buckets whose _coinValueAfterMultiplier is 0 keep whatever label they had.
			if (i == minCoinsIndex || _buckets[i]._coinValueAfterMultiplier == 0)
			{
				continue;
			}

			int exp;
			_buckets[i].SetCoinValueString(HelperMethods.ConvertToShortNumberNotation(_buckets[i]._coinValueAfterMultiplier, out exp, exponent));
		}
	}

	protected override void AfterShow()
	{
		StartCoroutine(AfterShowCor());
	}

	/// <summary>
	/// With _fancyTween off, only the banner wait, the start delay and the help-text and tap-prompt
	/// steps run.
	/// </summary>
	IEnumerator AfterShowCor()
	{
		if (_fancyTween)
		{
			// don't show this stuff if we're not using it
			_helpText.transform.localPosition = _helpTextPos;
			_helpText.transform.localScale = _helpTextScale;

			for (int i = 0, count = _pegPositons.Length; i < count; i++)
			{
				// set pegs to zero at the start
				_pegPositons[i].transform.localScale = Vector3.zero;
			}

			// setup the bucket animation (slides them down, grabs the middle one to make it bigger, then slides back)
			Vector3 bucketOffset = new Vector3(0, 200, 0);
			Vector3[] bucketStart = new Vector3[_buckets.Length];
			// Expects at least one bucket marked BucketValue.HIGH; the last one found is the one
			// that pulses.
			Transform highValBucketTransform = null;

			for (int i = 0, count = _buckets.Length; i < count; i++)
			{
				// Start positions are saved before the 200-unit drop so the tween can add an
				// offset running from -200 back to zero.
				bucketStart[i] = _buckets[i].transform.position;
				_buckets[i].transform.position -= bucketOffset;

				if (_buckets[i]._bucketValue == PachinkoBucket.BucketValue.HIGH)
				{
					highValBucketTransform = _buckets[i].transform;
				}
			}

			// Buckets stay lowered and pegs stay at zero scale for 3.5 × _startAnimTime before
			// they animate in.
			yield return new WaitForSeconds(_startAnimTime * 3.5f);

			// tween the pegs
			DOTween.To(() => Vector3.zero, x =>
			{
				for (int i = 0, count = _pegPositons.Length; i < count; i++)
				{
					_pegPositons[i].transform.localScale = x;
				}
			}, Vector3.one, _startAnimTime).SetEase(_pegEase, 2.5f);

			// tween the buckets
			DOTween.To(() => -bucketOffset, x =>
			{
				for (int i = 0, count = _buckets.Length; i < count; i++)
				{
					_buckets[i].transform.position = bucketStart[i] + x;
				}
			}, Vector3.zero, _startAnimTime).SetEase(_bucketEase);

			yield return new WaitForSeconds(_startAnimTime);

			// tween the big bucket (up + down)
			Vector3 bigBucketScale = highValBucketTransform.localScale;
			// Scales up 1.5x over half of _bigBucketAnimTime, then back over the other half,
			// playing the prize sound at the end.
			highValBucketTransform.DOScale(highValBucketTransform.localScale * 1.5f, _bigBucketAnimTime * 0.5f).SetEase(_bigBucketEaseUp);

			yield return new WaitForSeconds(_bigBucketAnimTime * 0.5f);

			highValBucketTransform.DOScale(bigBucketScale, _bigBucketAnimTime * 0.5f).SetEase(_bigBucketEaseDown).OnComplete(() =>
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._prizeWinSound);
			});
			_showing = false;
		}
		yield return new WaitForSeconds(_introBannerAnimTime);
		_startTime = Time.time + 2f;
		// Waits up to 2 s after the banner time; a tap while _showing sets _forceStartGame and
		// ends the wait early.
		while (Time.time < _startTime && !_forceStartGame)
		{
			yield return 1;
		}

		// Clearing _showing lets the next tap drop a ball instead of only hurrying the start.
		_showing = false;
		if (_helpText != null)
		{
			_helpText.transform.DOLocalMove(_helpTextPos, 0.5f);
			_helpText.transform.DOScale(_helpTextScale, 0.5f);
		}
		if (_tapTextImage != null)
		{
			_tapTextImage.gameObject.SetActive(true);
			// Fades the prompt in from zero alpha under the id "tap", so HandleClick can kill this
			// tween before fading it out.
			_tapTextImage.DOFade(0, 0.3f).SetId("tap").From();
			_tapTextShowing = true;
		}
	}

	public void SetBallsRemaining(float balls)
	{
		_ballsRemaining = balls;
		UpdateBallsRemainingText();
	}

	/// <summary>
	/// Mirrors the decrement in HandleClick: the refund also rolls back _trackingVal1, so that
	/// counter counts net drops.
	/// </summary>
	public void AddBall()
	{
		_ballsRemaining += 1;
		_trackingVal1--;
		UpdateBallsRemainingText();
	}

	private void UpdateBallsRemainingText()
	{
		_ballsRemainingText.text = string.Format("x {0}", _ballsRemaining.ToString());
	}

	/// <summary>
	/// _totalWinnings always grows; the credit display is animated only when view is true, with a
	/// sprite tag added in tournament-points mode.
	/// </summary>
	public void AddCoins(double coins, bool view = true)
	{
		if (view)
		{
			_totalCoinsCreditBalance.AddCredits(coins, true, false, CreditBalanceModel.Giver.SlotMachineWin,
				TournamentDataManager.instance.GuamStyleTournamentPoints() ? "<sprite=0>" : string.Empty);
		}

		_totalWinnings += coins;
	}

	/// <summary>
	/// Gates are checked in order: blocked minigame, drops disabled, out of bounds, intro still
	/// showing, then no balls left. Only a tap that passes all of them spends a ball.
	/// </summary>
	void HandleClick(Vector2 clickPosition, float zMod = 0f, bool cameraCoords = true)
	{
		if (_blockMinigame)
		{
			return;
		}

		if (!_allowDrop)
		{
			return;
		}

		bool allowDrop = true;

		// convert to world position
		Vector3 pos = Vector3.zero;
		float x;

		if (cameraCoords)
		{
			// The depth is the camera-to-game distance, so the tap maps onto the game's plane.
			pos = _camera.ScreenToWorldPoint(new Vector3(clickPosition.x, clickPosition.y, Vector3.Distance(_camera.transform.position, _t.position)));

			x = pos.x;

			// click in bounds?
			if (x <= -PachinkoGame.BOUNDARY + _t.position.x)
			{
				allowDrop = false;
			}

			if (x >= PachinkoGame.BOUNDARY + _t.position.x)
			{
				allowDrop = false;
			}
		}
		else // tap position in world coordinates
		{
			pos.x = clickPosition.x;
			x = pos.x;
		}

		if (!allowDrop)
		{
			return;
		}

		if (_showing)
		{
			// A tap during the intro only hurries the start and costs no ball.
			_forceStartGame = true;
			return;
		}

		if (_tapTextShowing)
		{
			DOTween.Kill("tap");
			_tapTextImage.DOFade(0f, 0.3f).OnComplete(() => {
				_tapTextImage.gameObject.SetActive(false);
				});
			_tapTextShowing = false;
		}

		if (!_testMode)
		{
			// safeguard, no balls remaining
			if (_ballsRemaining == 0)
			{
				return;
			}

			_ballsRemaining -= 1;
			_trackingVal1++;
			UpdateBallsRemainingText();
		}
		else
		{
			// In test mode each drop adds a ball instead of spending one, so the supply never runs
			// out.
			_ballsRemaining += 1;
			_trackingVal1--;
			UpdateBallsRemainingText();
		}

		PachinkoBall ball = Instantiate(_ballPrefab);
		ball._t.parent = _ballRoot;
		ball._t.localPosition = ball._t.localPosition;

		// Every ball starts at the fixed height 788 at the tapped x, with z shifted by zMod.
		ball.Launch(new Vector3(x, 788f, _t.position.z + zMod));
		_balls.Add(ball);

		// event
		if (OnBallDrop != null)
		{
			OnBallDrop(this);
		}
	}

	public void BallRemoved()
	{
		// Test mode never ends the game. Only the first call that reaches EndGamePachinko
		// proceeds, because of _gameEnded.
		if (!_testMode && _balls.Count == 0 && _ballsRemaining == 0)
		{
			StartCoroutine(EndGamePachinko());
		}
	}

	void Update()
	{
		// touch
		if (Input.touchCount > 0)
		{
			// Only the first touch is read, and a ball drops on release, at most once per 0.25 s
			// of fixed time.
			Touch touch = Input.GetTouch(0);

			if (touch.phase == TouchPhase.Ended)
			{
				if (Time.fixedTime >= _nextBallSpawnTime)
				{
					_nextBallSpawnTime = Time.fixedTime + 0.25f;
					HandleClick(touch.position);
				}
			}
		}
	}

	public IEnumerator EndGamePachinko()
	{
		if (_gameEnded)
		{
			yield break;
		}

		_gameEnded = true;

		// wait a bit, buffer for last pachinko landing.
		yield return new WaitForSeconds(0.5f);

		if (_totalWinBanner != null)
		{
			// With a banner, the total is shown after 1 s; the end steps run only when the banner
			// closes.
			yield return new WaitForSeconds(0.5f);

			_totalWinBanner.Show((double)_totalWinnings);
			_totalWinBanner._onClose += () =>
			{
				if (OnTallyComplete != null)
				{
					OnTallyComplete(this);
				}
				if (!_endGameManually)
				{
					StartCoroutine(EndGame());
				}
			};
		}
		else
		{
			if (OnTallyComplete != null)
			{
				OnTallyComplete(this);
			}
			if (!_endGameManually)
			{
				// Without a banner, the tally event fires right after the 0.5 s wait, and EndGame
				// is called with explicit arguments.
				StartCoroutine(EndGame(0.5f, true));
			}
		}
	}

	/// <summary>
	/// Starts EndGame on request; PachinkoGameIntroOutro calls this once its outro has finished.
	/// </summary>
	public void EndGameManually()
	{
		StartCoroutine(EndGame());
	}

	protected override bool Advance()
	{
		return base.Advance();
	}
}
