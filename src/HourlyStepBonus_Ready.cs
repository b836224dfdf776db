/*
 * The Ready state shows the bar, the message and the collect text with the ready effect on entry,
 * and hides them on exit; ButtonClicked collects only in this state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class HourlyStepBonus : MonoBehaviour
{
    private void StateActiveAwake()
    {
        this._stateUpdate.Add(State.Ready, StateReadyUpdate);
        this._stateEnter.Add(State.Ready, StateReadyEnter);
        this._stateExit.Add(State.Ready, StateReadyExit);
    }

    private void StateReadyUpdate()
    {
    }

    private void StateReadyEnter()
    {
        this._bonusBarObject.SetActive(true);
        this._messageBarObject.SetActive(true);
        this._textCollect.gameObject.SetActive(true);
        _bonusReadyVFXPlayer.Play(true);
        this.BonusStepChanged(false);
    }

    private void StateReadyExit()
    {
        this._bonusBarObject.SetActive(false);
        this._messageBarObject.SetActive(false);
        this._textCollect.gameObject.SetActive(false);
        _bonusReadyVFXPlayer.Play(false);
    }

    public void ButtonClicked()
    {
        // GiveBonusCor switches to Waiting before its first yield, so a second click arriving soon
        // after is rejected here.
        if (this.BonusState != State.Ready)
        {
            return;
        }

        _clickParticlePlayer.PlayEffect(true);
        this.GiveBonus();
    }
}
