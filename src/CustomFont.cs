using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// A label drawn in one of the game's custom fonts (a TextMeshPro text with the font's sprite
/// asset). _text is what it shows; amounts are written with group separators into _format.
/// _root is the object shown and hidden with the label (the label's own object when unset).
/// </summary>
public class CustomFont : MonoBehaviour
{
    public string _text = string.Empty;
    public string _format = "{0}";
    public GameObject _root;
    public TMP_Text _label;

    string _shownText;

    void Awake()
    {
        if (_label == null)
        {
            _label = GetComponentInChildren<TMP_Text>(true);
        }
        if (_root == null)
        {
            _root = gameObject;
        }
        Refresh();
    }

    void LateUpdate()
    {
        Refresh();
    }

    public void SetActiveRoot(bool active)
    {
        GameObject root = _root != null ? _root : gameObject;
        root.SetActive(active);
    }

    public void SetPriceText(string price)
    {
        _text = price;
        SetActiveRoot(true);
        Refresh();
    }

    public void SetTextSpecial(double value)
    {
        _text = string.Format(CultureInfo.InvariantCulture, _format, value.ToString("N0", CultureInfo.InvariantCulture));
        SetActiveRoot(true);
        Refresh();
    }

    void Refresh()
    {
        if (_label != null && _shownText != _text)
        {
            _shownText = _text;
            _label.text = _text;
        }
    }
}
