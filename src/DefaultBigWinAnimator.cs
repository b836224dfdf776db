/*
 * Default big-win animation. In scales the big-win transform up from 0.1 to full size. Idle waits
 * one second, slides it by an offset, then hides its ornaments and title and stops the rays. Out
 * scales it down. Each coroutine yields until its HOTween tween completes, except that In does not
 * wait when _isLights is set. Under _isSegaOrCymerio, the timings, easing, hide offset and out
 * shape change, and the title can turn the scale-in off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
using static BigWinText;

public class DefaultBigWinAnimator : BigWinAnimator
{
    [SerializeField]
    protected AnimationCurve _inCurve;

    [SerializeField]
    protected BigWinTextTitle _title;
    [SerializeField]
    protected Image _background;
    [SerializeField]
    protected SpriteRenderer _titleImage;

    [SerializeField]
    protected EaseType _outEase;
    [SerializeField]
    protected Vector3 _outScale = new Vector3(0f, 0f, 0f);

    public override IEnumerator In(CustomBigWin.Message msg, Transform bigWinT)
    {
        // Defaults used outside the _isSegaOrCymerio case: 0.8 seconds, no delay, linear ease.
        float animTime = 0.8f;
        EaseType scaleEase = EaseType.Linear;
        float delay = 0f;

        bool doAnimation = true;
        if (GameSettings.instance._isSegaOrCymerio)      //This was the original behaviour everything else uses .8, .1, .Linear
        {
            BigWinTextTitle title = bigWinT.GetComponentInChildren<BigWinTextTitle>();
            if (title != null)
            {
                // The title can switch off the scale-in. In that case In just waits animTime
                // without scaling.
                doAnimation = title._defaultAnimateIn;
                animTime = title._animationInTime;
            }
            delay = .1f;
            scaleEase = EaseType.EaseOutBack;
        }
        
        if (doAnimation)
        {
            // Starts at 0.1 on x and y with z kept at 1, then tweens to Vector3.one. Under
            // _isSegaOrCymerio the tween waits 0.1 seconds first and overshoots slightly with
            // EaseOutBack.
            bigWinT.localScale = new Vector3(0.1f, 0.1f, 1f);
            Tweener tween = HOTween.To(bigWinT, animTime, new TweenParms()
                .Prop("localScale", Vector3.one)
                .Ease(scaleEase)
                .Delay(delay)
            );
            if (!GameSettings.instance._isLights) //lights is specifically using the 0,93 tier 3 bigwin, don't want to wait a second here if it's already starting
            {
                yield return StartCoroutine(tween.WaitForCompletion());
            }
        }
        else
        {
            yield return new WaitForSeconds(animTime);
        }
    }

    public override IEnumerator Idle(CustomBigWin.Message msg, Transform bigWinT, bool clicked)
    {
        BigWinText bigWin = Core.Get<BigWinText>();
        BigWinTextSkin skin = bigWin._customBigWinSkin;
        float animationTime = 0.5f;
        Vector3 hidePos = new Vector3(0f, -342f, 0f);
        // Runs after the slide. bigWinT may have been destroyed during the one second delay and
        // the tween, which is why it is checked for null.
        System.Action onComplete = delegate
        {
            if (bigWinT == null)
            {
                return;
            }
            BigWinTextOrnamentAnimator[] ornaments = bigWinT.GetComponentsInChildren<BigWinTextOrnamentAnimator>();
            foreach (BigWinTextOrnamentAnimator ornament in ornaments)
            {
                ornament.Hide();
            }

            // Under _isSegaOrCymerio the title is hidden before the slide instead, in the branch
            // below.
            if (!GameSettings.instance._isSegaOrCymerio)
            {
                BigWinTextTitle title = bigWinT.GetComponentInChildren<BigWinTextTitle>();
                if (title != null)
                {
                    title.Hide();
                }
            }
            bigWin.StopRays();
        };
        if (GameSettings.instance._isSegaOrCymerio)
        {
            animationTime = 0.5f;
            // The hide offset comes from the current big-win skin instead of the default.
            hidePos = skin._hidePos;
            BigWinTextTitle title = bigWinT.GetComponentInChildren<BigWinTextTitle>();
            if (title != null)
            {
                title.Hide(bigWin._userClicked ? 0f : -1f);
            }
        }
        // The true flag makes the position tween relative, so the default offset moves the
        // transform 342 units down from wherever it is.
        Tweener tween = HOTween.To(bigWinT, animationTime, new TweenParms()
            .Prop("position", hidePos, true)
            .Ease(EaseType.EaseOutCirc)
            .Delay(1f)
            .OnComplete(delegate
            {
                onComplete();
            })
        );
        yield return tween.WaitForCompletion();
    }

    public override IEnumerator Out(CustomBigWin.Message msg, Transform bigWinT, float animTime)
    {
        Vector3 targetScale = new Vector3(0.1f, 0.1f, 0.1f);
        EaseType ease = EaseType.Linear;
        if (GameSettings.instance._isSegaOrCymerio)      //This was the original behaviour everything else uses .8, .1, .Linear
        {
            // Keeps the current x and z scale and flattens y to 0; otherwise the target is a
            // uniform 0.1.
            targetScale = bigWinT.localScale;
            targetScale.y = 0f;
            ease = EaseType.EaseInBack;
        }

        // Easing always comes from the serialized _outEase, and the duration is the animTime
        // passed in.
        Tweener tween = HOTween.To(bigWinT, animTime, new TweenParms()
            .Prop("localScale", targetScale)
            .Ease(_outEase)
        );
        yield return tween.WaitForCompletion();
    }

}
