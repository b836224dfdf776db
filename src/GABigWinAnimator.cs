/*
 * Animates a big-win panel in and out. In hides the optional background and the title image,
 * counts the title label from 0 up to the total payout in 0.4 seconds, and tweens background and
 * title back to their authored position, scale and alpha. When _fadeWinAreaText is set, the
 * last-win counter text is hidden during In and shown again at the end of Out. Out hides the title
 * and waits the given time before restoring that text.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class GABigWinAnimator : BigWinAnimator
{
    [SerializeField]
    private AnimationCurve _inCurve;

    [SerializeField]
    private BigWinTextTitle _title;

    [SerializeField]
    private CanvasGroup _background;

    [SerializeField]
    private Image _titleImage;

    [SerializeField]
    private bool _fadeWinAreaText = true;

    [SerializeField]
    private bool _fadeWinTitle = true;

    /// <summary>
    /// Title scale and background position are read before being zeroed so the tweens can restore
    /// the authored values.
    /// </summary>
    public override IEnumerator In(BigWinText.CustomBigWin.Message msg, Transform bigWinT)
    {
        Transform titT = _titleImage.transform;
        Vector3 titSc = titT.localScale;
        RectTransform bgRT=null;
        Vector2 bgPos=Vector2.zero;

        if (_background!=null)
        {
            bgRT = _background.transform as RectTransform;
            bgPos= bgRT.anchoredPosition;
            _background.alpha = 0f;
            _background.transform.localScale = Vector3.zero;
            // The background starts from a fixed lower offset, invisible and at zero scale.
            bgRT.anchoredPosition=new Vector2(0f,-355.9f);
        }

        if(_fadeWinTitle) _titleImage.color=new Color(1f,1f,1f,0f);

        _titleImage.transform.localScale = Vector3.zero;

        if(_fadeWinAreaText && CreditBalance.instanceLastWin._textBox!=null)
            CreditBalance.instanceLastWin._textBox.FadeColor(0f,0f);

        DOVirtual.Float(0, (float)msg._summary._totalPayout, 0.4f, (float a)=>{ _title._textLabelOverride.text = a.ToString("N0"); });

        if (_background!=null)
        {
            _background.DOFade(1f,0.3f);
            bgRT.DOScale(1f,0.3f).SetEase(_inCurve);
            bgRT.DOAnchorPos(bgPos,0.3f);
        }

        if(_fadeWinTitle) _titleImage.DOFade(1f,0.8f);

        _titleImage.transform.DOScale(titSc,0.5f).SetEase(_inCurve).SetDelay(0.2f);

        // Waits for the slowest In tween, the 0.8-second title fade.
        yield return new WaitForSeconds(0.8f);
    }

    public override IEnumerator Idle(BigWinText.CustomBigWin.Message msg, Transform bigWinT, bool clicked)
    {        
        if (clicked)
            yield break;

        yield break;
    }

    public override IEnumerator Out(BigWinText.CustomBigWin.Message msg, Transform bigWinT, float animTime)
    {
        _title.Hide();
        yield return new WaitForSeconds(animTime);

        if (_fadeWinAreaText && CreditBalance.instanceLastWin._textBox != null)
            CreditBalance.instanceLastWin._textBox.FadeColor(1f,0.3f);
    }
}
