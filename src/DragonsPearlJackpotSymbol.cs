/*
 * Shows one jackpot symbol. It fetches DragonsPearlMechanic data by reel and row, either from
 * SetupData or when a SymbolAnimation attaches it to a reel symbol. It then shows either a
 * multiplier object or the object for the prize type, with coin text for coin prizes. Coin amounts
 * scale with the bet, taken from the last bet or the current bet when the last is zero. Text
 * colour comes from the gap in letter index between the amount and the bet. Two static flags act
 * on every instance at once: one hides multipliers and one hides everything.
 */
using UnityEngine;

public class DragonsPearlJackpotSymbol : JackpotSymbolBase
{
    [System.Serializable]
    public class Prize
    {
        public DragonsPearlMechanic.JpSymbolPrizeType _prizeType;
        public GameObject _gameObject;
        public GameObject _blurredObject;
    }

    /// <summary>
    /// Static, so setting either flag changes how all jackpot symbols draw on their next setup.
    /// </summary>
    public static bool _showMultipliers = true;
    public static bool _hideAll = false;
    public TextBoxProxy _coinPrizeText;
    public TextBoxProxy _coinPrizeTextBlurred;
    public Prize[] _prizes;
    public GameObject[] _multipliers;
    public GameObject[] _blurredMultipliers;
    public Color[] _faceColors;
    public TextBoxProxy _colorChangeText;
    /// <summary>
    /// When set, each re-enable calls MakeStatic on the attached SymbolAnimation.
    /// </summary>
    public bool _resetOnEnable;

    DragonsPearlMechanic.JackpotSymbolData _data;
    DragonsPearlMechanic _mechanic;
    SlotMachineModel _model;
    SymbolAnimation _symbolAnimation;

    void Awake()
    {
        _model = SlotMachine.instance._model;
        _mechanic = _model.GetCustomMechanics<DragonsPearlMechanic>();
        _symbolAnimation = GetComponent<SymbolAnimation>();
        if (_symbolAnimation != null)
        {
            _symbolAnimation.OnAttach += OnAttach;
        }
    }

    void OnDestroy()
    {
        if (_symbolAnimation != null)
        {
            _symbolAnimation.OnAttach -= OnAttach;
        }
    }

    void OnEnable()
    {
        if (_resetOnEnable)
        {
            _symbolAnimation.MakeStatic();
        }
    }

    public bool HasMultiplier()
    {
        // A multiplier of 1 or less counts as no multiplier.
        return _data._multiplier > 1;
    }

    public Sprite GetMultiplierSprite()
    {
        if (HasMultiplier())
        {
            return _multipliers[_data._multiplierIndex].GetComponent<SpriteRenderer>().sprite;
        }

        return null;
    }

    public void HideMultiplier()
    {
        foreach (GameObject m in _multipliers)
        {
            m.SetActive(false);
        }
    }

    public override void SetupData(SymbolPosition pos)
    {
        base.SetupData(pos);
        // Data is looked up by the position's reel and row, then the visuals are rebuilt before
        // the object is shown.
        _data = _mechanic.GetJpSymbolData(pos._reel, pos._position);
        SetupDataVisual();

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnAttach(SymbolAnimation anim, ReelSymbol symbol)
    {
        int pos = _model._symbolCollectionManagerModel.GetFinalBoardPositionOffset(symbol._ReelId) - 1; // for 0-based indexing
        _data = _mechanic.GetJpSymbolData(symbol._ReelId, pos);
        SetupDataVisual();
    }

    void SetupDataVisual()
    {
        if (_hideAll)
        {
            HideAll();
            return;
        }

        for (int i = 0, max = _multipliers.Length; i < max; i++)
        {
            _multipliers[i].SetActive(false);
            // Blurred multipliers are indexed with the same i, so when present they must match
            // _multipliers in length.
            if (_blurredMultipliers != null && _blurredMultipliers.Length > 0)
            {
                _blurredMultipliers[i].SetActive(false);
            }
        }

        bool showingMultiplier = false;
        // An index outside the array, such as -1, shows no multiplier and falls back to the base
        // prize display.
        if (_showMultipliers && _data._multiplierIndex >= 0 && _data._multiplierIndex < _multipliers.Length)
        {
            showingMultiplier = true;
            _multipliers[_data._multiplierIndex].SetActive(true);
            if (_blurredMultipliers != null && _blurredMultipliers.Length > 0)
            {
                _blurredMultipliers[_data._multiplierIndex].SetActive(true);
            }
        }
        ShowBaseValue(showingMultiplier);
    }

    public void ShowBaseValue(bool showingMultiplier)
    {
        foreach (Prize prize in _prizes)
        {
            // Only prize objects matching the data's prize type are shown, and none at all while a
            // multiplier is displayed.
            prize._gameObject.SetActive(!showingMultiplier && prize._prizeType == _data._prizeType);
            if (prize._blurredObject != null)
            {
                prize._blurredObject.SetActive(!showingMultiplier && prize._prizeType == _data._prizeType);
            }
        }

        // Only coin prizes carry a number, from the base value for the current bet.
        if (!showingMultiplier && _data._prizeType == DragonsPearlMechanic.JpSymbolPrizeType.CoinValue)
        {
            SetPrizeAmount(_data.GetBaseValue(_betAmount));
        }
    }

    public void ShowFinalValue()
    {
        HideAll();
        // Unlike ShowBaseValue, this uses the full prize value and hides every prize and
        // multiplier object, leaving just the coin text.
        SetPrizeAmount(_data.GetPrizeValue(_betAmount));
        _coinPrizeText.gameObject.SetActive(true);
    }

    public double _betAmount
    {
        get
        {
            double betAmount = _model._lastBetAmount;
            // Falls back to the current bet when no bet has been recorded yet.
            if (betAmount == 0)
            {
                betAmount = _model._currentBetAmount;
            }
            return betAmount;
        }
    }

    public void SetPrizeAmount(double amount)
    {
        string amountStr = HelperMethods.ConvertToShortNumberNotation3(amount);
        _coinPrizeText.text = amountStr;
        if (_coinPrizeTextBlurred != null)
        {
            _coinPrizeTextBlurred.text = amountStr;
        }

        int betLetterIndex = HelperMethods.GetLetterIndex(_betAmount);
        int amountLetterIndex = HelperMethods.GetLetterIndex(amount);
        // The colour index is the amount's letter index minus the bet's, clamped to the colour
        // range. For example, bet index 1, amount index 3 and two colours give 2, clamped to 1. An
        // amount below the bet's index clamps to 0.
        int colorIndex = Mathf.Clamp(amountLetterIndex - betLetterIndex, 0, _faceColors.Length - 1);
        _colorChangeText.color = _faceColors[colorIndex];
    }

    public double GetFinalPrize()
    {
        return _data.GetPrizeValue(_betAmount);
    }

    public void HideAll()
    {
        // Blurred multipliers are left untouched here; only the plain multiplier objects are
        // turned off.
        foreach (Prize prize in _prizes)
        {
            prize._gameObject.SetActive(false);
            if (prize._blurredObject != null)
            {
                prize._blurredObject.SetActive(false);
            }
        }
        foreach (GameObject m in _multipliers)
        {
            m.SetActive(false);
        }
    }
}
