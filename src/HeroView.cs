/*
 * Displays one hero card: rarity-specific sprites, progress bar and effects, a hero image
 * downloaded for the current level, and the hero's level and experience progress. Init reads the
 * hero's saved state from the persisted data. InitForChestAnimation takes a model, and AddExpCor
 * later changes that model directly as experience is granted. AddExpCor animates the bar through
 * coroutines, calling itself again for each level gained and raising OnHeroLevelUp once per level.
 * OnSkip cancels that chain, and EvaluateProgress compares the model's level with the level cached
 * at the first AddExpCor call to fill _gainedLevels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HeroView : MonoBehaviour
{
    [Header("UI")]
    public Transform            _root;
    public RawImage             _heroImage;
    public TextBoxProxy         _levelText;
    public ProgressBarControl   _progressBar;
    public TextBoxProxy         _xpText;
    public TextBoxProxy         _maxLevelText;
    public CreditBalance        _xpCounter;
    public Color                _darkenedColor;
    public GameObject           _spinner;
    public TextBoxProxy         _rewardText;
    public TextBoxProxy         _levelUpRewardText;
    public Image[]              _levelBgImages;
    public Image                _progressBarFillImage;
    public Button               _heroInfoButton;

    public int                  _ambientVfxStartLevel;
    public Transform            _ambientVfxRoot;

    public Transform            _progressVfxRoot;

    [Header("Progress Bar")]
    public float                _level0FillTime;
    public float                _fillTime;

    [Header("Data")]
    public HeroCollectTuning _tuning;
    public HeroCollectPersistedData _pd;
    public WindowV2             _heroInfoWindow;
	
	private int                 _id;
	
    private HeroTuning          _heroTuning;
    private HeroModel           _model;

    private FCQuadSpriteDownload _heroImageDownload;

    public GameObject[]         _progBarByRarities;
    public Sprite[]             _levelBgByRarity;
    public Sprite[]             _fillTexByRarity;
    public GameObject[]         _progressVfxByRarity;
    public GameObject[]         _ambientVfxPrefabs;
    private GameObject          _progressVfxPrefab;

    private Transform           _progressVfxInstance;
    private Coroutine           _levelUpRoutine;

    private float _extraExp = 0f;
    private bool _skipped;

    public  bool _levelingUp { get; private set; }

    [HideInInspector]
    public int[] _gainedLevels;

    [HideInInspector]
    public float _showTime;

    private bool _cachedStartingLevel;
    private int _startingLevel;
    
    public event System.Action OnHeroLevelUp;

    void Awake()
    {
        _levelUpRewardText.gameObject.SetActive(false);
        // A child download component is reused if one exists; otherwise one is added to this
        // object and pointed at _heroImage.
        _heroImageDownload = GetComponentInChildren<FCQuadSpriteDownload>();

        if (_heroImageDownload == null)
        {
            _heroImageDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
            _heroImageDownload._image = _heroImage;
            _heroImageDownload._preserveAspectRatio = false;
        }
    }

    public void Init(int id)
    {
        _id = id;
        
        // The id must be present in _tuningPerHero, and the rarity it yields must be a valid index
        // into every per-rarity array used by SetHeroUiByRarity.
        _heroTuning = _tuning._tuningPerHero[id];
        HeroRarity rarity = _heroTuning._rarity;

        SetHeroUiByRarity(rarity);
        _rewardText.gameObject.SetActive(true);
        _rewardText.text = _tuning.GetTotalRewardForRarity(_heroTuning._rarity).ToString("N0");
        UpdateProgress(true);
        _heroInfoButton.interactable = true;
    }

    public void InitForChestAnimation(int id, HeroModel model)
    {
        _id = id;
        _heroTuning = _tuning._tuningPerHero[id];
        HeroRarity rarity = _heroTuning._rarity;

        SetHeroUiByRarity(rarity);

        _model = model;
        _rewardText.gameObject.SetActive(false);
        UpdateProgress(true, _model);
        
        // The max-level label reflects the supplied model. The xp counter is shown only when that
        // label is not active in the hierarchy, and that check also depends on whether the parents
        // are active.
        _maxLevelText.gameObject.SetActive(_tuning.IsHeroAtMaxLevel(model));
        _xpCounter    .gameObject.SetActive(!_maxLevelText.gameObject.activeInHierarchy);
        _heroInfoButton.interactable = false;

        // This instantiates the effect prefab chosen by SetHeroUiByRarity, so that call must come
        // first. AddExpCor activates this instance, so AddExpCor needs this initializer to have
        // run.
        _progressVfxInstance = _progressVfxPrefab.transform.InstantiateAsChild(_progressVfxRoot, true);
    }
	
	public void UpdateProgress(bool immediate)
    {
        // Passing no override model means this overload always reads the hero's state from the
        // persisted data.
        UpdateProgress(isMainWindow: immediate, overrideModel: null);
    }

    private void UpdateProgress(bool isMainWindow, HeroModel overrideModel)
    {
        HeroModel heroModel = overrideModel;
        
        // A missing owned-hero map, or a map without this id, falls back to a level-0 model with
        // zero experience.
        if (heroModel == null 
         && (_pd._ownedHeroes == null || !_pd._ownedHeroes.TryGetValue(_id, out heroModel)))
        {
            heroModel = new HeroModel(_id, 0f, 0);
        }
        
        int level = heroModel._level;
        Color color = Color.white;

        // An unowned level-0 hero shows the level-1 image darkened, while the level text still
        // shows the real level, 0.
        if (level < 1)
        { 
            level = 1;
            color = _darkenedColor;
        }

        GetHeroImage(level);
        _heroImage.color = color;

        _levelText.text = heroModel._level.ToString();

        SetUpAmbientHeroVfx(level);

        if (_tuning.IsHeroAtMaxLevel(heroModel))
        {
            _progressBar.SetValue(1f);
        }
        else
        {
            // The bar shows the fraction of the current level's requirement, e.g. 30 of 120
            // experience gives 0.25.
            float neededExp = _tuning.GetExpForLevelForHero(_heroTuning, heroModel._level);
            
            _progressBar.SetValue(heroModel._exp / neededExp);
        }

        if (isMainWindow)
        {
            _xpCounter    .gameObject.SetActive(false);
            _maxLevelText .gameObject.SetActive(_tuning.IsHeroAtMaxLevel(heroModel));
        }
    }

    private void CacheStartingLevel()
    {
        // Only the first call records the level, so the recursive AddExpCor calls during a
        // multi-level gain keep the level from before the gain.
        if (_cachedStartingLevel)
            return;
        
        _startingLevel = _model._level;
        _cachedStartingLevel = true;
    }
    
    private void SetupFillTime()
    {
        // A hero still at level 0 fills the bar using _level0FillTime instead of the normal fill
        // time.
        _progressBar._easeTime = _model._level > 0 ? _fillTime : _level0FillTime;
    }
    
    public void AddExpCor(float newExp)
    {
        // At max level this returns before anything changes, so _levelingUp keeps its previous
        // value.
        if (_tuning.IsHeroAtMaxLevel(_model))
            return;
        
        SetupFillTime();
        CacheStartingLevel();
        
        float totalExp = _model._exp + newExp;
        float neededExp = _tuning.GetExpForLevelForHero(_heroTuning, _model._level);

        _progressVfxInstance.gameObject.SetActive(true);
        _levelingUp = true;
        
        // The work runs inside a coroutine, even with zero delay, so that OnSkip's
        // StopAllCoroutines can cancel it.
        _levelUpRoutine = StartCoroutine(DelayedCallCor(() =>
        {
            // Example: exp 80, needed 100, newExp 50 gives total 130. The counter counts up 20,
            // the level rises by one, and 30 is carried into the next AddExpCor call after the bar
            // finishes easing.
            if (totalExp >= neededExp) // Level up!!
            { 
                _progressBar.SetValue(1f, false);
                
                float amountToLevelUp = neededExp - _model._exp;
                _model._exp = 0f;
                // The leftover is stored in a field so the nested callback can pass it on to the
                // next call.
                _extraExp = totalExp - neededExp;

                AddExpCredits(amountToLevelUp, _progressBar._easeTime);
                _model._level += 1;

                StartCoroutine(DelayedCallCor(() =>
                {
                    GetHeroImage(_model._level);
                    _heroImage.color = Color.white;

                    _levelText.text = _model._level.ToString();

                    OnHeroLevelUp?.Invoke();

                    // Reaching max level ends the chain; any leftover experience is not used, and
                    // _levelingUp is cleared.
                    if (_tuning.IsHeroAtMaxLevel(_model))
                    {
                        _progressBar.SetValue(1f);
                        _xpCounter    .gameObject.SetActive(false);
                        _maxLevelText .gameObject.SetActive(true);

                        _levelingUp = false;
                    }
                    else
                    {
                        _progressBar.SetValue(0f);
                        AddExpCor(_extraExp);
                    }

                }, _progressBar._easeTime));
            }
            else // Just add exp
            {  
                _progressBar.SetValue(totalExp / neededExp, _skipped);
                AddExpCredits(newExp, _progressBar._easeTime);

                // _levelingUp stays true for half a second beyond the bar's ease time, so callers
                // polling it wait for the animation to settle.
                StartCoroutine(DelayedCallCor(() =>
                {
                    _levelingUp = false;

                }, _progressBar._easeTime + 0.5f));
            }

            
        }, 0f));

    }

    public void EvaluateProgress()
    {
        // The refresh reads the persisted data, not _model.
        UpdateProgress(immediate: false);

        // Evaluate Gained levels
        int deltaLvl = _model._level - _startingLevel;

        if (deltaLvl > 0)
        {
            _gainedLevels = new int[deltaLvl];

            for (int lvlIndex = 0; lvlIndex < deltaLvl; lvlIndex++)
            {
                _gainedLevels[lvlIndex] = _startingLevel++;
            }
        }
    }

    IEnumerator DelayedCallCor(System.Action function, float delay)
    { 
        yield return new WaitForSeconds(delay);

        function?.Invoke();
    }

    /// <summary>
    /// Counts the xp counter up by amt over countUpTime, without coin sounds.
    /// </summary>
    void AddExpCredits(double amt, float countUpTime)
    {
        _xpCounter.OnReParent();
        _xpCounter.AddCredits(amt,
                              immediately          : false,
                              playCoinSounds       : false,
                              CreditBalanceModel.Giver.Other,
                              ""                   , 0d,
                              timeOverride         : countUpTime);
    }
	
	private void GetHeroImage(int level)
	{
	    // Without a DownloadManager instance the image is left as it is and no spinner is shown.
	    if (DownloadManager.instance == null)
	    {
            return;
	    }

        // The image stays hidden behind the spinner until the download component raises OnLoad;
        // the file name depends on the level.
        _heroImage.gameObject.SetActive(false);
        FCUtils.SafeSetStatus(_spinner, true);

        _heroImageDownload.OnLoad += () =>
        {
            FCUtils.SafeSetStatus(_spinner, false);
            _heroImage.gameObject.SetActive(true);
        };

        _heroImageDownload.DownloadAndReplaceInternalTextureCacheToDisk(_heroTuning.GetFullFileName(level), DownloadRequestSource.CollectibleCards);
	}

    private void SetHeroUiByRarity(HeroRarity rarity)
    {
        // The rarity's integer value indexes the background, fill and effect arrays. Only the
        // progress bar object at that same index stays active.
        for (int i = 0, max = _levelBgImages.Length; i < max; i++)
        { 
            _levelBgImages[i].sprite = _levelBgByRarity[(int)rarity];
        }

        for (int i = 0, max = _progBarByRarities.Length; i < max; i++)
        { 
            _progBarByRarities[i].SetActive(((int)rarity) == i);
        }

        _progressVfxPrefab = _progressVfxByRarity   [(int)rarity];
        _progressBarFillImage.sprite = _fillTexByRarity[(int)rarity];

        _maxLevelText.text = "MAX LEVEL";
    }

    private void SetUpAmbientHeroVfx(int level)
    {
        // Levels below the start level leave the current effect objects untouched.
        if (level < _ambientVfxStartLevel)
            return;
        
        // Example with start level 3 and four entries: level 3 picks index 0, level 5 picks 2, and
        // level 9 would give 6, so it is clamped to the last index, 3.
        int index        = level - _ambientVfxStartLevel;
        int lastVfxIndex = _ambientVfxPrefabs.Length - 1;

        index = index < _ambientVfxPrefabs.Length ? index : lastVfxIndex;

        for (int i = 0, max = _ambientVfxPrefabs.Length; i < max; i++)
        {
            _ambientVfxPrefabs[i].SetActive(i == index);
        }
    }

    public void OnSkip()
    { 
        // This cancels every pending delayed callback on this component, including unfinished
        // level-up steps. _skipped stays true, so later AddExpCor calls pass it to the progress
        // bar.
        StopAllCoroutines();
        _levelingUp = false;
        _skipped = true;
    }

    public void ShowHeroInfoWindow()
    {
        // The info window is force-shown and moved to this view's position plus the window's own
        // offset.
        WindowManager.instance.TryShowWindow(new WindowRequest(_heroInfoWindow.gameObject, "hero-info-window"
            , onCreated: (window) =>
            {
                var heroInfoWindow = window.GetComponent<HeroInfoWindow>();
                heroInfoWindow.Init(_id, _tuning, _pd);
                heroInfoWindow._contentsRoot.transform.position = transform.position + heroInfoWindow._posOffset;
            }),
            BusyBehaviour.ForceShow);
    }
}
