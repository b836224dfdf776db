/*
 * Base for progress bars that keep a value inside [_valueMin, _valueMax] and pass its fraction of
 * that range to subclass drawing methods. Drawing is either instant or animated with the
 * configured ease, time and delay. SetValue and SetValueRange both clamp and redraw, and any
 * running tween is completed first.
 */
using UnityEngine;
using DG.Tweening;

public abstract class TweenProgressBarControl : ProgressBarControlBase
{
    public Ease _easeType = Ease.Linear;
    public float _easeTime = 0.5f;

    public float _delay;

    public float _valueMin;
    public float _valueMax = 1;
    public float _valueCur;

    public bool _updateText;
    public bool _showTextAsPercentage;
    public TextBoxProxy _text;

    protected Tween _tween;

    /// <summary>
    /// the float value between _valueMin and valueMax
    /// </summary>
    public float _percent
    {
        // With min 10, max 20 and current 15 this gives 0.5.
        get { return (_valueCur - _valueMin) / (_valueMax - _valueMin); }
    }

    protected abstract void UpdateViewInstant(float percent);
    protected abstract void UpdateViewAnimated(float percent, float overrideDelay);

    protected void StopTween()
    {
        if (_tween != null)
        {
            // Complete jumps the old tween to its end before a new update starts, rather than
            // leaving the bar partway.
            _tween.Complete();
            _tween = null;
        }
    }

    void Update()
    {
        if (_updateText && _text != null)
        {
            if (_showTextAsPercentage)
            {
                // Uses _percent, so the shown percent matches the bar's fraction of the range.
                _text.text = (_percent * 100f).ToString("N0") + "%";
            }
            else
            {
                _text.text = string.Format("{0}/{1}", _valueCur.ToString("N0"), (_valueMax - _valueMin).ToString("N0"));
            }
        }
	}

    public override void SetValueRange(float minVal, float maxVal)
    {
        // An empty range is widened by one so _percent does not divide by zero; SetValueRange(5,
        // 5) becomes 5 to 6.
        if (minVal == maxVal)
        {
            maxVal++;
        }

        _valueMin = minVal;
        _valueMax = maxVal;

        // Setting the current value again clamps it into the new range and redraws.
        SetValue(_valueCur);
    }

    public override void SetValue(float newValue, bool immediate = false, float overrideDelay = 0)
    {
        _valueCur = Mathf.Clamp(newValue, _valueMin, _valueMax);

        UpdateView(_percent, immediate, overrideDelay);
    }

    protected void UpdateView(float percent, bool immediate = false, float overrideDelay = 0)
    {
        StopTween();
        if (immediate)
        {
            UpdateViewInstant(percent);
        }
        else
        {
            UpdateViewAnimated(percent, overrideDelay);
        }
    }
}
