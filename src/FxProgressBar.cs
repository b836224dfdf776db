/*
 * Drives a horizontal progress bar made of several UI pieces that DOTween moves together: a
 * reference image whose width follows the value, a masked outline sprite, a right-edge marker and
 * a strip of fill stars. Awake must run before SetValue, because it caches the mask, gives it its
 * own material and works out the value range. SetValue scales a 0..1 fraction into that range and
 * tweens every piece. IncreaseBar reads the current value back from the _RefValue marker.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[ExecuteInEditMode]
public class FxProgressBar : MonoBehaviour
{
    [Header("FX GameObjects")]
    public Transform _BarRightSide;
    public Transform _BarFillStars;
    public GameObject _SpriteOutlineMaskGameObject;

    [Header("Reference Image")]
    public RectTransform _RefBarImage;
    public Transform _RefValue;
    public float _maxValue;
    public float _minValue;
    public bool _useNonZeroMin;

    RectTransform _BarProgressRect;
    float _range;
    Image _image;
    float _maxIntensity;
    Vector3 _barFillStartsOriginalPos;
    Material _progressBarMat;
    private bool _hasOutlineIntensity;

    [Header("Tween settings")]
    public float _easeTime = 0.5f;
    public Ease _easeType = Ease.Linear;

    void Awake()
    {
        _BarProgressRect = _SpriteOutlineMaskGameObject.GetComponent<RectTransform>();
        _image = _SpriteOutlineMaskGameObject.GetComponent<Image>();
        // Copying the material keeps the outline-intensity tweens on this bar only, not on other
        // Images that share the asset.
        _progressBarMat = new Material(_image.material);
        _image.material = _progressBarMat;
        _hasOutlineIntensity = _progressBarMat.HasProperty("_OutlineIntensity");
        if (_hasOutlineIntensity)
        {
            _maxIntensity = _progressBarMat.GetFloat("_OutlineIntensity");
            _progressBarMat.SetFloat("_OutlineIntensity", 0);
        }
        // With _useNonZeroMin the span is max minus min, so min 20 and max 120 give 100; otherwise
        // the span is max itself.
        _range = _useNonZeroMin ? _maxValue - _minValue : _maxValue;
        _barFillStartsOriginalPos = _BarFillStars.transform.localPosition;
        _BarProgressRect.gameObject.SetActive(false);
    }
    
    // SetValue with easing
    public void SetValue(float amount, bool immediate = false, bool showVfxOverride = true)
    {
        // Each call starts with the mask hidden and the outline at zero; the mask comes back only
        // for a positive scaled value when VFX are allowed.
        _BarProgressRect.gameObject.SetActive(false);
        if (_hasOutlineIntensity)
        {
            _progressBarMat.SetFloat("_OutlineIntensity", 0);
        }
        // The fraction becomes an absolute value, so with range 100 and min 20, 0.5 becomes 50 and
        // then 70.
        amount *= _range; // increase progress bar based on amount% pass from param
        if (_useNonZeroMin)
        {
            amount += _minValue;
        }

        // The marker is placed here at once rather than tweened, so IncreaseBar can read the value
        // back straight away.
        var _position = amount * _RefBarImage.transform.localScale.x;

        var playEffect = showVfxOverride && amount > 0;
        _RefValue.transform.localPosition = new Vector3(_position, _BarRightSide.transform.localPosition.y, _BarRightSide.transform.localPosition.z);

        var easeTime = _easeTime;
        if (immediate)
        {
            easeTime = 0;
        }

        if (playEffect)
        {
            _BarProgressRect.gameObject.SetActive(true);
        }

        _RefBarImage.DOSizeDelta(new Vector2(amount, _RefBarImage.rect.height), easeTime).SetEase(_easeType);

        ChangeProgressShaderIntensity(_maxIntensity);
        // The net shift is minus half of _position from the stored start x, so a _position of 200
        // moves the strip 100 left.
        _BarFillStars.DOLocalMoveX(_barFillStartsOriginalPos.x + (_position / 2) - _position, easeTime).SetEase(_easeType);
        _BarFillStars.DOScaleX(_position / 600f, easeTime).SetEase(_easeType);
        _BarProgressRect.DOSizeDelta(new Vector2(_position, _RefBarImage.rect.height), easeTime).SetEase(_easeType);
        _BarRightSide.DOLocalMoveX(_position, easeTime).SetEase(_easeType);
    }

    public void IncreaseBar(float value)
    {
        // This reverses SetValue's placement: marker 140 at scale 2 with min 20 gives 50, and
        // adding 10 with range 100 gives 0.6.
        float current = _RefValue.transform.localPosition.x / _RefBarImage.transform.localScale.x;
        if (_useNonZeroMin)
        {
            current -= _minValue;
        }
        float amount = (current + value) / _range;
        this.SetValue(Mathf.Clamp(amount, 0f, 1f), false, true);
    }

    public void ResetBar()
    {
        this.SetValue(0, false, true);
    }

    public void ChangeProgressShaderIntensity(float value)
    {
        if (_hasOutlineIntensity)
        {
            _progressBarMat.DOFloat(value, "_OutlineIntensity", _easeTime * 2).SetEase(_easeType).SetLoops(2, LoopType.Yoyo);
        }
    }
}
