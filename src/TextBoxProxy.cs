using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One place to set a label whatever text component draws it: TextMeshPro, TextMeshProUGUI, UI
/// Text, TextMesh or a CustomFont on the same object (or assigned), plus optional child texts
/// that repeat it. Text set before the proxy has found its components is kept and applied once
/// it has.
/// </summary>
public class TextBoxProxy : MonoBehaviour
{
    public TextMeshPro _tmpro;
    public TextMeshProUGUI _tmProUGUI;
    public Text _uiText;
    public TextMesh _textMesh;
    public CustomFont _sf;

    public bool _useChildTexts;
    public TMP_Text[] _childTexts;

    protected string _value;
    protected bool _initialized;
    protected bool _waitingForTextSet;

    protected virtual void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        if (_tmpro == null) { _tmpro = GetComponent<TextMeshPro>(); }
        if (_tmProUGUI == null) { _tmProUGUI = GetComponent<TextMeshProUGUI>(); }
        if (_uiText == null) { _uiText = GetComponent<Text>(); }
        if (_textMesh == null) { _textMesh = GetComponent<TextMesh>(); }
        if (_sf == null) { _sf = GetComponent<CustomFont>(); }
        _initialized = true;

        if (_waitingForTextSet)
        {
            // The value was already prepared by the setter; it only waited for the targets.
            _waitingForTextSet = false;
            ApplyValue();
        }
        else
        {
            _value = ReadTargetText();
        }
    }

    public virtual string text
    {
        get
        {
            if (!_initialized && !_waitingForTextSet)
            {
                Initialize();
            }
            return _value;
        }
        set
        {
            _value = value;
            if (!_initialized) { _waitingForTextSet = true; return; }
            ApplyValue();
        }
    }

    void ApplyValue()
    {
        if (_useChildTexts && _childTexts != null)
        {
            for (int i = 0; i < _childTexts.Length; i++)
            {
                if (_childTexts[i] != null) { _childTexts[i].text = _value; }
            }
        }

        if (_tmpro != null) { _tmpro.text = _value; }
        if (_tmProUGUI != null) { _tmProUGUI.text = _value; }
        if (_uiText != null) { _uiText.text = _value; }
        if (_textMesh != null) { _textMesh.text = _value; }
        if (_sf != null) { _sf._text = _value; }
    }

    /// <summary>
    /// The colour of the first text component; setting it colours them all.
    /// </summary>
    public Color color
    {
        get
        {
            Initialize();
            if (_tmpro != null) { return _tmpro.color; }
            if (_tmProUGUI != null) { return _tmProUGUI.color; }
            if (_uiText != null) { return _uiText.color; }
            if (_textMesh != null) { return _textMesh.color; }
            if (_useChildTexts && _childTexts != null)
            {
                for (int i = 0; i < _childTexts.Length; i++)
                {
                    if (_childTexts[i] != null) { return _childTexts[i].color; }
                }
            }
            return Color.white;
        }
        set
        {
            Initialize();
            if (_tmpro != null) { _tmpro.color = value; }
            if (_tmProUGUI != null) { _tmProUGUI.color = value; }
            if (_uiText != null) { _uiText.color = value; }
            if (_textMesh != null) { _textMesh.color = value; }
            if (_useChildTexts && _childTexts != null)
            {
                for (int i = 0; i < _childTexts.Length; i++)
                {
                    if (_childTexts[i] != null) { _childTexts[i].color = value; }
                }
            }
        }
    }

    /// <summary>
    /// Font size of the text components.
    /// </summary>
    public float Size
    {
        set
        {
            Initialize();
            if (_tmpro != null) { _tmpro.fontSize = value; }
            if (_tmProUGUI != null) { _tmProUGUI.fontSize = value; }
            if (_uiText != null) { _uiText.fontSize = Mathf.RoundToInt(value); }
            if (_textMesh != null) { _textMesh.fontSize = Mathf.RoundToInt(value); }
        }
    }

    /// <summary>
    /// Largest font size: the top of the auto-size range where auto sizing is on, otherwise a cap
    /// on the font size.
    /// </summary>
    public float MaxSize
    {
        set
        {
            Initialize();
            CapSize(_tmpro, value);
            CapSize(_tmProUGUI, value);
            if (_uiText != null)
            {
                int max = Mathf.RoundToInt(value);
                if (_uiText.resizeTextForBestFit) { _uiText.resizeTextMaxSize = max; }
                else if (_uiText.fontSize > max) { _uiText.fontSize = max; }
            }
            if (_textMesh != null && _textMesh.fontSize > value) { _textMesh.fontSize = Mathf.RoundToInt(value); }
        }
    }

    static void CapSize(TMP_Text tmp, float max)
    {
        if (tmp == null)
        {
            return;
        }
        if (tmp.enableAutoSizing)
        {
            tmp.fontSizeMax = max;
        }
        else if (tmp.fontSize > max)
        {
            tmp.fontSize = max;
        }
    }

    public static void SafeSetText(TextBoxProxy textBox, string text)
    {
        if (textBox != null)
        {
            textBox.text = text;
        }
    }

    /// <summary>
    /// Tweens the alpha of the text colour to endAlpha.
    /// </summary>
    public Tweener DOFade(float endAlpha, float duration)
    {
        return DOTween.To(() => color.a, a => SetAlpha(a), endAlpha, duration).SetTarget(this);
    }

    /// <summary>
    /// Fades the text to alpha over time (at once for a time of 0); with from, the text instead
    /// starts at alpha and fades back to its current alpha.
    /// </summary>
    public void FadeColor(float alpha, float time, bool from = false)
    {
        DOTween.Kill(this);
        if (time <= 0f)
        {
            if (!from)
            {
                SetAlpha(alpha);
            }
            return;
        }
        Tweener tween = DOFade(alpha, time);
        if (from)
        {
            tween.From();
        }
    }

    void SetAlpha(float alpha)
    {
        Color c = color;
        c.a = alpha;
        color = c;
    }

    string ReadTargetText()
    {
        if (_tmpro != null) { return _tmpro.text; }
        if (_tmProUGUI != null) { return _tmProUGUI.text; }
        if (_uiText != null) { return _uiText.text; }
        if (_textMesh != null) { return _textMesh.text; }
        if (_sf != null) { return _sf._text; }
        return _value;
    }
}
