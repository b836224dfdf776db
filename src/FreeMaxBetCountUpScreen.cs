/*
 * Presents the coins won in a free max-bet round. After a hold, it fades the congratulations text
 * out and the counter in, and starts a coin fountain, the end sound and the count-up while
 * enabling the screen button. SetCoinTotal must run before the window shows, because it stores the
 * amount and picks the count-up length from the ratio of the win to the last bet. A tap stops the
 * sounds, removes the fountain and hides the window. If the count-up is unfinished, it is stopped
 * first and followed by a short hold.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class FreeMaxBetCountUpScreen : WindowV2
{
    public CanvasGroup _congratsTexts;
    public CreditBalance _countUp;
    public WindowButton _screenButton;

    public float _holdTime = 1f;
    public float _fadeInTime = 0.2f;
    public float _fadeOutTime = 0.4f;

    private SlotMachine _slotMachine;

    private double _coinTotal;
    private GameObject _coinFountain;
    private float _countUpTime;
    private GenericBigWinSounds _bigWinSounds;

    private bool _countUpComplete;

	void Awake() 
	{
		_slotMachine = SlotMachine.instance;
		_countUp._textBox.FadeColor(0,0);
        _screenButton.gameObject.SetActive(false);
        _bigWinSounds = SlotMachine.instance.GetMechanicsView<GenericBigWinSounds>();
	}

    protected override void OnAfterShow()
    {
        base.OnAfterShow();
        StartCoroutine(CountUpCor());
    }

    IEnumerator CountUpCor()
    {
        yield return new WaitForSeconds(_holdTime);

        Sequence countUpSequence = DOTween.Sequence();
        // The callback is inserted at time 0 of the sequence, so the button, the fountain and the
        // count-up start together with the fade-out rather than after it.
        yield return countUpSequence.Append(_congratsTexts.DOFade(0, _fadeOutTime)).Append(_countUp._textBox.DOFade(1f, _fadeInTime)).InsertCallback(0, delegate
        {
            _screenButton.Init(this);
            _screenButton.gameObject.SetActive(true);

            GameObject fountain = Resources.Load(GameSettings.instance._footprint.coinFountain) as GameObject;
            if (fountain != null)
            {
                _coinFountain = Instantiate(fountain);
                _coinFountain.transform.position = new Vector3(transform.position.x, 0f, 0f);
            }

            _bigWinSounds.PlayEndFreeSpinsSound(_coinTotal);
            _countUp.AddCredits(_coinTotal, false, false, CreditBalanceModel.Giver.SlotMachineWin, String.Empty, 0, _countUpTime);
        }).WaitForCompletion();

        // The count-up is treated as finished once its own duration has passed after the fades
        // end.
        yield return new WaitForSeconds(_countUpTime);
        _countUpComplete = true;
    }

    public void SetCoinTotal(double amount)
    {
        _coinTotal = amount;
        // For example, 5000 won on a last bet of 100 gives a ratio of 50, which the theme config
        // maps to a win type and from there to a count-up time.
        int winType = _slotMachine._themeConfig.GetBigWinType((float)amount / (float)SlotMachine.instance._model._lastBetAmount);
        _countUpTime = _slotMachine._themeConfig.GetBigWinCountUpTime(winType);
    }

    public void ScreenClicked()
    {
        _screenButton.gameObject.SetActive(false);
        if (_coinFountain != null)
        {
            Destroy(_coinFountain);
        }

        _bigWinSounds.StopAllSounds();
        StartCoroutine(HideCor());
    }

    IEnumerator HideCor()
    {
        // When tapped mid-count, the animation is stopped and the screen holds for _holdTime
        // before hiding. Otherwise it hides at once.
        if(!_countUpComplete)
        {
            _countUp.StopCreditsAnimation();
            yield return new WaitForSeconds(_holdTime);
        }

        TryHide(false);
    }
}
