using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a running period: the time left as text and the part already passed as a fill.
/// </summary>
public class TimerView : MonoBehaviour
{
    public TextBoxProxy _timeLeftText;
    public Image _elapsedFill;

    DateTime _start;
    DateTime _end;
    bool _running;

    /// <summary>
    /// Starts showing the period from start to end (UTC).
    /// </summary>
    public void Fill(DateTime start, DateTime end)
    {
        _start = start;
        _end = end;
        _running = true;
        Refresh();
    }

    void Update()
    {
        if (_running)
        {
            Refresh();
        }
    }

    void Refresh()
    {
        DateTime now = DateTime.UtcNow;
        TimeSpan left = _end - now;
        if (left < TimeSpan.Zero)
        {
            left = TimeSpan.Zero;
            _running = false;
        }
        if (_timeLeftText != null)
        {
            _timeLeftText.text = left.TotalHours >= 1d ? HelperMethods.GetTimerTextSmall(left) : left.ToStringMinutesSeconds();
        }
        if (_elapsedFill != null)
        {
            double total = (_end - _start).TotalSeconds;
            _elapsedFill.fillAmount = total > 0 ? Mathf.Clamp01((float)((now - _start).TotalSeconds / total)) : 1f;
        }
    }
}
