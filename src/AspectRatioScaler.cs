/*
 * This measures how far the screen's aspect ratio is from the design ratio (WIDE_AR or TABLET_AR)
 * as a lerp fraction, which the other fitters share. On Awake, it scales this transform toward
 * _maxScale by that fraction.
 */
using UnityEngine;

[System.Obsolete]
public class AspectRatioScaler : MonoBehaviour
{
    public const float WIDE_AR = 1.7778f;
    public const float TABLET_AR = 1.3333f;
    
    [Tooltip("this is the most you want the object to scale, not actually the Math.Max(). probably something like .8")]
    public float _maxScale;

    [Header("OBSOLETE! Use TransformScaler")]
    [Tooltip("if the component was built for widescreen, tick this")]
    public bool _builtForWidescreen = true;
    [Tooltip("if you want it to scale the Y, keep this ticked")]
    public bool _scaleY = true;


    /// <summary>
    /// For example, a widescreen build on a 2048x1536 screen gives a ratio of 1.3333, a difference
    /// of 0.4445 and a fraction of about 1. A wider screen is clamped to 1.7778 first, which gives
    /// 0.
    /// </summary>
    public static float GetLerpRatio(bool builtForWidescreen)
    {
        float arTarget = builtForWidescreen ? WIDE_AR : TABLET_AR;
        float arActual = (float)Screen.width / (float)Screen.height;
        if (arActual > WIDE_AR)
            arActual = WIDE_AR;
		
		// handles phones and floating point issues
		float atMax = Mathf.Abs(arTarget - arActual);
		if (atMax < 0.01)
			return 0f;

        // This equals WIDE_AR minus TABLET_AR, so the distance between those two ratios maps to 1.
        // Ratios narrower than 4:3 can exceed 1.
        float totalDiff = 0.44449997f;
        float lerpPct = atMax / totalDiff;

        return lerpPct;
    }

    public void Awake()
    {
        float lerpPct = GetLerpRatio(_builtForWidescreen);
        float scale = Mathf.Lerp(transform.localScale.x, _maxScale, lerpPct);

        // The lerp starts from the X scale. Y takes the same value only when _scaleY is set, and Z
        // is kept.
        transform.localScale = new Vector3(scale, _scaleY ? scale : transform.localScale.y, transform.localScale.z);
    }
}
