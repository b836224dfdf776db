using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One odometer wheel; ten digit steps span 0 to _yMax, and positions wrap modulo _yMax.
/// </summary>
public class JackpotCounterDigit : MonoBehaviour
{
    public TextBoxProxy _digitText;
    public float _yStart; //STARTING Y
    public float _yMax; //FINAL Y
    public GameObject _comma;
    public bool _snapToGrid; //DO WE NEED TO SNAP

    RectTransform _rt;
    float _yStep; //THE STEP TO MOVE THE DIGIT
    float _ySnap; //THE AMOUNT TO SNAP TO THE COORDS
    float _y //INTERNAL Y VALUE
    {
        get { return _yFree; }
        set
        {
            _yFree = value;
            if (_rt != null)
            {
                // Snapping rounds to a tenth of a digit step, so a wheel never rests between grid
                // lines.
                _rt.anchoredPosition = new Vector2(_rt.anchoredPosition.x, _snapToGrid ? Mathf.Round(value / _ySnap) * _ySnap : value);
            }
        }
    }
    Tweener _tweener; //WEATHER WE ARE SCROLLING
    bool _isScrolling;
    bool _reverse; //TRUE IF WE NEED TO GO IN THE OTHER DIRECTION
    float _yFree;
    string _startText;
    bool _dollarSign;
    bool _visible;


    void Awake()
    {
        _visible = true;
        _rt = GetComponent<RectTransform>();
        // Ten digits share the full height, so each step is _yMax/10.
        _yStep = _yMax / 10f; //EACH STEP AFTER
        _ySnap = _yStep / 10f; //THE SNAP WILL BE THE EASE AFTER AND DIVIDED
        _startText = _digitText._tmProUGUI.text;
    }

    /// <summary>
    /// If the Jackpot count is going up, change to down, or visa versa
    /// </summary>
    public void ToggleScrollDirection()
    {
        // Every position value is negated so the same wrap and distance maths run in the opposite
        // direction.
        _reverse = !_reverse;
        _y = -_y;
        _yStep = -_yStep;
        _ySnap = -_ySnap;
        _yStart = -_yStart;
        _yMax = -_yMax;
    }

    /// <summary>
    /// Change to dollar sign
    /// </summary>
    public void SetDollarSign()
    {
        ResetText();
        if (_comma != null)
        {
            _comma.SetActive(false);
        }
        // In classic mode without lights the dollar sign sits half a snap lower.
        _y = GameSettings.instance._isClassic && !GameSettings.instance._isLights ? -_ySnap/2f : 0;
        _digitText.text = "$";
        _dollarSign = true;
    }

    public void SetVisisble(bool visible)
    {
        _visible = visible;
        _digitText.gameObject.SetActive(visible);
        if (_comma != null)
        {
            _comma.SetActive(visible);
        }
    }

    public void ResetText()
    {
        if (_tweener != null)
        {
            _tweener.Kill();
        }
        _y = 0;
        SetVisisble(true);
        _digitText.text = _startText;
        _dollarSign = false;
    }

    public void ScrollToDigit(long digit, float animTime, bool forceCycle = false)
    {
        // A wheel that showed a dollar sign or was hidden is restored before scrolling.
        if (_dollarSign || !_digitText.enabled || !_visible)
        {
            ResetText();
        }
        Scroll(GetDistanceToDigit(digit, forceCycle), animTime, !forceCycle);
    }

    /// <summary>
    /// Perform Scroll animation
    /// </summary>
    public void Scroll(float distance, float animTime, bool linear = true)
    {
        if (_tweener != null)
        {
            _tweener.Kill();
        }

        if (animTime <= 0)
        {
            _y += distance;
            // Wrapping keeps _y inside one cycle, so digit 9 to 0 rolls forward instead of
            // rewinding.
            _y = _y % _yMax;
        }
        else
        {
            // The tween runs past _yMax and the setter wraps each frame, so the wheel keeps
            // turning the same way.
            _tweener = DOTween.To(() => _y, setter: value => _y = value % _yMax, endValue: _y + distance, duration: animTime)
                .SetEase(linear ? Ease.Linear : Ease.OutQuint)
                .OnComplete(() => _tweener = null);
        }
    }

    private float GetDistanceToDigit(long digit, bool forceCycle)
    {
        float y = digit * _yStep;
        // Adds a full turn when the target lies behind the wheel (0.1 tolerance), so wheels never
        // spin backward; forceCycle always adds one.
        if (forceCycle ||
               (_reverse == false && _y < (y - 0.1f)) ||
               (_reverse == true && _y > (y + 0.1f)))
        {
            y += _yMax;
        }
        return y - _y;
    }
}
