/*
 * Shows a tooltip window when the button is clicked, requested under _windowQueueKey with the
 * Queue busy behaviour. The created window's root is moved to _toolTipTf when that anchor is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomToolTipButton : MonoBehaviour
{
    public Button _button;
    public GameObject _tooltipPrefab;
    public string _windowQueueKey;
    public Transform _toolTipTf;

    private void Awake()
    {
        _button.onClick.AddListener(ShowToolTip);
    }

    public void ShowToolTip()
    {
        WindowManager.instance.TryShowWindow(new WindowRequest(_tooltipPrefab, _windowQueueKey, 0, OnToolTipCreated), BusyBehaviour.Queue);
    }

    private void OnToolTipCreated(WindowV2 window)
    {
        if(_toolTipTf != null)
        {
            window._root.position = _toolTipTf.position;
        }
    }
}
