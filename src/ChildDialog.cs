using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry inside a full-screen window (for example one way to earn coins); its buttons are
/// switched with the window's state.
/// </summary>
public class ChildDialog : MonoBehaviour
{
    public FullScreenWindow _parent;

    public void SetButtonStatus(bool status)
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            button.interactable = status;
        }
    }
}
