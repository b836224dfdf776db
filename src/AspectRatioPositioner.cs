/*
 * On Awake, this moves the local position once toward _lerpTarget by the aspect-ratio fraction
 * from AspectRatioScaler.
 */
using UnityEngine;

[System.Obsolete]
public class AspectRatioPositioner : MonoBehaviour
{
    [Tooltip("this is the most you want the object to scale, not actually the Math.Max(). probably something like .8")]
    public Vector3 _lerpTarget;

    [Header("OBSOLETE! Use TransformScaler")]
    [Tooltip("if the component was built for widescreen, tick this")]
    public bool _builtForWidescreen = true;

    public void Awake()
    {
        float lerpPct = AspectRatioScaler.GetLerpRatio(_builtForWidescreen);

        // The target is an absolute local position, not an offset. Vector3.Lerp clamps the
        // fraction to 1, so the object never passes _lerpTarget.
        transform.localPosition = Vector3.Lerp(transform.localPosition, _lerpTarget, lerpPct);
    }
}
