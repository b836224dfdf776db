/*
 * Plays the chest-opening reveal. Init stores the chest results and starts ShowCor, which animates
 * the UI in. ShowCor then steps through each hero in the dictionary: it shakes the chest and
 * spawns a HeroView, then either adds XP and pays out rank-up coins and fuel, or flies a maxed
 * hero's XP to the extras chest progress bar. Afterwards it grants the base fuel, fades the chest,
 * and shows either the season-complete panel or the close button; when the season was completed
 * earlier and not newly, it pays the maxed-heroes coin bonus instead and ends early. Close runs
 * AnimateUiOut, which returns the extras view and credits base fuel, and only then lets CanHide
 * allow hiding.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System;
using System.Collections.Generic;

public class HeroCollectChestWindow : WindowV2
{
	/// <summary>
	/// Singleton reference set in Awake and cleared in OnDestroy only while it still points at this
	/// window.
	/// </summary>
	public static HeroCollectChestWindow instance;
	
	public Transform _heroViewPrefab;
	public HeroCollectTuning _tuning;

	[Header("UI")]
	public Transform _heroRoot;
	public Transform _chestRoot; 
	public Transform 		_chestCount;
	public TextBoxProxy 	_chestCountText;
	public Vector3			_heroViewScale;
	public TextBoxProxy 	_chestTypeText;
	public TextBoxProxy 	_contentsText; 	
	public CanvasGroup 		_rootCanvasGroup;
	public GameObject 		_closeButton;
	public Image			_chestImage;
	public GameObject 		_seasonCompleteRoot;
	public CanvasGroup 		_seasonCompleteCg;
	public TextBoxProxy 	_seasonCompleteReward;
	public TextBoxProxy 	_seasonCompleteNumber;
	public GameObject[] 	_openingVfx;
	public GameObject[] 	_levelUpVfx;
	public Transform 		_levelUpRewardsRoot;
	public Transform 		_levelUpCoinOrigin;
	public Transform 		_rankUpCoinsImg;
	public Transform 		_rankUpFuelImg;
	public TextBoxProxy 	_totalCoinsFromRankUpText;
	public TextBoxProxy 	_totalFuelFromRankUpText;
	public TextBoxProxy 	_fuelGainText;
	public GameObject 		_skipButton;
	public CanvasGroup 		_fadeCg;

	[Header("Anim Settings")]
	public float 	_heroShowTime;													// Time to show hero and complimentary rewards
	public float 	_rewardShowTime;												// Time to show an individual hero's reward
	public float 	_leftPosChest;													// Where to project chest to left for extra windows to appear
	public float 	_chestMoveTime;													// Time to project chest to the left and move progress bar
	public float 	_shakeDuration;													// Time for chest to shake
	public int 		_shakeVib;
	public Vector3 	_shakeStr;
	public float 	_contentsAnimTime;												// Time for sprite to scale up when chest contents appear
	public Transform _extrasMoveTarget;												// We will project the progress bar here
	public Transform _fuelMoveTarget;												// Fuel VFX Target
	public float 	_extrasMoveTime;												// Time to fade in progress bar
	public float 	_extrasFlyDelay;												// Time before extras window tweens to left and fuel icon appears
	public Transform	_flyVfxRoot;												// VFX to fly to the progress bar on MaxHero Extras Add
	public float 	_flyDuration;
	public float 	_minCurvePower;
	public float 	_maxCurvePower;
	public GameObject 	_flyVfxPrefab;
	public GameObject 	_flyLandVfxPrefab;
	public Transform	_fuelIcon;													// Icon to zoom in and grant fuel to fuel meter
	public Transform	_fuelIconImg;
	public float 	_fuelTextFloatDis;
	public Transform	_maxedHeroesBonusRoot;
	public Transform 	_maxedHeroesCoinImg;
	public TextBoxProxy 	_maxedHeroesCoinText;
	public bool 	_fadeBg;														// Fade background image on close?
	public float 	_fadeDuration;
	
	[Header("Audio")]
	public FCSoundClip 		_chestRewardSfx;
	public FCSoundClip 		_levelUpSfx;
	public FCSoundClip		_coinPileSfx;
	public FCSoundClip 		_fuelUpSfx;

	// Coin SPEW settings ----------------------
	public float 	_coinPileWindForce = -300;
	public int 		_coinPileCoinAmount = 50;
	public float 	_coinPileTravelTime = 1f;
	public float 	_coinCountUpTime = 1f;

	[Header("Coin Settings")]
	public string	_sortingLayer;													// Necessary so coins fly in front of character images and under the effective UI
	public int		_orderInLayer;													// Necessary so coins fly in front of character images and under the effective UI
	public float	_seasonCompleteSpewDelay;
	[Header("Debug")]
	public GameObject	_debugButtonRoot;
	bool				_debugForceLevel;

	List<ChestContents>	_chestContents;
	/// <summary>
	/// Elapsed seconds of the current RunSkippableTimer; SkipHero jumps it to 60 to end the wait
	/// early.
	/// </summary>
	float				_showTimer;
	
	public System.Action	_onClose;
	[HideInInspector] public bool _isTutorial;
	[HideInInspector] public bool _progressedTutorial;
	/// <summary>
	/// Hero to XP pairs walked in dictionary order by ShowCor; each XP value is shown truncated to
	/// an int in the contents text.
	/// </summary>
	Dictionary<HeroModel, float>	_heroAndExpDict;
	double							_maxedHeroesCoinRewards;
	HeroExtrasChestView				_extrasChestView;
	/// <summary>
	/// Passed to InitForChestAnim for every hero, so the extras view is re-initialised from this
	/// same model before each reveal.
	/// </summary>
	ExtrasChestModel				_preUpdateExtrasChest;
	CreditBalance					_fuelText;
	/// <summary>
	/// Count-up duration shared by both fuel AddCredits calls, the rank-up fuel and the base fuel.
	/// </summary>
	float							_fuelCountUpTimeOverride;
	/// <summary>
	/// Base fuel from the chest, shown as "+N" and credited only in AnimateUiOut, separately from
	/// rank-up fuel, which GiveRankUpRewards credits straight away.
	/// </summary>
	int								_fuelGained;
	/// <summary>
	/// Captured in Init before AnimateUiIn moves the extras root to _extrasMoveTarget, so
	/// AnimateUiOut can tween it back to where it was.
	/// </summary>
	Vector3 						_extrasOrigPos;
	Vector3							_extrasOrigScale;
	Transform						_fuelRoot;
	/// <summary>
	/// Coin total for the current hero only; ShowCor resets it to zero at the start of each loop
	/// pass, and UpdateTotalCoinsFromChest adds to it.
	/// </summary>
	double							_totalCoinsFromRankUp;
	CoinPileController				_coinPile;
	/// <summary>
	/// Shared coin pile values saved by CoinPileRoutine before it overrides them, and restored
	/// after the coins have flown.
	/// </summary>
	float 							_coinPileMainCache;
	int 							_coinPileCoinAmountCache;
	Canvas							_canvas;

	/// <summary>
	/// True while GiveRankUpRewards presents rewards; ShowCor polls it before moving to the next
	/// hero.
	/// </summary>
	bool							_showingReward;
	bool							_didSkip;
	/// <summary>
	/// Makes Close run its callback and closing coroutine at most once.
	/// </summary>
	bool							_isClosing;
	/// <summary>
	/// Returned by CanHide; it stays false until AnimateUiOut has finished, so hiding cannot cut
	/// the exit animation short.
	/// </summary>
	bool							_canClose;
	int 							_numChestsOpened;
	bool							_gotSeasonComplete;

	//---------------------------------------------------------------------------------------
	void Awake()
	{
		// Destroy duplicate instances
		if(instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
		}

		// The debug root is destroyed on every Awake, whichever instance survives.
		Destroy(_debugButtonRoot);
		_debugForceLevel = false;

		// Disable default state of UI
		_closeButton.SetActive(false);
		_contentsText.text = string.Empty;
		_seasonCompleteRoot.gameObject.SetActive(false);
		ToggleOpeningVfx(false);
		ToggleLevelUpVfx(false);
		_flyVfxRoot.gameObject.SetActive(false); 
		_fuelIcon.gameObject.SetActive(false);
		_maxedHeroesBonusRoot.gameObject.SetActive(false);
		_levelUpRewardsRoot.gameObject.SetActive(false);

		// Canvas handed to LobbyTopBar.SetCreditsCanvasSorting in AnimateUiIn; the sorting is
		// reset in AnimateUiOut.
		_canvas = _seasonCompleteRoot.GetComponent<Canvas>();
		
		// One fly VFX instance lives under _flyVfxRoot; PlayFlyVfx reuses it by moving and
		// toggling the root instead of spawning new ones.
		FCUtils.InstantiateAsChild(_flyVfxPrefab.transform, _flyVfxRoot,true);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clears the static reference when the registered window is destroyed.
		if(instance == this)
			instance = null;
	}

	public void Init(ChestType type, int numChests, Dictionary<HeroModel, float> heroesAndExp, HeroExtrasChestView extrasChestView, ExtrasChestModel extrasChestModel, CreditBalance fuelText, float fuelCountUpTime, int fuelAdded, bool gotSeasonComplete, double maxedHeroesCoinRewards)
	{
		// The label is the enum value's name followed by " Chest".
		_chestTypeText.text = type + " Chest";
		_numChestsOpened = numChests;
		_chestImage.sprite = _tuning.GetChestSprite(type);
		_heroAndExpDict = heroesAndExp;
		_gotSeasonComplete = gotSeasonComplete;
		_extrasChestView = extrasChestView;
		_preUpdateExtrasChest = extrasChestModel;
		_fuelText = fuelText;
		_fuelCountUpTimeOverride = fuelCountUpTime;
		// Both _extrasChestView and fuelText are dereferenced here, so Init needs them non-null.
		_fuelRoot = _fuelText.transform.parent;
		_extrasOrigPos = _extrasChestView._extrasRootTf.transform.position;
		_extrasOrigScale = _extrasChestView._extrasRootTf.transform.localScale;
		_fuelGained = fuelAdded;
		_totalCoinsFromRankUpText.text = "0";
		_maxedHeroesCoinRewards = maxedHeroesCoinRewards;

		FC.Debug.Log ("HeroCollectChestWindow:Init - base fuel gained from chest = " + _fuelGained);

		// All state above must be set before this, since ShowCor reads it from its first frames
		// on.
		StartCoroutine(ShowCor());
	}

	IEnumerator ShowCor()
	{
		yield return AnimateUiIn();
		_skipButton.SetActive(true);

		Transform heroT = null;
		HeroModel model;
		// True when the current season was already completed earlier, which selects the
		// maxed-heroes coin path or suppresses extras XP below.
		bool allHeroesMaxed = HeroCollectDataCollector.instance._pdObject.PreviouslyCompletedCurrentSeason();

		// Piggy back on the credits going to player for chests to award SPEW 
		// this way it goes through the current pipeline so it can be calculated multiplier via theme cards
		if(_gotSeasonComplete == false && allHeroesMaxed) // if we're not showing the season complete SPEW (because it didn't happen) give them bonus coins for their maxed heroes
		{
			// Early path: only the maxed-heroes coin bonus is shown, no per-hero reveal and no
			// base fuel animation, then the close button appears.
			yield return AnimateMaxedHeroesCoins();

			yield return DoChestFade();
			_skipButton.SetActive(false);
			_closeButton.gameObject.SetActive(true);
			yield break;
		}

		foreach(KeyValuePair<HeroModel,float> heroExpPair in _heroAndExpDict)
		{
			// Reset per hero so the rank-up coin text shows only this hero's coins.
			_totalCoinsFromRankUp = 0;

			// Removes the previous hero's view before the next reveal; the last one is removed
			// after the loop.
			if(heroT != null)
			{
				Destroy (heroT.gameObject);
			}

			DoChestShake();

			// Waiting half the shake makes the hero appear while the chest is still shaking.
			yield return new WaitForSeconds(_shakeDuration/2); 

			ToggleOpeningVfx(true);
			if(FCSoundClip.IsValid(_chestRewardSfx))
				AudioPlayer.instance.PlaySoundEffect(_chestRewardSfx);

			heroT = FCUtils.InstantiateAsChild(_heroViewPrefab, _heroRoot,true);
			heroT.localScale = _heroViewScale;

			model = heroExpPair.Key;
			int heroId = model._id;
			float heroExp = heroExpPair.Value;

			var hero = heroT.GetComponent<HeroView>();
			// The name comes from _tuningPerHero indexed by the hero id; for example an XP value
			// of 125.7 shows as "125 xp".
			_contentsText.text = _tuning._tuningPerHero[heroId]._heroName + ": "  + (int)heroExp + " xp";
			// A new HeroView is spawned on each pass, so the level-up handler is subscribed once
			// per view.
			hero.OnHeroLevelUp += OnHeroLevelUp;
			hero.InitForChestAnimation(heroId, model);

			// Force init extras chest on this timing
			_extrasChestView.InitForChestAnim(_preUpdateExtrasChest);

			// The hero root is hidden for _contentsAnimTime so the opening VFX plays first.
			hero._root.gameObject.SetActive(false);
			yield return new WaitForSeconds(_contentsAnimTime);
			hero._root.gameObject.SetActive(true);

			if(_tuning.IsHeroAtMaxLevel(model) == false)
			{ // Hero is not maxed out
				_contentsText.gameObject.SetActive(true);
				// AddExpCor is not yielded on; ShowCor polls _levelingUp until the XP animation is
				// done.
				hero.AddExpCor(heroExp);

				while(hero._levelingUp)
					yield return null;

				// If tutorial, wait until the tutorial has progressed
				if(_isTutorial)
				{ 
					while(_progressedTutorial == false)
						yield return null;
				}

				// Show how much player is getting for the chest
				StartCoroutine(GiveRankUpRewards(hero, heroId));

				while(_showingReward)
					yield return null;
			}
			else if(allHeroesMaxed == false)
			{ 	// Normally award extras for maxed out heroes, save for the case where all heroes are maxed
				// Maxed hero while other heroes are not maxed: the XP goes to the extras chest.
				// When all heroes are maxed and the season is newly complete, neither branch runs
				// and the hero is simply shown.
				_extrasChestView.ToggleExtrasRoot(true);
				yield return new WaitForSeconds(_extrasFlyDelay);

				// Flies from the hero's max-level text to the progress bar, and the landing VFX
				// spawns only after the flight ends.
				yield return PlayFlyVfx(hero._maxLevelText.transform.position, _extrasChestView._progressBar.transform.position);

				FCUtils.InstantiateAsChild(_flyLandVfxPrefab.transform, _extrasChestView._progressBar.transform, true);
				_extrasChestView.AddExtrasExp(heroExp, model);

				while(_extrasChestView._levelingUp)
					yield return null;
			}

			// Skippable hold before the next hero, then the per-hero UI is cleared.
			yield return RunSkippableTimer(_heroShowTime);

			_contentsText.gameObject.SetActive(false);
			ToggleOpeningVfx(false);
			ToggleLevelUpVfx(false);
			_levelUpRewardsRoot.gameObject.SetActive(false);
		}
		
		if(heroT != null)
		{
			Destroy (heroT.gameObject);
		}

		// For example, 30 base fuel gives "+30".
		_fuelGainText.text = string.Format ("+" + _fuelGained);

		// Shakes the chest once more for the fuel reveal; DoChestFade then shakes it again.
		DoChestShake();
		yield return AnimateFuelGrant();
		yield return DoChestFade();

		_skipButton.SetActive(false);

		// See if player completed this season
		if(_gotSeasonComplete)
		{ // Congrats player for completing all characters
			// The season-complete panel replaces the close button; HideSeasonComplete later calls
			// Close.
			yield return DoSeasonComplete();
		}
		else 
		{
			_closeButton.gameObject.SetActive(true);
		}
	}
	void DoChestShake()
	{
		// Shake rotation with the inspector duration, strength and vibrato; not awaited here.
		_chestImage.transform.DOShakeRotation(_shakeDuration, _shakeStr, _shakeVib);
	}
	/// <summary>
	/// Shakes, waits half the shake, then shrinks the count badge and darkens and fades the chest;
	/// it waits only for the one-second chest alpha tween.
	/// </summary>
	IEnumerator DoChestFade()
	{
		DoChestShake();
		yield return new WaitForSeconds(_shakeDuration/2); 
		_chestCount.DOScale(Vector3.zero, 0.3f);
		_chestImage.DOColor(Color.black, 1);
		_chestTypeText.DOFade(0,1);
		yield return _chestImage.DOFade(0.5f, 1f).WaitForCompletion();
	}

	void ToggleOpeningVfx(bool active)
	{
		// Null entries in the array are skipped, here and in ToggleLevelUpVfx.
		for(int i = 0 ; i < _openingVfx.Length ; i++)
		{
			if(_openingVfx[i] != null)
				_openingVfx[i].SetActive(active);
		}
	}

	void ToggleLevelUpVfx(bool active)
	{
		for(int i = 0 ; i < _levelUpVfx.Length ; i++)
		{
			if(_levelUpVfx[i] != null)
				_levelUpVfx[i].SetActive(active);
		}
	}

	IEnumerator AnimateUiIn()
	{
		yield return _rootCanvasGroup.DOFade(1f,0.3f).From().WaitForCompletion();

		// Instantly Set Chest Count but animate it's scale
		if(_numChestsOpened > 1) 
		{
			_chestCount.localScale = Vector3.zero;
			_chestCount.gameObject.SetActive(true);
			_chestCountText.text = _numChestsOpened.ToString();
			yield return _chestCount.DOScale(Vector3.one, 0.3f).WaitForCompletion();
		}
		else 
		{
			_chestCount.gameObject.SetActive(false);
		}

		// The chest slides left first so the extras view and fuel have room.
		yield return _chestRoot.DOLocalMoveX(_leftPosChest, _chestMoveTime).WaitForCompletion();
		// Move Extras and present fuel on screen //
		LobbyTopBar.instance.SetCreditsCanvasSorting(_canvas, 0);
		// The collect button stays disabled while the extras view is borrowed; AnimateUiOut
		// re-enables it.
		_extrasChestView._collectButton.interactable = false;
		// The move and scale tweens are not awaited, so ShowCor starts while they run.
		_extrasChestView._extrasRootTf.transform.DOMove(_extrasMoveTarget.position, _extrasMoveTime);
		_extrasChestView._extrasRootTf.transform.DOScale(_extrasMoveTarget.localScale, _extrasMoveTime);
	}
	IEnumerator AnimateUiOut()
	{
		CreditBalance.instanceTotalCredits.OnReParent();

		// Move Extras back to position //
		_extrasChestView._extrasRootTf.transform.DOMove(_extrasOrigPos, _extrasMoveTime);
		_extrasChestView._extrasRootTf.transform.DOScale(_extrasOrigScale, _extrasMoveTime);
		_extrasChestView._collectButton.interactable = true;

		LobbyTopBar.instance.ResetCreditsCanvasSorting();

		if(_fadeBg)
		{
			_fadeCg.DOFade(0, _fadeDuration);
		}

		// Base fuel is credited only after the icon reaches the meter, so the count-up starts when
		// the icon lands.
		yield return AwardFuelToCountCor ();

		_fuelText.AddCredits(_fuelGained, false, false, CreditBalanceModel.Giver.Other, string.Empty, 0, _fuelCountUpTimeOverride);
	}

	IEnumerator PlayFlyVfx(Vector3 startPos, Vector3 targetPos)
	{	
		// Random curve power for each flight, between _minCurvePower and _maxCurvePower.
		float power = UnityEngine.Random.Range(_minCurvePower, _maxCurvePower);

		_flyVfxRoot.position = startPos;
		_flyVfxRoot.gameObject.SetActive(true);
		yield return _flyVfxRoot.DOCurvedMove2D(targetPos, power, _flyDuration).WaitForCompletion();
		// Hidden after the flight so the shared VFX root is idle until the next call.
		_flyVfxRoot.gameObject.SetActive(false);  // Set false as extra safety, effect script should cut this out
	}
	
	IEnumerator AnimateFuelGrant()
	{
		ToggleOpeningVfx(true);
		if(FCSoundClip.IsValid(_chestRewardSfx))
			AudioPlayer.instance.PlaySoundEffect(_chestRewardSfx);

		yield return new WaitForSeconds(_contentsAnimTime);
		
		// The fuel icon pops from zero scale at the hero position, where the last hero was shown.
		_fuelIcon.localScale = Vector3.zero;
		_fuelIcon.position = _heroRoot.position;
		_fuelIcon.gameObject.SetActive(true);
		_fuelIcon.DOScale(Vector3.one, 0.5f);

		yield return RunSkippableTimer(_heroShowTime);
	}

	IEnumerator AwardFuelToCountCor()
	{
		_fuelIconImg.DOScale(0.5f, _flyDuration);
		if(FCSoundClip.IsValid(_fuelUpSfx))
			AudioPlayer.instance.PlaySoundEffect(_fuelUpSfx);

		// The text floats up by _fuelTextFloatDis while fading; every tween uses _flyDuration, so
		// they end together, and the icon hides when its move completes.
		float	startY	= _fuelGainText.transform.localPosition.y;
		_fuelGainText.transform.DOLocalMoveY (startY + _fuelTextFloatDis, _flyDuration);
		_fuelGainText.DOFade(0f, _flyDuration);
		yield return _fuelIconImg.DOMove(_fuelMoveTarget.position, _flyDuration).OnComplete(()=>
			{
				_fuelIcon.gameObject.SetActive(false);
			}).WaitForCompletion();
	}

	IEnumerator AnimateMaxedHeroesCoins()
	{
		// N0 adds group separators and drops decimals, for example 12500 as "12,500" in an English
		// culture.
		_maxedHeroesCoinText.text = _maxedHeroesCoinRewards.ToString("N0");
		
		ToggleOpeningVfx(true);
		if(FCSoundClip.IsValid(_chestRewardSfx))
			AudioPlayer.instance.PlaySoundEffect(_chestRewardSfx);
		
		yield return new WaitForSeconds(_contentsAnimTime);
		
		_maxedHeroesBonusRoot.localScale = Vector3.zero;
		_maxedHeroesBonusRoot.position = _heroRoot.position;
		_maxedHeroesBonusRoot.gameObject.SetActive(true);
		_maxedHeroesBonusRoot.DOScale(Vector3.one, 0.5f);
		
		yield return RunSkippableTimer (_heroShowTime);
		
		// The coin image is swapped for the spew. Credits are added by CoinPileRoutine after the
		// travel time, while this coroutine returns at once, so the chest fade overlaps the coin
		// flight.
		_maxedHeroesCoinImg.gameObject.SetActive(false);
		CreditCoinsFromChest(_maxedHeroesCoinImg.position, _maxedHeroesCoinRewards); // This already updates in the credit pipeline, no need to have countup do it
		_maxedHeroesCoinText.transform.DOMoveY(_maxedHeroesCoinText.transform.position.y + 100f, _coinPileTravelTime);
		_maxedHeroesCoinText.DOFade(0, _coinPileTravelTime);
	}

	IEnumerator GiveRankUpRewards(HeroView hero, int id)
	{
		// Called before _gainedLevels is read.
		hero.EvaluateProgress();
		_rankUpCoinsImg.gameObject.SetActive(false);
		_rankUpFuelImg.gameObject.SetActive(false);
		_totalFuelFromRankUpText.gameObject.SetActive(false);

		// With a null or empty level list, nothing is shown and _showingReward stays false.
		if(hero._gainedLevels != null && hero._gainedLevels.Length > 0)
		{
			double coins = 0d;
			int fuel = 0;
			// Rewards are summed over every gained level; for example, levels rewarding 100 and
			// 150 coins give 250.
			for(int i = 0 ; i < hero._gainedLevels.Length ; i++)
			{
				// Coin and fuel rewards are looked up with CurrentSeason-1. DoSeasonComplete
				// indexes _seasonData with CurrentSeason-1 as well.
				double coinReward = _tuning.GetCoinRewardForLevel(_tuning.CurrentSeason-1, _tuning._tuningPerHero[id]._rarity, hero._gainedLevels[i]);
				coins += coinReward;

				FC.Debug.Log ("HeroCollectChestWindow:GiveRankUpRewards - View added " + coinReward + " credits for hero level up");

				int fuelReward = _tuning.GetFuelRewardForLevel(_tuning.CurrentSeason-1, _tuning._tuningPerHero[id]._rarity, hero._gainedLevels[i]);
				fuel += fuelReward;

				FC.Debug.Log ("HeroCollectChestWindow:GiveRankUpRewards - View Added " + fuelReward + " fuel for hero level up");
			}

			_showingReward = true;

			_levelUpRewardsRoot.localScale = Vector3.zero;
			_levelUpRewardsRoot.gameObject.SetActive(true);
			_levelUpRewardsRoot.DOScale(Vector3.one, 0.3f);
			// The total starts at zero for this hero, so after this call it equals coins and sets
			// the displayed text.
			UpdateTotalCoinsFromChest(coins);

			// The coin step runs only for a positive total; the spew credits the amount after
			// _coinPileTravelTime.
			if(_totalCoinsFromRankUp > 0)
			{
				_rankUpCoinsImg.gameObject.SetActive(true);
				Vector3 coinAmountOrigPos = _totalCoinsFromRankUpText.transform.localPosition ;
				_totalCoinsFromRankUpText.gameObject.SetActive(true);

				yield return RunSkippableTimer(_rewardShowTime);
				
				_rankUpCoinsImg.gameObject.SetActive(false);
				_totalCoinsFromRankUpText.transform.DOLocalMoveY(coinAmountOrigPos.y + 100f, _coinPileTravelTime);
				_totalCoinsFromRankUpText.DOFade(0, _coinPileTravelTime);

				CreditCoinsFromChest(_levelUpRewardsRoot.position, _totalCoinsFromRankUp);
				// After the flight the text is hidden and its alpha and position are restored for
				// the next hero.
				yield return new WaitForSeconds(_coinPileTravelTime);
				_totalCoinsFromRankUpText.gameObject.SetActive(false);
				_totalCoinsFromRankUpText.DOFade(1,0);
				_totalCoinsFromRankUpText.transform.localPosition = coinAmountOrigPos;
			}

			if(fuel > 0)
			{
				// The fuel step runs only when fuel is positive; icon and text pop from zero
				// scale, hold, then fly to the fuel meter.
				_totalFuelFromRankUpText.text = fuel.ToString();
				Vector3 origPos = _rankUpFuelImg.position;
				Vector3 fuelTextOrigPos = _totalFuelFromRankUpText.transform.localPosition ;
				_rankUpFuelImg.localScale = Vector3.zero;
				_totalFuelFromRankUpText.transform.localScale = Vector3.zero;
				_rankUpFuelImg.gameObject.SetActive(true);
				_totalFuelFromRankUpText.gameObject.SetActive(true);
				_rankUpFuelImg.DOScale(1.0f, 0.3f);
				_totalFuelFromRankUpText.transform.DOScale(1.0f, 0.3f);

				yield return RunSkippableTimer(_rewardShowTime);

				// Move fuel to the fuel meter - animates at same speed as others
				_rankUpFuelImg.DOScale(0.5f, _flyDuration);
				_totalFuelFromRankUpText.transform.DOLocalMoveY(fuelTextOrigPos.y + 100f, _flyDuration);
				_totalFuelFromRankUpText.DOFade(0, _flyDuration);
				if(FCSoundClip.IsValid(_fuelUpSfx))
					AudioPlayer.instance.PlaySoundEffect(_fuelUpSfx);
				// The OnComplete callback hides the icon and text and puts them back in place, so
				// the next hero can reuse them.
				yield return _rankUpFuelImg.DOMove(_fuelMoveTarget.position, _flyDuration).OnComplete(()=>
					{
						_rankUpFuelImg.gameObject.SetActive(false);
						_totalFuelFromRankUpText.gameObject.SetActive(false);
						_rankUpFuelImg.position = origPos;
						_totalFuelFromRankUpText.transform.localPosition = fuelTextOrigPos;
						_totalFuelFromRankUpText.DOFade(1,0);
					}).WaitForCompletion();
				
				// Save Fuel To Credit Balance
				_fuelText.AddCredits(fuel, false, false, CreditBalanceModel.Giver.Other, string.Empty, 0, _fuelCountUpTimeOverride);
			}

			// Cleared only after both steps finish, which releases ShowCor's wait.
			_showingReward = false;
			_levelUpRewardsRoot.gameObject.SetActive(false);
		}
	}

	IEnumerator DoSeasonComplete()
	{
		_seasonCompleteRoot.transform.localScale = Vector3.zero;
		_seasonCompleteRoot.gameObject.SetActive(true);

		// _seasonData is indexed with CurrentSeason-1, so CurrentSeason must be at least 1 and
		// within the array.
		_seasonCompleteReward.text = _tuning._seasonData[_tuning.CurrentSeason-1]._coinReward.ToString("N0");
		_seasonCompleteNumber.text = _tuning.CurrentSeason.ToString("N0");

		// A pop that overshoots to 1.02, settles to 0.99 and ends at 1, over about 0.33 seconds.
		Vector3 upSize = new Vector3(1.02f, 1.02f, 1);
		Vector3 downSize = new Vector3(0.99f, 0.99f, 1);

		yield return DOTween.Sequence()
							.Append(_seasonCompleteRoot.transform.DOScale(upSize, 0.15f)
												.SetEase(Ease.Linear))
							.Append(_seasonCompleteRoot.transform.DOScale(downSize, 0.10f)
												.SetEase(Ease.Linear))
							.Append(_seasonCompleteRoot.transform.DOScale(Vector3.one, 0.0833f)
												.SetEase(Ease.Linear))
							.WaitForCompletion();
		
		yield return new WaitForSeconds(_seasonCompleteSpewDelay);
		// Credits the season coin reward through the spew after _seasonCompleteSpewDelay.
		CreditCoinsFromChest(_seasonCompleteReward.transform.position, _tuning._seasonData[_tuning.CurrentSeason-1]._coinReward); // This already updates in the credit pipeline, no need to have countup do it
	}

	public void HideSeasonComplete()
	{
		// Fades the panel out and, only once the fade completes, deactivates it and starts Close.
		_seasonCompleteCg.DOFade(0, 0.2f).OnComplete(()=>
		{
			_seasonCompleteRoot.SetActive(false);
			Close();
		});
	}

	void UpdateTotalCoinsFromChest(double amount)
	{
		// Keeps a running sum and shows it with N0 formatting.
		_totalCoinsFromRankUp += amount;
		_totalCoinsFromRankUpText.text = _totalCoinsFromRankUp.ToString("N0");
	}

	void CollectLevelUpCoins()
	{
		// Same pop-in of the level-up rewards root as GiveRankUpRewards uses.
		_levelUpRewardsRoot.localScale = Vector3.zero;
		_levelUpRewardsRoot.gameObject.SetActive(true);
		_levelUpRewardsRoot.DOScale(Vector3.one, 0.3f);
	}

	void CreditCoinsFromChest(Vector3 origin, double amount, bool addsCredits = true)
	{
		// Coins always fly to the top bar's coin target; with addsCredits false the spew only
		// animates.
		StartCoroutine(CoinPileRoutine (amount, origin, LobbyTopBar.instance._creditBalance._coinTarget.position, addsCredits));
	}

	IEnumerator CoinPileRoutine(double amount, Vector3 origin, Vector3 target, bool addsCredits)
	{
		_coinPile = SpewManager.instance._pile;

		// z is zeroed before the target is set on the pile.
		target.z = 0;
		_coinPile.SetTarget(target);

		// The pile is a shared SpewManager object. Its wind and minimum explosion power are cached
		// before being overridden, and both values are put back once the coins have flown.
		_coinPileMainCache = _coinPile._windZone.windMain;
		// The wind and minimum explosion power of the shared pile are overridden for this spew and
		// restored below.
		_coinPile._windZone.windMain = _coinPileWindForce;

		_coinPileCoinAmountCache = _coinPile._explosionPower._min;
		_coinPile._explosionPower._min = _coinPileCoinAmount;

		if(FCSoundClip.IsValid(_coinPileSfx))
			AudioPlayer.instance.PlaySoundEffect(_coinPileSfx);
		// Explodes at origin using the sorting layer and order set on this window.
		_coinPile.Explode(0.0f, origin, _sortingLayer, _orderInLayer);

		yield return new WaitForSeconds(_coinPileTravelTime);

		_coinPile._windZone.windMain = _coinPileMainCache;
		_coinPile._explosionPower._min = _coinPileCoinAmountCache;

		if(addsCredits)
		{
			// The credit balance is updated only after the coins' travel time, so the count-up
			// follows the landing.
			CreditBalance.instanceTotalCredits.AddCredits(amount, false, false, CreditBalanceModel.Giver.Other, string.Empty, 0, _coinCountUpTime);
		}
	}

	void OnHeroLevelUp()
	{
		// Turning the VFX off then on restarts them for each gained level.
		ToggleLevelUpVfx(false);
		ToggleLevelUpVfx(true);
		if(FCSoundClip.IsValid(_levelUpSfx))
			AudioPlayer.instance.PlaySoundEffect(_levelUpSfx);
	}

	public void Close()
	{
		if(_isClosing == false)
		{
			// The callback runs before the exit animation starts.
			if(_onClose != null)
				_onClose();

			StartCoroutine(CloseCor());
			// Set right after starting the coroutine, so repeat calls, from HideSeasonComplete or
			// elsewhere, are ignored.
			_isClosing = true;
		}
	}

	IEnumerator CloseCor()
	{
		yield return AnimateUiOut();
		// _canClose is set before CloseButton so CanHide reports true when it runs.
		_canClose = true;
		CloseButton();
	}

	protected override bool CanHide()
	{
		return _canClose;
	}

	IEnumerator RunSkippableTimer(float maxTime)
	{
		// Resets _didSkip so each timer can be skipped once.
		_didSkip = false;
		_showTimer = 0;

		// Since SkipHero sets the timer to 60, any maxTime below 60 ends on the next frame; for
		// example, a 3-second hold skipped at 1 second stops at once.
		while(_showTimer < maxTime)
		{
			_showTimer += Time.deltaTime;
			yield return null;
		}
	}

	public event System.Action OnSkip;
	public void SkipHero()
	{
		// Only the first skip per timer moves the clock; later calls until the next timer only
		// raise OnSkip.
		if(_didSkip == false)
		{
			_showTimer = 60f; // 60 seconds
			_didSkip = true;
		}

		// OnSkip is raised on every call, whether or not the timer moved.
		if(OnSkip != null)
			OnSkip();
	}
	//---------------------------------------------------------------------------------------
	public void DebugForceLevel()
	{
		// Only sets the flag; it is cleared again in Awake.
		_debugForceLevel = true;
	}
}
