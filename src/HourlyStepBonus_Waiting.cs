/*
 * The Waiting state shows the bar, the message and the countdown, refreshes the countdown about
 * once a second, and switches to Ready once server time reaches the next collect time.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class HourlyStepBonus : MonoBehaviour
{
    private void StateWaitingAwake()
    {
        this._stateUpdate.Add(State.Waiting, StateWaitingUpdate);
        this._stateEnter.Add(State.Waiting, StateWaitingEnter);
        this._stateExit.Add(State.Waiting, StateWaitingExit);
    }

    private void StateWaitingUpdate()
    {
        // _prevUpdateSec is shared with Loading, so the once-per-second throttle carries across
        // states.
        if (this._prevUpdateSec >= (uint)Time.unscaledTime)
        {
            return;
        }

        if (this.IsBonusReady())
        {
            this.BonusState = State.Ready;
        }
        else
        {
            // The remaining time here is positive, since IsBonusReady was false.
            this._textTimer.text = TimeSpanToString(this.TimeToNextBonus());
        }

        this._prevUpdateSec = (uint)Time.unscaledTime;
    }

    private void StateWaitingEnter()
    {
        this._bonusBarObject.SetActive(true);
        this._messageBarObject.SetActive(true);
        this._textTimer.gameObject.SetActive(true);
        this.BonusStepChanged(false);
    }

    private void StateWaitingExit()
    {
        this._bonusBarObject.SetActive(false);
        this._messageBarObject.SetActive(false);
        this._textTimer.gameObject.SetActive(false);
    }
}
