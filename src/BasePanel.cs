using System;
using UnityEngine;

/// <summary>
/// One switchable part of a window's content; the window shows one panel at a time.
/// </summary>
[Serializable]
public class BasePanel
{
    public GameObject _root;

    public void SetActive(bool active)
    {
        if (_root != null)
        {
            _root.SetActive(active);
        }
    }
}
