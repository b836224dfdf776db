using System;
using UnityEngine;

/// <summary>
/// Counts down to the start of a period and then to its end; shows "Ended" afterwards.
/// </summary>
public class CountdownTimer : MonoBehaviour
{
    public TextBoxProxy _text;
    public string _startsInFormat = "Starts in {0}";
    public string _endsInFormat = "Ends in {0}";
    public string _endedText = "Ended";

    DateTime _start;
    DateTime _end;
    bool _running;

    /// <summary>
    /// Starts counting for the period from start to end (UTC).
    /// </summary>
    public void StartTimer(DateTime start, DateTime end)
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
        if (_text == null)
        {
            return;
        }
        DateTime now = ServerTimeManager.instance != null ? ServerTimeManager.instance.GetServerTimeUtcNow() : DateTime.UtcNow;
        if (now < _start)
        {
            _text.text = string.Format(_startsInFormat, HelperMethods.GetTimerTextSmall(_start - now));
        }
        else if (now < _end)
        {
            _text.text = string.Format(_endsInFormat, HelperMethods.GetTimerTextSmall(_end - now));
        }
        else
        {
            _text.text = _endedText;
            _running = false;
        }
    }
}
