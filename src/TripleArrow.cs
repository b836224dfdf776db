/*
 * Animates a row of tk2d sprite arrows as a staggered fade-in, fade-out chase that loops while the
 * object is enabled.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Holoville.HOTween;

public class TripleArrow : MonoBehaviour {   

    public tk2dSprite[] _arrows;
    private const float ARROW_SPEED = 1;

    private void OnEnable()
    {
        foreach(tk2dSprite _arrow in _arrows)
        {
            _arrow.color = new Color(1,1,1,0);
        }
        StartCoroutine(AnimateArrows());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void FadeOut(float time)
    {
        StopAllCoroutines();
        foreach(tk2dSprite _arrow in _arrows)
        {
            HOTween.To(_arrow, time, new TweenParms().Prop("color", new Color(1,1,1,0)).Ease(EaseType.Linear));
        }
    }

    private IEnumerator AnimateArrows()
    {
        // The stagger spreads the start times over 80% of one ARROW_SPEED unit; with three arrows
        // it is about 0.267 s, so they start at 0, 0.267 and 0.533 s.
        float delay = (1 / (float)_arrows.Length) * ARROW_SPEED * 0.8f;

        for(int i = 0; i < _arrows.Length; i ++)
        {
            tk2dSprite _arrow = _arrows[i];
            _arrow.color = new Color(1,1,1,0);
            StartCoroutine(AnimateArrow(_arrow, delay*i));
        }

        yield break;
    }

    private IEnumerator AnimateArrow(tk2dSprite arrow, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Each cycle fades in over 0.75 s, stays fully visible for 0.5 s, fades out over 1 s and
        // then waits 0.1 s more, giving a 2.35 s period.
        while (true)
        {
            HOTween.To(arrow, 0.75f * ARROW_SPEED, new TweenParms().Prop("color", new Color(1,1,1,1)).Ease(EaseType.Linear));
            yield return new WaitForSeconds(1.25f * ARROW_SPEED);
            HOTween.To(arrow, ARROW_SPEED, new TweenParms().Prop("color", new Color(1,1,1,0)).Ease(EaseType.Linear));
            yield return new WaitForSeconds(1.1f * ARROW_SPEED);
        }
    }
}
