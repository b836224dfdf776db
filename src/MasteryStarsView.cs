/*
 * Shows a theme's mastery level as a row of star images with level sprites, either inside the slot
 * game or on a lobby card. In the game, Awake hooks the slot machine's load and the model's
 * new-star event. When the theme loads, the view draws the current state; after the big-win
 * sequence that follows a new star, it animates from what it last drew to the model's current
 * state and pops a message slider. The lobby-card version instead draws once the model's
 * data-loaded callback fires after SetUpLobbyCardPrefab. _currentLevel and _currentStars record
 * what is on screen.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MasteryStarsView : MonoBehaviour
{
    public static MasteryStarsView instance;

    /// <summary>
    /// True once persisted data exists, its mastery-stars-shown flag is still unset, and more than
    /// 600 seconds have accumulated in _timeInactive.
    /// </summary>
    public bool _canBeShownFirstTime
    {
        get
        {
            if (MasteryStarsModel._pd == null)
            {
                return false;
            }

            return !MasteryStarsModel._pd.masteryStarsShown && this._timeInactive > this._timeInactiveToShow;
        }
    }

    private float _timeInactive { get; set; }

    private float _timeInactiveToShow
    {
        get
        {
            return 10 * 60;    //  10 minutes in seconds.
        }
    }


    /// <summary>
    /// The slider hides itself this many seconds after PopStarGetInfoSlider; Update checks this
    /// against wall-clock time.
    /// </summary>
    private const float SECONDS_TO_SHOW_SLIDER = 15f;
    public Sprite[] _starsSpritePerLevel;
    public Sprite[] _boxSpritePerLevel;
    public Image[] _starImages;
    public Image _boxImage;
    public GameObject[] _starGetVfx;

    public Transform _starGetSlider;
    public TMPro.TextMeshProUGUI _starGetSliderText;

    public float _delayBetweenStarAnimations;
    public float _starAnimTime;

    /// <summary>
    /// Picks the mode. Lobby cards skip the slot-machine hooks in Awake and show a just-completed
    /// level as full.
    /// </summary>
    public bool _isLobbyCardVersion;

    public GameObject _uiRoot;

    /// <summary>
    /// Set by the model's new-star event and consumed when the big-win sequence ends, so the star
    /// animation waits until that sequence has played.
    /// </summary>
    private bool _gotNewStar;
    private string _themeId;
    private int _currentLevel;
    private int _currentStars;

    private System.DateTime _timeSliderWasShown;
    private bool _sliderActive;

    void Awake()
    {
        instance = this;

        // Stays hidden until a theme has been set up, since stars can't be drawn without one.
        _uiRoot.SetActive(false);

        if (!_isLobbyCardVersion)
        {
            SlotMachine.instance.OnLoad += OnSlotMachineLoaded;

            // If the theme loaded before this view woke, OnLoad has already fired, so the setup is
            // run directly.
            if (SlotMachine.instance._themeLoaded)
            {
                OnSlotMachineLoaded(SlotMachine.instance._themeConfig);
            }

            MasteryStarsModel._onNewStar += OnNewStar;
        }
    }

    private void Update()
    {
        // System.DateTime counts real time, so the slider's lifetime is unaffected by the game's
        // time scale.
        if (_sliderActive && _timeSliderWasShown.AddSeconds(SECONDS_TO_SHOW_SLIDER) < System.DateTime.Now)
        {
            HideSlider();
        }

        // Time accumulates every frame only while the shown flag is unset; it feeds
        // _canBeShownFirstTime.
        if (MasteryStarsModel._pd != null && !MasteryStarsModel._pd.masteryStarsShown) _timeInactive += Time.deltaTime;
    }

    private void OnNewStar()
    {
        _gotNewStar = true;
    }

    private void OnMasterStarsDataLoaded()
    {
        SetUpMasterStarsPrefab();
    }

    void OnDestroy()
    {
        MasteryStarsModel._onNewStar -= OnNewStar;

        var slot = SlotMachine.instance;

        // SlotMachine.instance is null-checked so teardown doesn't touch a missing slot machine.
        if (slot != null)
            slot.OnLoad -= OnSlotMachineLoaded;

        if (_isLobbyCardVersion)
            MasteryStarsModel.RemoveOnMasterStarsDataLoadedCallback(OnMasterStarsDataLoaded);
    }

    void OnSlotMachineLoaded(SlotMachineThemeConfig themeConfig)
    {
        var themeId = themeConfig._id;
        SetUpInGameMasterStarsPrefab(themeId);
    }

    private void onBigWinSequenceDone()
    {
        if (_gotNewStar)
        {
            // Coroutines can't run on an inactive object, so the animation is skipped then. The
            // flag is cleared either way, so a later sequence end doesn't replay it.
            if (gameObject.activeInHierarchy)
            {
                var level = MasteryStarsModel.GetLevelForTheme(_themeId);
                var stars = MasteryStarsModel.GetStarsInLevelForTheme(_themeId);

                StartCoroutine(IncreaseStarsAnimation(level, stars));

                PopStarGetInfoSlider(level, stars);
            }
            _gotNewStar = false;
        }
    }

    /// <summary>
    /// Removes both slot-machine handlers, itself included, so the next
    /// SetUpInGameMasterStarsPrefab adds them fresh.
    /// </summary>
    void OnSlotMachineDisable()
    {
        SlotMachine.instance.onBigWinSequenceDone -= onBigWinSequenceDone;
        SlotMachine.instance.OnBeforeDisable -= OnSlotMachineDisable;
    }

    public void OpenMasterStarsWindow()
    {
        UiManager.instance.ShowMasterStarsScreen();
    }

    public void SetThemeId(string id)
    {
        _themeId = id;
    }

    public void SetUpLobbyCardPrefab(string themeId)
    {
        SetThemeId(themeId);
        MasteryStarsModel.AddOnMasterStarsDataLoadedCallback(OnMasterStarsDataLoaded);
    }

    private void SetUpInGameMasterStarsPrefab(string themeId)
    {
        SetThemeId(themeId);
        SetUpMasterStarsPrefab();

        SlotMachine.instance.onBigWinSequenceDone += onBigWinSequenceDone;
        SlotMachine.instance.OnBeforeDisable += OnSlotMachineDisable;
    }

    private void SetUpMasterStarsPrefab()
    {
        _uiRoot.SetActive(true);
        var level = MasteryStarsModel.GetLevelForTheme(_themeId);
        var stars = MasteryStarsModel.GetStarsInLevelForTheme(_themeId);

        // A lobby card whose theme just entered a new level with no stars shows the previous level
        // fully starred instead. Example: level 2 with 0 stars is drawn as level 1 with 3 stars.
        if (_isLobbyCardVersion == true && stars == 0 && level > 0)
        {
            level--;
            stars = 3;
        }

        ChangeSpritesForLevel(level);

        // Images beyond the star count are hidden, so one call fully resets the row.
        for (int i = 0, iMax = _starImages.Length; i < iMax; i++)
        {
            if (i < stars)
            {
                _starImages[i].gameObject.SetActive(true);
            }
            else
            {
                _starImages[i].gameObject.SetActive(false);
            }
        }

        // Recorded as the on-screen state that IncreaseStarsAnimation starts from.
        _currentLevel = level;
        _currentStars = stars;
    }

    private void PopStarGetInfoSlider(int level, int stars)
    {
        _starGetSlider.gameObject.SetActive(true);
        _starGetSlider.localScale = Vector3.one;

        // Kills any running 'slider' tween, including a HideSlider shrink whose completion would
        // deactivate the slider just shown. The new tween then grows the slider from 0.01 to full
        // scale over 0.3 s.
        DG.Tweening.DOTween.Kill("slider", false);
        _starGetSlider.DOScale(0.01f, 0.3f).From().SetId("slider");

        // Zero stars means the win just moved the theme into a new level, so the previous level is
        // announced as completed. At the final level with every star, the current level is
        // announced instead. Otherwise the message is the level name plus, for example, ' Star 2
        // Unlocked!'.
        if (stars == 0 || MasteryStarsModel.IsMaxLevelAndStars(_themeId))
        {
            string newLevelName = MasteryStarsModel.IsMaxLevelAndStars(_themeId) ? MasteryStarsModel.GetLevelName(level) : MasteryStarsModel.GetLevelName(level - 1);
            _starGetSliderText.text = newLevelName + " Mastery Completed!";
        }
        else
        {
            _starGetSliderText.text = MasteryStarsModel.GetLevelName(level) + " Star " + stars + " Unlocked!";
        }

        _timeSliderWasShown = System.DateTime.Now;
        _sliderActive = true;
    }

    public void HideSlider()
    {
        // Shrinks over 0.3 s, and only then deactivates the slider and restores its scale. The
        // 'slider' id lets a new pop cancel this before it completes.
        _starGetSlider.DOScale(0.01f, 0.3f).OnComplete(
            () =>
            {
                _starGetSlider.gameObject.SetActive(false);
                _starGetSlider.localScale = Vector3.one;
            }).SetId("slider");

        _sliderActive = false;
    }

    /// <summary>
    /// For each level crossed, fills the remaining stars of the drawn level, taking the image count
    /// as the stars per level. It then clears the row, switches to the next level's sprites, and
    /// finally adds stars up to the target. Example with 3 images, going from level 0 with 2 stars
    /// to level 1 with 1 star: it animates star 2, clears, switches to level 1 sprites and animates
    /// star 0.
    /// </summary>
    private IEnumerator IncreaseStarsAnimation(int level, int stars)
    {
        if (level > _currentLevel)
        {
            for (int i = 0; i < level - _currentLevel; i++)
            {
                for (int j = _currentStars, jMax = _starImages.Length; j < jMax; j++)
                {
                    AnimateStarIn(j);

                    yield return new WaitForSeconds(_delayBetweenStarAnimations);
                }

                yield return new WaitForSeconds(_delayBetweenStarAnimations);
                ClearStars();
                ChangeSpritesForLevel(_currentLevel + i + 1);

                yield return new WaitForSeconds(_delayBetweenStarAnimations);

                _currentStars = 0;
            }
        }

        for (int i = _currentStars; i < stars; i++)
        {
            AnimateStarIn(i);
            yield return new WaitForSeconds(_delayBetweenStarAnimations);
        }

        _currentLevel = level;
        _currentStars = stars;
    }

    private void AnimateStarIn(int index)
    {
        // The effect is turned off first so that activating it when the pop-in finishes restarts
        // it. Effects are optional per index, so a short array or empty slots are tolerated.
        if (index < _starGetVfx.Length && _starGetVfx[index] != null)
        {
            _starGetVfx[index].SetActive(false);
        }

        _starImages[index].gameObject.SetActive(true);


        // The star scales up from zero with a cubic ease-in, and its effect turns on when the
        // scaling completes.
        _starImages[index].rectTransform.DOScale(0, _starAnimTime).From().SetEase(Ease.InCubic).OnComplete(
            () =>
            {
                if (index < _starGetVfx.Length && _starGetVfx[index] != null)
                {
                    _starGetVfx[index].SetActive(true);
                }
            });
    }

    private void ClearStars()
    {
        for (int i = 0, iMax = _starImages.Length; i < iMax; i++)
        {
            _starImages[i].gameObject.SetActive(false);
        }
    }

    private void ChangeSpritesForLevel(int level)
    {
        var levelSprite = _starsSpritePerLevel[level];

        for (int i = 0, iMax = _starImages.Length; i < iMax; i++)
        {
            _starImages[i].sprite = levelSprite;
        }

        // Box sprites are optional; with none assigned, only the star sprites change.
        if (_boxSpritePerLevel != null && _boxSpritePerLevel.Length > 0)
        {
            _boxImage.sprite = _boxSpritePerLevel[level];
        }
    }
}
