/*
 * Fills a full-screen window with the current theme's mastery details: theme name, current level
 * name, the last completed level, the current level's star thresholds and the best win. Start sets
 * this static content before handing over to the base window. AfterShow pops in the earned stars
 * one after another, each followed by its effect, and Hide kills those tweens.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MasteryStarsWindow : FullScreenWindow
{
    private const string LEVEL_NAME_STRING = "%LEVEL%";
    private const string STAR_TWEEN_ID = "star tweens";

    public TextMeshProUGUI _themeNameText;
    public TextMeshProUGUI _masterLevelText;
    public TextMeshProUGUI _masterLevelCompletedText;
    public Image[] _starImages;
    public GameObject[] _vfxPerStar;
    public TextMeshProUGUI[] _winAmountTexts;
    public GameObject _noWinYetText;
    public GameObject _winRecordTexts;
    public float _delayBetweenAnimations;
    public float _animTime;
    public Sprite[] _starsSpritePerLevel;
    public Color[] _textColorForLevel;
    public TMP_SpriteAsset[] _spriteAssetsPerLevel;
    public TextMeshProUGUI _winRecordText;

    private string _theme;
    private int _masteryStarsLevel;

    public override void Start()
    {
        _theme = SlotMachine.instance._themeId;
        _masteryStarsLevel = MasteryStarsModel.GetLevelForTheme(_theme);

        _themeNameText.text = SlotMachine.instance._themeConfig._name;
        // The placeholder is replaced within the text authored on the component, so that text must
        // contain '%LEVEL%' for the name to appear.
        _masterLevelText.text = _masterLevelText.text.Replace(LEVEL_NAME_STRING, MasteryStarsModel.GetLevelName(_masteryStarsLevel));

        // The completed line names the level before the current one, using that level's sprite
        // asset. At the final level with every star, it names the current level with the last
        // sprite asset instead. Level 0 has nothing completed, so the line is hidden.
        if (_masteryStarsLevel > 0)
        {
            if (MasteryStarsModel.IsMaxLevelAndStars(_theme))
            {
                _masterLevelCompletedText.spriteAsset = _spriteAssetsPerLevel[_spriteAssetsPerLevel.Length - 1];
                _masterLevelCompletedText.text = _masterLevelCompletedText.text.Replace(LEVEL_NAME_STRING, MasteryStarsModel.GetLevelName(_masteryStarsLevel));
            }
            else
            {
                _masterLevelCompletedText.spriteAsset = _spriteAssetsPerLevel[_masteryStarsLevel - 1];
                _masterLevelCompletedText.text = _masterLevelCompletedText.text.Replace(LEVEL_NAME_STRING, MasteryStarsModel.GetLevelName(_masteryStarsLevel - 1));
            }
        }
        else
        {
            _masterLevelCompletedText.gameObject.SetActive(false);
        }

        var winAmounts = MasteryStarsModel.GetWinAmountsForLevel(_masteryStarsLevel);

        // One text per star threshold of the current level, so the level must have at least as
        // many thresholds as there are texts.
        for (int i = 0, iMax = _winAmountTexts.Length; i < iMax; i++)
        {
            _winAmountTexts[i].text = HelperMethods.ConvertToShortNumberNotation(winAmounts[i], false);
        }

        var highestWin = MasteryStarsModel.GetHighestWinForTheme(_theme);

        if (highestWin > 0)
        {
            _noWinYetText.SetActive(false);
            _winRecordTexts.SetActive(true);
            _winRecordText.text = highestWin.ToString("N0");
        }
        else
        {
            _noWinYetText.SetActive(true);
            _winRecordTexts.SetActive(false);
        }

        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        var numberOfStars = MasteryStarsModel.GetStarsInLevelForTheme(_theme);
        var spriteForLevel = _starsSpritePerLevel[_masteryStarsLevel];

        for (int i = 0; i < numberOfStars; i++)
        {
            _starImages[i].sprite = spriteForLevel;

            _starImages[i].gameObject.SetActive(true);
            // A per-iteration copy, so each completion callback turns on the effect for its own
            // star.
            int starIndex = i;

            // Each star starts i * _delayBetweenAnimations later than the first, so they pop in
            // one after another.
            _starImages[i].rectTransform.DOScale(0, _animTime).From().SetId(STAR_TWEEN_ID).SetDelay(i * _delayBetweenAnimations).SetEase(Ease.InCubic).OnComplete(
                () =>
                {
                    _vfxPerStar[starIndex].SetActive(true);
                });
        }

        base.AfterShow();
    }

    public override void Hide()
    {
        // Stops pending star tweens so their callbacks don't turn on effects after the window
        // hides.
        DOTween.Kill(STAR_TWEEN_ID);
        base.Hide();
    }
}
