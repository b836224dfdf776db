/*
 * Shows a jackpot amount through a CreditBalance, scaled by the current bet. The unscaled value is
 * kept in _amountRaw, and the shown value is derived as raw / ProgressiveLite.PRIZEPOOL_MOD ×
 * current bet. A bet change re-runs SetAmount on the stored raw value, so the display follows the
 * bet. With count-up animation on, a coroutine hosted on Brain lerps the credit text instead of
 * changing credits.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;

public class JackpotCounter : MonoBehaviour
{
    public float _countUpDuration = 1.0f;
    public TextBoxProxy _description;
    public CreditBalance _creditBalance;
    public bool _countUpAnimation;

    /// <summary>
    /// _amountRaw is the unscaled pool, _amountActual is the bet-scaled value shown, and _amountOld
    /// is the previous shown value, which the count-up starts from.
    /// </summary>
    double _amountRaw;
    double _amountActual;
    double _amountOld;
    Coroutine _countUpCor;

    private void Start()
    {
        _creditBalance.Reset();
        SlotMachine.instance.OnBetAmountChange += OnBetAmountChange;
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnBetAmountChange -= OnBetAmountChange;
    }

    void OnBetAmountChange(double d)
    {
        SetAmount(_amountRaw, _countUpAnimation ? _countUpDuration : 0f);
    }

    public void AddToCounter(double amount, float animTime = 0f)
    {
        _amountRaw += amount;

        SetAmount(_amountRaw, animTime);
    }

    /// <summary>
    /// Sets the amount of the counter
    /// </summary>
    public void SetAmount(double amount, float animTime = 0f)
    {
        _amountOld = _amountActual;
        _amountRaw = amount;
        _amountActual = _amountRaw / ProgressiveLite.PRIZEPOOL_MOD * SlotMachine.instance._model._currentBetAmount;

        if (_countUpAnimation && _amountOld != _amountActual)
        {
            if (_countUpCor != null)
            {
                // The coroutine was started on Brain, so it must be stopped there; stopping the
                // old one keeps two lerps from writing the same text at once.
                Brain.instance.StopCoroutine(_countUpCor);
            }
            _countUpCor = Brain.instance.StartCoroutine(CountUpCor(_amountOld, _amountActual));
        }
        else
        {
            // AddCredits only adds the difference, so a lower target is shown by resetting the
            // balance and adding the full amount again.
            if (_amountActual < _creditBalance._actualCredits)  //Needed so the JP can be set to a lower value
            {
                _creditBalance.Reset();
                _creditBalance._uiUpdateForceStop = true;
                _creditBalance.AddCredits(_amountActual, true, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty);
            }
            else
            {
                // A zero animation time forces the credit UI to jump straight to the new value.
                bool uiUpdateStop = animTime == 0f;
                _creditBalance._uiUpdateForceStop = uiUpdateStop;
                _creditBalance.AddCredits(_amountActual - _creditBalance._actualCredits, uiUpdateStop, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0, animTime);
            }
        }
    }

    public void SetText(string text)
    {
        if (_description != null)
        {
            _description.text = text;
        }
    }

    IEnumerator CountUpCor(double amountOld, double amountCurrent)
    {
        float time = 0;
        float amountAnimated = 0;

        while (time < _countUpDuration)
        {
            // The lerp runs in float, so large amounts lose precision while animating; the exact
            // double is written once the loop ends.
            amountAnimated = Mathf.Lerp((float)amountOld, (float)amountCurrent, time / _countUpDuration);
            _creditBalance._textBox.text = amountAnimated.ToString("N0");


            time += Time.deltaTime;

            yield return null;
        }
        _creditBalance._textBox.text = amountCurrent.ToString("N0");

        yield break;
    }
}
