/*
 * Shows one reel card. SetData stores the real amount, type and decoy value and shows the generic
 * face. A jackpot card keeps showing the decoy until RevealJackpot with its own type swaps in the
 * tier face and the real amount. SetGenericBg picks a background colour from per-run thresholds
 * scaled the same way as card values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SupplyRunWheelCard : MonoBehaviour
{
    public TextBoxProxy _rewardAmountTextProxy;
    public GameObject _genericObj;
    public GameObject _commonObj;
    public GameObject _rareObj;
    public GameObject _epicObj;
    public Image _genericBg;

    public WheelCardConfigs[] _cardConfigs;
    public Image[] _jpCardImages;
    public Transform[] _cardVfx;

    [Serializable]
    public class GenericWheelCardConfig
    {
        public float _thresholdMax;
        public Color _color;
    }

    [Serializable]
    public class WheelCardConfigs
    {
        public GenericWheelCardConfig[] _runThresholds;
    }

    public double _rewardAmount { get; private set; }
    double _fakeValue;
    
    public enum SupplyRunCardType
    {
        Generic,
        Common,
        Rare,
        Epic
    }
    SupplyRunCardType _cardType;

    HeroCollectTuning _tuning;

    Transform _activeVfx;

    void Awake()
    {
        _tuning = HeroCollectDataCollector.instance._tuningObject;
    }

    public void SetData(double rewardAmount, SupplyRunCardType cardType, double fakeValue = 0)
    {
        _rewardAmount = rewardAmount;
        _fakeValue = fakeValue;
        _cardType = cardType;

        // Jackpot cards show the decoy, generic cards their real amount.
        _rewardAmountTextProxy.text = _cardType == SupplyRunCardType.Generic ? _rewardAmount.ToString("N0") : _fakeValue.ToString("N0");
        _genericObj.SetActive(true);
        _commonObj.SetActive(false);
        _rareObj.SetActive(false);
        _epicObj.SetActive(false);

        for (int i = 0; i < _cardVfx.Length; i++)
        {
            _cardVfx[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Walks the thresholds from the highest index down while the value stays at or below each
    /// scaled threshold, ending at the lowest index that still covers it. Example: thresholds 100,
    /// 500, 1000 with multiplier 1, additive 0 and value 300 stop at index 1. Values above the top
    /// threshold keep the last colour.
    /// </summary>
    public void SetGenericBg(int runType)
    {
        var trueValue = _cardType == SupplyRunCardType.Generic ? _rewardAmount : _fakeValue;
        var runConfig = _cardConfigs[runType];

        var colorIndex = runConfig._runThresholds.Length - 1;
        for (int i = runConfig._runThresholds.Length - 1; i >= 0; i--)
        {
            double multiTuning = runConfig._runThresholds[i]._thresholdMax * Brain.instance._vipManagerModel.GetCurrentVipLevelInfo()._supplyRunMultiplier;
            multiTuning += _tuning._supplyRunCosts[runType]._genericAdditive;
            if (trueValue <= multiTuning)
            {
                colorIndex = i;
            }
            else
            {
                break;
            }
        }

        _genericBg.color = runConfig._runThresholds[colorIndex]._color;
    }

    public void RevealJackpot(SupplyRunCardType cardType)
    {
        if (_cardType == SupplyRunCardType.Generic)
            return;

        if (_cardType == cardType)
        {
            _rewardAmountTextProxy.text = _rewardAmount.ToString("N0");
            _genericObj.SetActive(false);
            _commonObj.SetActive(_cardType == SupplyRunCardType.Common);
            _rareObj.SetActive(_cardType == SupplyRunCardType.Rare);
            _epicObj.SetActive(_cardType == SupplyRunCardType.Epic);
        }
    }

    public void ActivateVfx()
    {
        // Indexed by enum order, with Generic at 0, so each card type needs an entry.
        _activeVfx = _cardVfx[(int)_cardType];
        _activeVfx.gameObject.SetActive(true);
    }
}
