using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A text that pops in, holds and flies off, then removes itself. Instantiated from its prefab
/// for each showing.
/// </summary>
public class FlyingText : MonoBehaviour
{
    public float _popTime = 0.3f;
    public float _holdTime = 1f;
    public float _flyTime = 0.5f;
    public Vector3 _flyOffset = new Vector3(0f, 300f, 0f);

    /// <summary>
    /// onShown runs once the text has popped in, onDone after it has flown off and is removed.
    /// </summary>
    public void PlayAnimation(Action onShown, Action onDone)
    {
        StartCoroutine(AnimateCor(onShown, onDone));
    }

    IEnumerator AnimateCor(Action onShown, Action onDone)
    {
        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;
        yield return transform.DOScale(scale, _popTime).SetEase(Ease.OutBack).WaitForCompletion();
        if (onShown != null)
        {
            onShown();
        }
        yield return new WaitForSeconds(_holdTime);
        yield return transform.DOMove(transform.position + _flyOffset, _flyTime).SetEase(Ease.InCubic).WaitForCompletion();
        if (onDone != null)
        {
            onDone();
        }
        Destroy(gameObject);
    }
}
