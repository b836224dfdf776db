using UnityEngine;

/// <summary>
/// Fades a machine's extra UI: sets the alpha of the canvas groups it controls.
/// </summary>
public class UIAlphaAnimator : MonoBehaviour
{
    public CanvasGroup[] _groups;

    public void SetAlpha(float alpha)
    {
        if (_groups == null)
        {
            return;
        }
        for (int i = 0; i < _groups.Length; i++)
        {
            if (_groups[i] != null)
            {
                _groups[i].alpha = alpha;
            }
        }
    }
}
