/*
 * Switches the message bar between a text message and the last-win counter; setting a message
 * always hides the last-win root and shows the message again.
 */
using UnityEngine;

/// <summary>
/// The machine's message bar: shows either a message text or the last-win counter.
/// </summary>
public class InformationMessagesSwitcher : MonoBehaviour
{
    public TextBoxProxy _messageText;
    public GameObject _messageRoot;
    public GameObject _lastWinRoot;

    public void ShowMessage(string message)
    {
        if (_messageText != null)
        {
            _messageText.text = message;
        }
        SetLastWinShown(false);
    }

    public void SetLastWinShown(bool shown)
    {
        if (_lastWinRoot != null)
        {
            _lastWinRoot.SetActive(shown);
        }
        // Without a message root, the text's own object is toggled instead, so the message still
        // hides while the last win shows.
        if (_messageRoot != null)
        {
            _messageRoot.SetActive(!shown);
        }
        else if (_messageText != null)
        {
            _messageText.gameObject.SetActive(!shown);
        }
    }
}
