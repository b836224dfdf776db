/*
 * Presents a multi-level pick bonus whose outcome is fully computed up front by MultiStagePickGame
 * in Awake; the view only replays it. Start runs the splash and transition, then activates the
 * first PickGameLevel with OnPickClick as its click handler. Each click takes the next PickInfo
 * from the model's flat _pickPrizes list and updates the running win. A pick flagged
 * _finalLevelPick reveals the unpicked items, then either shows the advance screen (earlier
 * levels, leading to EndCurrentLevel and MoveToNextAreaCor) or PrizePresentation (last level).
 * _pickLevel indexes both the scene's _pickLevels and the model's per-level data.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiStagePickGameView : MiniGameBase
{

    /// <summary>
    /// Set in Awake, so it refers to whichever instance woke most recently.
    /// </summary>
    public static MultiStagePickGameView _instance;

    //The data used to choose prizes
    [Multiline]
    public string _prizeListTuningData;

    //Determines how many picks appear per level
    [Multiline]
    public string _prizePerLevelTuningData;

    //Determines the weighting of prizes for the final level
    public string _finalLevelWeights;


    /// <summary>
    /// Local position given to the splash after it is reparented under the reels holder.
    /// </summary>
    public Vector3 _splashScreenPositon = new Vector3(0, 50f, 0);

    [Header("Transition")]
    public GameObject _splashScreenRoot;    
    public FCSoundClip _bonusTriggerSfx;
    public DOTweenAnimation[] _splashScreenAnimation;    
    public float _fadetime = 0.75f;
    public DOTweenAnimation _fadeImage;
    public RectTransform _root;
    /// <summary>
    /// Starts true and is cleared only by RemoveMinigameDialog; StartGameCor waits on it only when
    /// _waitForInput is set.
    /// </summary>
    private bool _showingDialog = true;
    public FCSoundClip _advanceSound;
    public bool _waitForInput;

    [Header("Level Final Reveal")]
    public float _collectAllRevealDelay = 1f;
    public float _nonWinRevealDelay = 2f;
    public float _advanceScreenOffsetY = -60f;
    public List<DOTweenAnimation> _advanceTweens = new List<DOTweenAnimation>();
     
    //The time to rollup the multiplier VFX
    public float _2xCountUpTime = 2f;
    public float _3xCountUpTime = 3f;
    public float _5xCountUpTime = 5f;

    private CustomSpineBackground _customBGAnim;
    private CustomFreeSpinsTransitionAnimation _freeSpinsTransition;

    
    public GameObject _advanceScreen;
    public DOTweenAnimation _finalPick;
    public GameObject _advanceImage;
    public RectTransform _tapToImage;
    /// <summary>
    /// Blocks PicksEnabled while a level is being left; StartNextLevel clears it.
    /// </summary>
    public bool _advancingStage = false;
    /// <summary>
    /// Set by the final pick of a level so further clicks on that level are ignored until
    /// StartNextLevel resets it.
    /// </summary>
    public bool _collectedLastPrizeInStage = false;    

    public int _coinFoutainOrderInLayer = 0;
    /// <summary>
    /// True when a non-final level ended on a COLLECT_ALL pick; passed to ShowUnPickedItems to
    /// choose how the rest are revealed.
    /// </summary>
    private bool _collectAllPrizes = false;

    [Header("Pick")]
    public List<FCSoundClip> _pickSounds = new List<FCSoundClip>();
    //The pick info of the last pick that was selected;
    public MultiStagePickGame.PickInfo _currentPick = new MultiStagePickGame.PickInfo();

    //The last used pick location for setting the location of a particle explostion
    public Vector3 _lastPickPosition = Vector3.zero;

    /// <summary>
    /// Inputs to CreditCountUpTime: base seconds per bet of prize, clamped between the minimum and
    /// maximum.
    /// </summary>
    public float _creditRollupBaseTime = 0.7f;
    public float _creditRollupTimeMinimum = 0.5f;
    public float _creditRoolupTimeMax = 2f;

    [Header("Multiplier Display")]
    //The UI elements which wrap the multiplier display
    public GameObject _multiplerDisplay;
    public Transform _currentWinFinalPos;
    public GameObject _multiplierText;

    //Where the multiplier will rest after the animation completes
    public Vector3 _multiplierFinalPositon;
    public CreditBalance _finalWinText;
    public Button _multiplierCollectButton;
    public FCSoundClip _finalWinMusic;

    //The transition prefab for the prizes increased animation
    [Header("Prizes Incresed")]
    public GameObject _prizesIncreasedRoot;
    public FCSoundClip _prizesIncreasedSfx;
    public float _prizesIncreasedDisplayTime = 1f;

    private bool _playingPickAnim = false;
    /// <summary>
    /// Running win built in click order; a multiplier scales everything won so far, as the model's
    /// level totals assume.
    /// </summary>
    private double _currentWinAmount = 0;
    private int _pickSoundIndex = 0;
    /// <summary>
    /// Index into the model's single _pickPrizes list, which holds every level's picks in level
    /// order, so it is never reset between levels.
    /// </summary>
    private int _pickCount = 0;

    [Header("CoinPile")]
    public Transform _coinPileTarget;
    public CoinPileController _coinPile;
    public bool FinalLevel { get { return _pickLevel == _pickLevels.Count - 1; } }
    public bool PicksEnabled { get { return !_advancingStage && !_endingGame && !_playingPickAnim; } }

    public List<PickGameLevel> _pickLevels;
    private int _pickLevel;
    private MultiStagePickGame _model;
    private CollectionBonus _collectionModel;    

    /// <summary>
    /// Scales the base time by the prize in bets and clamps it: with base 0.7, a prize of 2 bets
    /// gives 1.4 s, 0.5 bets gives 0.35 raised to 0.5, and 10 bets gives 7 lowered to 2.
    /// </summary>
    public float CreditCountUpTime(double prizeAmount)
    {
        return Mathf.Clamp((float)(_creditRollupBaseTime * (prizeAmount / _collectionModel._bonusCredits)), _creditRollupTimeMinimum, _creditRoolupTimeMax);
    }

    protected override void Awake()
    {
        // The constructor parses the tuning and regenerates results until the total reaches at
        // least 20 times the bonus bet, so the outcome exists before Start reads it.
        _model = new MultiStagePickGame(Brain.instance, _prizeListTuningData, _prizePerLevelTuningData, _finalLevelWeights);

        _freeSpinsTransition = SlotMachine.instance.GetMechanicsView<CustomFreeSpinsTransitionAnimation>();
        _collectionModel = SlotMachine.instance._model.GetCustomMechanics<CollectionBonus>();

        _fadeImage.duration = _fadetime;
        _instance = this;
        // _instance is assigned before the base Awake runs.
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        _pickLevel = 0;
        // The whole bonus total is known before any pick is made.
        _totalWinnings = _model._totalWin;

        _coinPile = SpewManager.instance._pile;
        _coinPile.SetTarget(_coinPileTarget.position);
        StartCoroutine(StartGameCor());
        _minigameBetSize = _collectionModel._bonusCredits;
    }

    public IEnumerator StartGameCor()
    {
        // The splash is parented under the reels holder and copies its scale so it sits over the
        // reels.
        _splashScreenRoot.transform.parent = SlotMachine.instance._reelsHolder;
        _splashScreenRoot.transform.localPosition = _splashScreenPositon;
        _splashScreenRoot.transform.localScale = _splashScreenRoot.transform.parent.localScale;
        for(int i = 0; i < _splashScreenAnimation.Length; i++)
        {
            _splashScreenAnimation[i].DOPlay();
        }
        _showingDialog = true;
        AudioPlayer.instance.PlaySoundEffect(_bonusTriggerSfx);
        yield return new WaitForSeconds(1f);
        // RemoveMinigameDialog clears this flag, so the game waits for the player when input is
        // required; it is set before the first second, so a dismissal in that second counts.
        if (_waitForInput)
        {
            while (_showingDialog)
            {
                yield return null;
            }
        }

        _customBGAnim = SlotMachine.instance.GetMechanicsView<CustomSpineBackgroundWrapper>()._bg;
        // Yielding the transition coroutine waits for it to finish before the splash is destroyed.
        yield return _freeSpinsTransition.TransitionToMiniGame();
        Destroy(_splashScreenRoot.gameObject);
        _customBGAnim.PlayBonusInTransition();
        yield return new WaitForSeconds(_fadetime);

        _root.gameObject.SetActive(true);
        // The level is set up during the fade, and picks are enabled only after a second fade
        // period.
        StartNextLevel();
        yield return new WaitForSeconds(_fadetime);
        _pickLevels[_pickLevel].EnablePicks(true);
    }

    public void RemoveMinigameDialog()
    {
        _showingDialog = false;
    }

    /// <summary>
    /// Clears both per-level flags so OnPickClick and PicksEnabled accept input on the new level.
    /// </summary>
    private void StartNextLevel()
    {
        _pickLevels[_pickLevel].gameObject.SetActive(true);
        _pickLevels[_pickLevel].InitLevel(OnPickClick);
        _advancingStage = false;
        _collectedLastPrizeInStage = false;
    }

    public void EndCurrentLevel()
    {  
        // Disabled first so repeated taps on the advance screen cannot start a second transition.
        _advanceScreen.GetComponent<Button>().interactable = false;
        if(_pickLevel < _pickLevels.Count - 1)
        {
            _advancingStage = true;
            StartCoroutine(MoveToNextAreaCor());
            // Restarts the pick sound sequence for the next level.
            _pickSoundIndex = 0;
        }
        else
        {
            EndPickGame();
        }
    }

    //Handles the transition to the next screen after the player selects a level advance prize
    const float _levelMoveTime = 1f;
    /// <summary>
    /// Leaves the current level: reverses the advance tweens, fades the advance image, hides the
    /// old level behind the fade, enters the next one, then shows the final-pick or
    /// prizes-increased banner before enabling picks.
    /// </summary>
    private IEnumerator MoveToNextAreaCor()
    {   
        for (int i = 0; i < _advanceTweens.Count; i++)
        {
            _advanceTweens[i].DOPlayBackwards();
        }

        Image advImg = _advanceImage.GetComponent<Image>();
        advImg.CrossFadeAlpha(0, 0.1f, false);
        yield return new WaitForSeconds(0.1f);

        // The tap prompt was parented under _advanceImage in ShowAllPrizes, so it is moved back
        // before that image is destroyed and would take the prompt with it.
        _tapToImage.SetParent(_advanceScreen.transform);
        Destroy(_advanceImage);

        _pickLevels[_pickLevel].PlayOutroAnimation();
        yield return new WaitForSeconds(_levelMoveTime);
        // Rewinding first makes the fade replay from its start on every level change.
        _fadeImage.DORewind();
        _fadeImage.DOPlay();
        yield return new WaitForSeconds(_fadetime);

        _advanceScreen.SetActive(false);
        _pickLevels[_pickLevel].gameObject.SetActive(false);

        // Incremented only after the old level is hidden; StartNextLevel and FinalLevel below use
        // the new index.
        _pickLevel++;
        StartNextLevel();
        
        yield return new WaitForSeconds(_fadetime);

        //Show increased prizes ani
        if (FinalLevel)
        {
            _finalPick.gameObject.SetActive(true);
            yield return new WaitForSeconds(_finalPick.duration);
            _finalPick.DOPlayBackwards();
            yield return new WaitForSeconds(_finalPick.duration);
        }
        else
        {
            _prizesIncreasedRoot.SetActive(true);

            if(FCSoundClip.IsValid(_prizesIncreasedSfx))
                AudioPlayer.instance.PlaySoundEffect(_prizesIncreasedSfx);

            _pickLevels[_pickLevel].PlayPrizeIncreaseVfx();
            yield return new WaitForSeconds(_prizesIncreasedDisplayTime);

            _prizesIncreasedRoot.GetComponentInChildren<DOTweenAnimation>().DOPlayBackwards();
            yield return new WaitForSeconds(0.1f);
            _prizesIncreasedRoot.SetActive(false);
        }        

        // Picks on the new level open only after its banner has played out.
        _pickLevels[_pickLevel].EnablePicks(true);
    }

    private IEnumerator StartNextLevelCor()
    {
        _pickLevels[_pickLevel].gameObject.SetActive(true);
        _pickLevels[_pickLevel].InitLevel(OnPickClick);
        if (_pickLevel != 0)
        {
            _pickLevels[_pickLevel].PlayIntroAnimation();
        }

        yield return new WaitForSeconds(_fadetime);
        _advancingStage = false;
    }

    private void EndPickGame()
    {
        StartCoroutine(PrizePresentation());
    }

    /// <summary>
    /// Runs once the last level's unpicked items are shown: a multiplier last pick gets the
    /// multiplier presentation and a collect button, any other pick waits for the credit rollup and
    /// completes the game.
    /// </summary>
    public IEnumerator PrizePresentation()
    {
        _pickLevels[_pickLevel].EnablePicks(false);

        yield return new WaitForSeconds(1.5f);

        if (_currentPick._prizeType == MultiStagePickGame.PrizeType.MULTIPLIER)
        {
            _showCongratsDialog = false;            
            // Casting truncates the multiplier to a whole number for the switch below.
            int multAmount = (int)_currentPick._prize;
            _multiplerDisplay.SetActive(true);

            float countUpTime = 0;

            switch(multAmount)
            {
                case 2:
                    countUpTime = _2xCountUpTime;
                    break;
                case 3:
                    countUpTime = _3xCountUpTime;
                    break;
                case 5:
                    countUpTime = _5xCountUpTime;
                    break;
            }
            yield return MultiplierPresentation(countUpTime);
            yield return new WaitForSeconds(2.0f);
            // The collect button becomes usable only after the presentation and a further two
            // seconds.
            _multiplierCollectButton.interactable = true;
        }
        else
        {
            _showCongratsDialog = true;
            // Completion waits until the total credit display has finished rolling up.
            while (_totalCoinsCreditBalance._pendingCredits > 0)
            {
                yield return null;
            }
            PickGameComplete();
        }
    }

    /// <summary>
    /// Stops the big-win coins, then starts the end-game and transition-out coroutines alongside
    /// the idle background.
    /// </summary>
    public void PickGameComplete()
    {
        _bigWin.StopCoins();
        StartCoroutine(EndGame());
        _customBGAnim.PlayIdle();
        StartCoroutine(_freeSpinsTransition.TransitionFromMiniGame());
    }

    /// <summary>
    /// Moves the multiplier text and the win display into place one second apart, starts the coin
    /// fountain and music, rolls up the final win, then explodes the coin pile two seconds later.
    /// </summary>
    private IEnumerator MultiplierPresentation(float countUpTime)
    {
        GenericBigWinSounds bigWinSounds = SlotMachine.instance.GetMechanicsView<GenericBigWinSounds>();
        if (bigWinSounds != null)
        {
            bigWinSounds.PlayBigWinSound(_currentWinAmount);
        }

        //Reparent the multiplier and set it's sorting order

        _multiplierText.transform.parent = _multiplerDisplay.transform;
        // Raises the reparented multiplier above the rest of the pick screen.
        _multiplierText.GetComponent<Canvas>().sortingOrder = 30;

        MoveImage(_multiplierText.GetComponent<RectTransform>(), _multiplierFinalPositon, 1f);

        //Reparent the current win display
        yield return new WaitForSeconds(1f);

        _totalCoinsCreditBalance.transform.parent = _currentWinFinalPos;
        MoveImage(_totalCoinsCreditBalance.GetComponent<RectTransform>(), Vector3.zero, 1f);
        yield return new WaitForSeconds(1f);

        //Start BigWin Coins
        _bigWin.StartCoins(inBonusGame: true, _multiplierCollectButton.transform.position, new BigWinTextTitle(), 0, _coinFountainSortingLayer, _coinFoutainOrderInLayer);
        if(FCSoundClip.IsValid(_finalWinMusic))
            AudioPlayer.instance.PlaySoundEffect(_finalWinMusic);

        // _currentWinAmount already includes the multiplier applied in OnPickClick; countUpTime
        // comes from the switch in PrizePresentation.
        _finalWinText.AddCredits(_currentWinAmount, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, countUpTime);

        yield return new WaitForSeconds(2.0f);
        _coinPile.Explode(1, _finalWinText.transform.position, "Minigame");
    }

    //Used to tween the final credit placement
    private void MoveImage(RectTransform t, Vector3 finalPositon, float animTime)
    {
        // Tweens localPosition, so the target is in the parent's space; the call does not wait for
        // the tween.
        DOTween.To(() => {
            return t.localPosition;
        },
            pos => {
                t.localPosition = pos;
            }, finalPositon, animTime);
    }

    /// <summary>
    /// Replays the next precomputed pick; which button was clicked does not change the prize.
    /// </summary>
    public void OnPickClick()
    {
        //Make sure we aren't clicked more multiple times for the same pick
        if (_collectedLastPrizeInStage)
            return;

        _currentPick = _model._pickPrizes[_pickCount];

        //Determine what type of prize was chosen
        if (_currentPick._prizeType == MultiStagePickGame.PrizeType.MULTIPLIER)
        {
            _currentWinAmount *= _currentPick._prize;
        }
        else
        {
            _currentWinAmount += _currentPick._prize;
        }

        // The win above already includes the collect-all total; only afterwards is _prize swapped
        // for the collect-all pick's own amount, which the model stored for display.
        if (_currentPick._prizeType == MultiStagePickGame.PrizeType.COLLECT_ALL)
        {
            _currentPick._prize = _model.GetCollectAllPrizeAmount(_pickLevel);
        }

        _pickCount++;
        PlayPickSound();
        _pickSoundIndex++;
        StartCoroutine(PlayPickAnim());          

        // The level's last pick locks further picks and starts the reveal; on earlier levels
        // _advancingStage also blocks PicksEnabled until the next level starts.
        if (_currentPick._finalLevelPick)
        {
            _collectedLastPrizeInStage = true;
            _pickLevels[_pickLevel].EnablePicks(false);
            StartCoroutine(ShowAllPrizes());
            if (!FinalLevel)
            {
                _collectAllPrizes = _currentPick._prizeType == MultiStagePickGame.PrizeType.COLLECT_ALL;
                _advancingStage = true;
            }
            else
            {
                _collectAllPrizes = false;
            }           
        }   
    }

    //Keeps track of the last pick sound played and plays the next one
    public void PlayPickSound()
    {
        // Clamps to the last clip so extra picks keep repeating it.
        if (_pickSoundIndex >= _pickSounds.Count)
        {
            _pickSoundIndex = _pickSounds.Count - 1;
        }
        AudioPlayer.instance.PlaySoundEffect(_pickSounds[_pickSoundIndex]);
        _pickSoundIndex++;
    }

    /// <summary>
    /// Waits a second, reveals the level's unpicked prizes, waits for the credit rollup, then
    /// either builds the advance screen or ends the game on the last level.
    /// </summary>
    private IEnumerator ShowAllPrizes()
    {
        yield return new WaitForSeconds(1.0f);
        yield return _pickLevels[_pickLevel].ShowUnPickedItems(_collectAllPrizes, _model.GetUnpickedPrizes(_pickLevel));

        while (_totalCoinsCreditBalance._pendingCredits > 0)
        {
            yield return null;
        }

        if(!FinalLevel)
        {           
            _advanceScreen.GetComponent<Button>().interactable = false;
            _advanceScreen.SetActive(true);

            AudioPlayer.instance.PlaySoundEffect(_advanceSound);

            //Evenly shrink the image and background screen
            RectTransform rect = _advanceScreen.GetComponent<RectTransform>();
            // The advance screen starts at the image's world position and tweens to its offset
            // while the image scales to one, so both move together.
            rect.position = _advanceImage.transform.position;
            _advanceImage.transform.SetParent(_advanceScreen.transform);            

            DOTween.To(() => {
                return rect.localPosition;
            },
                pos => {
                    rect.localPosition = pos;
                }, new Vector3(0, _advanceScreenOffsetY), 1f);

            RectTransform imgRect = _advanceImage.GetComponent<RectTransform>();
            DOTween.To(() => {
                return imgRect.localScale;
            },
                scale => {
                    imgRect.localScale = scale;
                }, Vector3.one, 1f);

            yield return new WaitForSeconds(1f);
            // The tap prompt joins the image only after the one-second tweens finish.
            _tapToImage.SetParent(_advanceImage.transform);
            _tapToImage.anchoredPosition = Vector3.zero;
            _tapToImage.localScale = Vector3.one;
            
            for(int i = 0; i < _advanceTweens.Count; i++)
            {
                _advanceTweens[i].DORestart();
            }
            // The button is enabled only once the screen is fully set up, so EndCurrentLevel
            // cannot run early.
            _advanceScreen.GetComponent<Button>().interactable = true;
        }
        else
        {
            EndPickGame();
        }
    }

    /// <summary>
    /// Briefly makes PicksEnabled false so one pick animation cannot overlap the next click.
    /// </summary>
    private IEnumerator PlayPickAnim()
    {        
        _playingPickAnim = true;
        yield return new WaitForSeconds(0.25f);
        _playingPickAnim = false;
    }
}
