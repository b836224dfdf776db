using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button of the debug panel: a label, a click action, and where it may show (lobby, machine
/// or both).
/// </summary>
public class DebugButton : MonoBehaviour
{
    public Button _button;
    public TextBoxProxy _label;

    public OptionsScreenDebugButtons.Visiblity _vis { get; private set; }

    public void Setup(string text, UnityAction onClick, OptionsScreenDebugButtons.Visiblity vis)
    {
        _vis = vis;
        name = "DebugButton " + text.Replace('\n', ' ');
        SetText(text);
        if (_button == null)
        {
            _button = GetComponent<Button>();
        }
        if (_button != null)
        {
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(onClick);
        }
    }

    public void SetText(string text)
    {
        if (_label != null)
        {
            _label.text = text;
        }
    }
}
