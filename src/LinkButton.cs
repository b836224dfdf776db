/*
 * A link button under an FAQ answer. Init stores the link data and the window and wires the click.
 * A click opens the URL if one is set; otherwise it asks the window to show the entry with the
 * tag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A link under an FAQ answer: opens a web page, or jumps to the FAQ entry with a tag.
/// </summary>
public class LinkButton : MonoBehaviour
{
    [Serializable]
    public class Data
    {
        public enum Style
        {
            Normal,
            Link,
        }

        public Style _style;
        public string _text;
        public string _url;
        public string _tag;
    }

    public TextBoxProxy _label;
    public Button _button;

    Data _data;
    FaqWindow _window;

    public void Init(Data data, FaqWindow window)
    {
        _data = data;
        _window = window;
        if (_label != null)
        {
            _label.text = data._text;
        }
        if (_button == null)
        {
            _button = GetComponent<Button>();
        }
        if (_button != null)
        {
            // Removing before adding keeps one listener, even when the same button is initialised
            // again for another entry.
            _button.onClick.RemoveListener(OnClick);
            _button.onClick.AddListener(OnClick);
        }
    }

    public void OnClick()
    {
        if (_data == null)
        {
            return;
        }
        // A URL takes precedence: the tag is used only when the URL is empty, and only if a window
        // was given.
        if (!string.IsNullOrEmpty(_data._url))
        {
            Application.OpenURL(_data._url);
        }
        else if (!string.IsNullOrEmpty(_data._tag) && _window != null)
        {
            _window.ShowPageWithTag(_data._tag);
        }
    }
}
