/*
 * Animates the free-spin results panel. In optionally rescales it for non-widescreen screens,
 * grows it vertically from zero, keeps the collect button hidden until BigWinText reports the
 * score animation stopped, and hides the last-win counter while stopping its count-up. Idle waits
 * half a second. Out fades the button, removes the score-stop handler, squashes the panel
 * vertically and, after animTime, shows the last-win text again.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class GAFSResultsAnimator : BigWinAnimator
{
    [SerializeField]
    private BigWinTextTitle _title;

    [SerializeField]
    private bool _noAnimIn;

    [SerializeField]
    private CanvasGroup _collectButton;

    [SerializeField]
    private bool _fadeWinAreaText = true;

    [SerializeField]
    private float _tabletSizeAdjustment = 1f;

    public override IEnumerator In(BigWinText.CustomBigWin.Message msg, Transform bigWinT)
    {
        // With _noAnimIn the panel appears as it is, and no score-stop handler is added.
        if (_noAnimIn)
            yield break;

        if (!Brain._widescreen)
        {
            // On non-widescreen screens the panel's current scale is multiplied by the tablet
            // adjustment.
            bigWinT.localScale = bigWinT.localScale * _tabletSizeAdjustment;
        }

        if (_collectButton != null)
        {
            var cmp = Core.Get<BigWinText>();
            if (cmp != null)
            {
                cmp.OnStopScoreAnimation += OnStopScoreAnimation;
            }
            _collectButton.alpha = 0;
        }

        // From() makes the tween start at Y scale 0 and grow back to the current scale over 0.2
        // seconds.
        bigWinT.DOScaleY(0,0.2f).SetEase(Ease.InCirc).From();

        if(_fadeWinAreaText && CreditBalance.instanceLastWin._textBox!=null)
        {
            CreditBalance.instanceLastWin._textBox.FadeColor(0f,0f);
            // Stopping the count-up at once means the hidden counter does not keep counting behind
            // the panel.
            CreditBalance.instanceLastWin.StopCreditsAnimation(true);
        }


        yield return new WaitForSeconds(0.8f);
    }

    private void OnStopScoreAnimation()
    {
        if (_collectButton != null)
        {
            _collectButton.DOFade(1, 0.3f);
        }
    }

    public override IEnumerator Idle(BigWinText.CustomBigWin.Message msg, Transform bigWinT, bool clicked)
    {
        yield return new WaitForSeconds(0.5f);
    }

    public override IEnumerator Out(BigWinText.CustomBigWin.Message msg, Transform bigWinT, float animTime)
    {
        if (_collectButton != null)
        {
            _collectButton.DOFade(0, 0.3f);
            var cmp = Core.Get<BigWinText>();
            if (cmp != null)
            {
                // Removes the handler added in In so later score-stop events no longer fade the
                // button in.
                cmp.OnStopScoreAnimation -= OnStopScoreAnimation;
            }
        }
        
        bigWinT.DOScaleY(0,0.5f).SetEase(Ease.InCirc);
        yield return new WaitForSeconds(animTime);

        if (_fadeWinAreaText && CreditBalance.instanceLastWin._textBox != null)
            CreditBalance.instanceLastWin._textBox.FadeColor(1f,0.3f);
    }

    private WinAreaAnimator GetWinAreaAnimator()
    {
        var csView = SlotMachine.instance.GetMechanicsView<CustomUIPlugins>();
        if (csView != null)
        {
            foreach(var v in csView._instances)
            {
                if (v is WinAreaUIPlugin)
                {
                    var p = v as WinAreaUIPlugin;
                    return p.GetComponent<WinAreaAnimator>();
                }
            }
        }
        return null;
    }
}
