/*
 * Shows the prize carried by a jackpot symbol in the respin feature. The base class only offers a
 * SetupData hook. The subclass fetches its cell's prize data from the respins mechanic, either
 * from an explicit position through SetupData or when its SymbolAnimation attaches it to a reel
 * symbol. It then shows the prize object and spine skin for that prize type, or coin text. Amounts
 * come from the data scaled by the bet, and the text colour depends on how far the prize's letter
 * index is above the bet's.
 */
using System;
using UnityEngine;

public class JackpotSymbolBase : MonoBehaviour
{
    public virtual void SetupData(SymbolPosition pos) { }
}

public class SingleSymbolReelJackpotSymbol : JackpotSymbolBase
{
    [Serializable]
    public class Prize
    {
        public CustomSingleSymbolReelJackpotRespins.JpSymbolPrizeType _prizeType;
        public GameObject _gameObject;
        public GameObject _blurredObject;
    }
    public TextBoxProxy _coinPrizeText;
    public TextBoxProxy _coinPrizeTextBlurred;
    public Prize[] _prizes;
    public Color[] _faceColors;

    public TextBoxProxy _colorChangeText;

    public bool _useAnimSkins = true;

    /// <summary>
    /// Static, so one setting applies to every instance; while true, setting up data hides all
    /// prize objects instead.
    /// </summary>
    static public bool _hideAll = false;

    private SlotMachineModel _model;
    private CustomSingleSymbolReelJackpotRespins _mechanic;

    private CustomSingleSymbolReelJackpotRespins.JackpotSymbolData _data;
    private SymbolAnimation _symbolAnimation;

    private void Awake()
    {

        _model = SlotMachine.instance._model;
        _mechanic = _model.GetCustomMechanics<CustomSingleSymbolReelJackpotRespins>();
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

    public override void SetupData(SymbolPosition pos)
    {
        base.SetupData(pos);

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
        // The data row is the board position offset for this symbol's reel, minus one.
        int pos = _model._symbolCollectionManagerModel.GetFinalBoardPositionOffset(symbol._ReelId) - 1;

        _data = _mechanic.GetJpSymbolData(symbol._ReelId, pos);

        SetupDataVisual();
    }

    private void SetupDataVisual()
    {
        if (_hideAll)
        {
            HideAll();
            return;
        }

        ShowBaseValue();
    }

    public void ShowBaseValue()
    {
        foreach (Prize prize in _prizes)
        {
            // Only the prize matching the data's type stays active, in both its normal and blurred
            // form.
            prize._gameObject.SetActive(prize._prizeType == _data._prizeType);
            prize._blurredObject.SetActive(prize._prizeType == _data._prizeType);
        }

        // The skin is the lowercased prize type name, except for coin values, which use "default"
        // and show the amount in text.
        string skinName = _data._prizeType.ToString().ToLower();

        if (_data._prizeType == CustomSingleSymbolReelJackpotRespins.JpSymbolPrizeType.CoinValue)
        {
            SetPrizeAmount(_data.GetBaseValue(_betAmount));
            skinName = "default";
        }

        if (_useAnimSkins && _symbolAnimation != null)
        {
            var anims = _symbolAnimation._special1AnimatedChildren._animations;

            for (int i = 0, ii = anims.Count; i < ii; i++)
            {
                if (anims[i] != null)
                {
                    anims[i].initialSkinName = skinName;
                    anims[i].Reset();
                }
            }
        }
    }

    /// <summary>
    /// Hides every prize object, then shows only the coin text with the final prize value.
    /// </summary>
    public void ShowFinalValue()
    {
        HideAll();
        SetPrizeAmount(_data.GetPrizeValue(_betAmount));
        _coinPrizeText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Uses the last bet and falls back to the current bet when the last bet is zero.
    /// </summary>
    public double _betAmount
    {
        get
        {
            double bet = _model._lastBetAmount;
            if (bet == 0)
            {
                bet = _model._currentBetAmount;
            }
            return bet;
        }
    }
    public void SetPrizeAmount(double amount)
    {
        _coinPrizeText.text = _coinPrizeTextBlurred.text = HelperMethods.ConvertToShortNumberNotation3(amount);

        var betLetterIdx = HelperMethods.GetLetterIndex(_betAmount);
        var prizeLetterIdx = HelperMethods.GetLetterIndex(amount);

        // E.g. a bet letter index of 1 and a prize letter index of 3 pick colour 2. The result is
        // clamped into the colour array.
        var colorArrIdx = Mathf.Clamp(prizeLetterIdx - betLetterIdx, 0, _faceColors.Length - 1);

        _colorChangeText.color = _faceColors[colorArrIdx];
    }

    public double GetFinalPrize()
    {
        return _data.GetPrizeValue(_betAmount);
    }

    public void HideAll()
    {
        foreach (Prize prize in _prizes)
        {
            prize._gameObject.SetActive(false);
            prize._blurredObject.SetActive(false);
        }
    }
}
