/*
 * On Awake, this moves the GridLayoutGroup's cell size and/or spacing toward the target values by
 * the aspect-ratio fraction from AspectRatioScaler. It runs once and does nothing when there is no
 * grid.
 */
using UnityEngine;
using UnityEngine.UI;

public class AspectRatioGridFitter : MonoBehaviour
{
    [Space(10)]
    public bool adjustCellSize;
    [Tooltip("this is the most you want the object to change size, not actually the Math.Max().")]
    public Vector2 _cellSizeTarget;

    public bool adjustSpacing;
    public Vector2 _spacingTarget;

    [Tooltip("if the component was built for widescreen, tick this")]
    public bool _builtForWidescreen = true;


    void Awake()
    {
        float lerpPct = AspectRatioScaler.GetLerpRatio(_builtForWidescreen);

        GridLayoutGroup grid = this.gameObject.GetComponent<GridLayoutGroup>();
        if (grid != null)
        {
            if (adjustCellSize)
            {
                // For example, a cell size of 100 with a target of 80 and a fraction of 0.5 gives
                // 90. At the design aspect ratio the fraction is 0 and the size is unchanged.
                grid.cellSize = Vector2.Lerp(grid.cellSize, _cellSizeTarget, lerpPct);
            }
            
            if (adjustSpacing)
            {
                grid.spacing = Vector2.Lerp(grid.spacing, _spacingTarget, lerpPct);
            }
        }
    }
}
