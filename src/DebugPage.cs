using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One page of the debug panel: lays its buttons out under its content root in order.
/// </summary>
public class DebugPage : MonoBehaviour
{
    public Transform _content;

    public void Setup(List<DebugButton> buttons)
    {
        Transform root = _content != null ? _content : transform;
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i] != null)
            {
                buttons[i].transform.SetParent(root, false);
                buttons[i].transform.SetAsLastSibling();
            }
        }
    }
}
