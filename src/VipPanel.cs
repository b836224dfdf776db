/*
 * Fills the store's VIP area for the player's current level: badge and banner sprites, level name,
 * coin bonus, a progress bar toward the next level, and the multiplier texts for this level and
 * the next. Start records the bar's designed width as its full length and draws once without
 * animation. IAPScreenV2 redraws the panel with animation after a purchase.
 */
using DG.Tweening;
using FC;
using UnityEngine;
using UnityEngine.UI;

public class VipPanel : MonoBehaviour
{
    public PromoV2 _windowRoot;

    public Transform _vipRoot;

    public TextBoxProxy _vipLevelText;
    public TextBoxProxy _vipBonusText;
    public TextBoxProxy _vipPointsText;
    public RectTransform _vipProgressBar;

    public Image _badge;
    public Image _storeBannerLeft;
    public Image _storeBannerRight;

    public TextBoxProxy _currentVipCoinPercent;
    public TextBoxProxy _currentVipPointPercent;
    public TextBoxProxy _currentVipDailyBonusPercent;

    public TextBoxProxy _nextVipCoinPercent;
    public TextBoxProxy _nextVipPointPercent;
    public TextBoxProxy _nextVipDailyBonusPercent;

    /// <summary>
    /// The bar's width in the layout at Start, treated as 100 percent progress. It is read before
    /// any resize happens.
    /// </summary>
    private float _vipBarWidthMax;
    void Start()
    {
        if (_vipProgressBar != null)
        {
            _vipBarWidthMax = _vipProgressBar.sizeDelta.x;
        }
        SetUpVipArea(false);
    }

    public void SetUpVipArea(bool animated)
    {
        VipManagerModel vipModel = Brain.instance._vipManagerModel;
        PrefabFootprintConfig data = GameSettings.instance._footprint;
        // Indexed by the current level, so the footprint config needs an entry for every level.
        PrefabFootprintConfig.VipLevelSettings settings = data._vipLevelSettings[vipModel.GetCurrentLevel()];

        if (_badge != null && settings._badge != null)
        {
            _badge.sprite = settings._badge;
        }

        if (_storeBannerLeft != null && settings._storeBanner != null)
        {
            // Both banners get the same sprite.
            _storeBannerLeft.sprite = _storeBannerRight.sprite = settings._storeBanner;
        }

        if (_vipLevelText.text != null)
        {
            _vipLevelText.text = vipModel.GetCurrentVipLevelName();
        }

        float currentMultiplier = vipModel.GetCurrentCoinPackageMultiplier();

        if (_vipBonusText != null)
        {
            // A multiplier of 0.25 reads as "+25% Coin Bonus".
            _vipBonusText.text = string.Format("+{0:N0}% Coin Bonus", currentMultiplier * 100);
        }

        // Points are counted from zero across all levels. With 1000 points from earlier levels,
        // 200 in this level and 500 needed for the next, the text reads 1200/1500 and the bar
        // fills to 0.8 of its width.
        int levelStartingPointToCheck = vipModel.GetTotalPointsFromAllPreviousLevels(vipModel.GetCurrentLevel());
        int totalPoints = levelStartingPointToCheck + vipModel.GetCurrentPointsForLevel();
        int requiredPoints = levelStartingPointToCheck + vipModel.GetPointsForNextLevel();

        float progress = ((float)totalPoints / (float)(requiredPoints));

        if (_vipProgressBar != null)
        {
            Vector2 newSize = new Vector2(Mathf.Clamp(progress * _vipBarWidthMax, 0, _vipBarWidthMax), _vipProgressBar.sizeDelta.y);
            if (animated)
            {
                _vipRoot.DOScale(1.5f, 0.2f).SetLoops(2, LoopType.Yoyo).SetDelay(1); ;
                _vipLevelText.transform.DOScale(1.2f, 0.2f).SetLoops(2, LoopType.Yoyo);

                // When the new width is smaller than the current one, the bar first fills to full,
                // then snaps to empty and grows to the new width.
                if (_vipProgressBar.sizeDelta.x > newSize.x)
                {
                    _vipProgressBar.DOSizeDelta(new Vector2(_vipBarWidthMax, _vipProgressBar.sizeDelta.y), 0.7f)
                        .OnComplete(() =>
                    {
                        _vipProgressBar.sizeDelta = new Vector2(0, _vipProgressBar.sizeDelta.y);
                        _vipProgressBar.DOSizeDelta(newSize, 0.7f);
                    });
                }
                else
                {
                    _vipProgressBar.DOSizeDelta(newSize, 0.7f);
                }
            }
            else
            {
                _vipProgressBar.sizeDelta = newSize;
            }
        }

        if (_vipPointsText != null)
        {
            _vipPointsText.text = $"{totalPoints}/{requiredPoints}";
        }

        VipManagerModel vip = Brain.instance._vipManagerModel;
        int curLevel = vip.GetCurrentLevel();
        VipLevelInfo curLevelSettings = vip._vipLevels[curLevel];

        if (_currentVipCoinPercent != null)
        {
            _currentVipCoinPercent.text = $"+{curLevelSettings.GetCoinMultiplierText()}";
        }

        if (_currentVipPointPercent != null)
        {
            _currentVipPointPercent.text = $"+{curLevelSettings.GetVipMultiplierText()}";
        }

        if (_currentVipDailyBonusPercent != null)
        {
            _currentVipDailyBonusPercent.text = $"+{curLevelSettings.GetDailyBonusMultiplierText()}";
        }

        // At the top level there is no next entry, so the next-level texts keep whatever they
        // showed before.
        if (curLevel + 1 < vip._vipLevels.Length)
        {
            VipLevelInfo nexLevelSettings = vip._vipLevels[curLevel + 1];

            if (_nextVipCoinPercent != null)
            {
                _nextVipCoinPercent.text = $"+{nexLevelSettings.GetCoinMultiplierText()}";
            }

            if (_nextVipPointPercent != null)
            {
                _nextVipPointPercent.text = $"+{nexLevelSettings.GetVipMultiplierText()}";
            }

            if (_nextVipDailyBonusPercent != null)
            {
                _nextVipDailyBonusPercent.text = $"+{nexLevelSettings.GetDailyBonusMultiplierText()}";
            }
        }
    }

    /// <summary>
    /// Closes the window hosting this panel before opening the subscription window.
    /// </summary>
    public void ShowVIPWindow()
    {
        if (_windowRoot != null)
        {
            _windowRoot.CloseButton();
        }
        UiManager.instance.ShowVipSubscriptionWindow();
    }
}
