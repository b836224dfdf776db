/*
 * Shows the time left on the passive quest-experience buff and opens or closes a tooltip with a
 * scale animation. Awake defers Init until tuning data exists. Init subscribes to passive-action
 * updates so the cached buff is fetched again. Update formats the time left every frame, but only
 * after Init and while a buff exists.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class DoubleXpView : MonoBehaviour
{
    public TextBoxProxy _timerText;
    public TextBoxProxy _timerTextSmall;
    public Transform _tooltipRoot;
    public GameObject _tooltipButton;

    private PromoAction _buff;
    private bool _tooltipShown;
    private bool _setup;

    private void Awake()
    {
        HelperMethods.CallAfterCondition(Init, () => TuningDataManager._data != null);
    }

    void OnDisable()
    {
        // Disabling the view while the tooltip is open runs the closing branch, so the flag does
        // not stay set.
        if (_tooltipShown)
        {
            OnClick();
        }
    }

    private void Init()
    {
        PromoAction.OnPassiveActionsUpdated += GetBuff;
        GetBuff();

        _setup = true;
    }

    private void OnDestroy()
    {
        PromoAction.OnPassiveActionsUpdated -= GetBuff;
    }

    private void GetBuff()
    {
        _buff = PromoAction.GetPassiveBuff(PromoAction.GiftType.QuestExp);
    }

    private void Update()
    {
        if(!_setup || _buff == null)
        {
            return;
        }

        TimeSpan ts = _buff.GetTimeLeft();
        if(ts.TotalSeconds < 0)
        {
            // An expired buff makes PromoAction verify its passives again.
            PromoAction.VerifyPassives();
        }

        if (_timerText != null)
        {
            // Adding 1 to Seconds rounds the display up, so 0.4 seconds left, whose Seconds value
            // is 0, shows as 00:00:01.
            _timerText.text = string.Format("Only {0:00}:{1:00}:{2:00} left", Math.Floor(ts.TotalHours), ts.Minutes, ts.Seconds + 1);
        }

        if (_timerTextSmall != null)
        {
            _timerTextSmall.text = HelperMethods.GetTimerTextSmall(ts);
        }
    }

    public void OnClick()
    {
        if(_tooltipRoot != null)
        {
            if(!_tooltipShown)
            {
                _tooltipShown = true;
                _tooltipRoot.localScale = new Vector3(0.01f, 0.01f, 1f);
                _tooltipRoot.gameObject.SetActive(true);
                // The tooltip's close button is turned on only after the opening scale finishes,
                // and turned off at the start of closing.
                _tooltipRoot.DOScale(Vector3.one, 0.25f).OnComplete(delegate { _tooltipButton.SetActive(true); });
            }
            else
            {
                _tooltipShown = false;
                _tooltipButton.SetActive(false);
                _tooltipRoot.DOScale(new Vector3(0.01f, 0.01f, 1f), 0.25f).OnComplete(delegate { _tooltipRoot.gameObject.SetActive(false); });
            }
        }
    }
}
