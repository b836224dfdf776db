using UnityEngine;

/// <summary>
/// The bonus fill bar of a machine: the value (0..1) is drawn either by the effect bar or by a
/// plain progress bar; _targetPos is where collected symbols fly to.
/// </summary>
public class FillBar : MonoBehaviour
{
    public bool _useFxProgressBar;
    public FxProgressBar _fxProgressBar;
    public ProgressBarControlBase _progress;
    public Transform _targetPos;
    public GameObject _fillFx;

    public void SetValue(float value, bool immediate = false)
    {
        if (_useFxProgressBar)
        {
            if (_fxProgressBar != null)
            {
                _fxProgressBar.SetValue(value, immediate);
            }
        }
        else if (_progress != null)
        {
            _progress.SetValue(value, immediate);
        }
    }

    /// <summary>
    /// Shows or hides the effect played while the bar is full.
    /// </summary>
    public void ShowBarFillFX(bool show)
    {
        if (_fillFx != null)
        {
            _fillFx.SetActive(show);
        }
    }
}
