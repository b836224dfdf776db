/*
 * Displays one pinata's upgrade card: its sprite by rank, its level, progress toward the next
 * level and its normal coin total. Init must run first, since it sets _data. AddPoint spends a
 * shared upgrade point through PinataData and notifies OnSpendUpgradePoint. On a level-up it fills
 * the bar and disables the button for the bar's ease time before redrawing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PinataUpgradePrefab : MonoBehaviour
{
    public Image _pinataImage;
    public TextBoxProxy _levelText;
    public TextBoxProxy _progressText;
    public TextBoxProxy _coinMaxText;
    public ProgressBarControl _levelUpProgress;
    public float _levelMaxYPos;
    public Button _upgradeButton;
    public Action OnSpendUpgradePoint;

    private PinataData _data;

    public void Init(PinataData data)
    {
        _data = data;
        _pinataImage.sprite = GameSettings.instance._footprint._pinataSprites[data._rank];
        RefreshData(true);
    }

    private void RefreshData(bool immediate)
    {
        // Checking first means stored points that already meet the threshold level up as soon as
        // the card is drawn.
        _data.CheckForLevelUp();

        int pointsForLevel = _data.PointsForUpgrade;
        _coinMaxText.text = "<sprite=0> " + HelperMethods.ConvertToShortNumberNotation(_data.NormalCoinValue, false);

        // Zero points needed marks the maximum level: the bar and button are hidden and the level
        // text moves to _levelMaxYPos.
        if (pointsForLevel == 0)
        {
            _levelUpProgress.gameObject.SetActive(false);
            _upgradeButton.gameObject.SetActive(false);

            //Move the level text into the middle
            _levelText.text = "Level MAX";
            _levelText.transform.localPosition = new Vector3(_levelText.transform.localPosition.x, _levelMaxYPos);

            return;
        }

        // _upgradeLevel counts from 0, so one is added for display.
        _levelText.text = "Level " + (_data._upgradeLevel + 1);

        _progressText.text = _data._pointsInCurrentLevel + "/" + pointsForLevel;
        // Example: 3 of 10 points sets the bar to 0.3.
        _levelUpProgress.SetValue((float)_data._pointsInCurrentLevel / (float)pointsForLevel, immediate, 0f);
    }

    private void LevelUp()
    {
        _levelUpProgress.SetValue(1f, false, 0f);
    }

    public void AddPoint()
    {
        bool gotLevelUp;
        if (_data.AddUpgradePoint(out gotLevelUp))
        {
            if (OnSpendUpgradePoint != null)
            {
                OnSpendUpgradePoint();
            }

            if (gotLevelUp)
            {
                _upgradeButton.interactable = false;
                LevelUp();
                // The delay lets the full-bar ease finish before the bar shows the new level's
                // zero progress.
                HelperMethods.CallAfterDelay(() =>
                {
                    RefreshData(false);
                    _upgradeButton.interactable = true;
                }, _levelUpProgress._easeTime, false);
            }
            else
            {
                RefreshData(false);
            }
        }
    }
}
