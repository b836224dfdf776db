/*
 * On Awake, this moves the RectTransform's sizeDelta once toward _lerpTarget by the aspect-ratio
 * fraction from AspectRatioScaler. It does nothing when there is no RectTransform.
 */
using UnityEngine;

[System.Obsolete]
public class AspectRatioSizeDeltaFitter : MonoBehaviour
{
    [Tooltip("this is the most you want the object to change size, not actually the Math.Max().")]
    public Vector2 _lerpTarget;

    [Header("OBSOLETE! Use TransformScaler")]
    [Tooltip("if the component was built for widescreen, tick this")]
    public bool _builtForWidescreen = true;

    public void Awake()
    {
        float lerpPct = AspectRatioScaler.GetLerpRatio(_builtForWidescreen);
        var rect = this.gameObject.GetComponent<RectTransform>();
        if (rect != null)
        {
            // _lerpTarget is an absolute size, and Vector2.Lerp clamps the fraction to 1.
            rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, _lerpTarget, lerpPct);
        }
    }
}
