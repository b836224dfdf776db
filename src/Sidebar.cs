using DG.Tweening;
using UnityEngine;

/// <summary>
/// The side menu window. While it is open the lobby slides aside to make room for it; entries
/// that only make sense in the lobby are hidden in a machine.
/// </summary>
public class Sidebar : WindowV2
{
    const float SLIDE_DISTANCE = 300f;
    const float SLIDE_TIME = 0.3f;

    public static Sidebar instance;

    public GameObject[] _lobbyOnlyEntries;

    static Transform _slidRoot;
    static Vector3 _slidRootPosition;

    protected override void OnBeforeShow()
    {
        instance = this;
    }

    public void Setup(bool inLobby)
    {
        if (_lobbyOnlyEntries == null)
        {
            return;
        }
        for (int i = 0; i < _lobbyOnlyEntries.Length; i++)
        {
            if (_lobbyOnlyEntries[i] != null)
            {
                _lobbyOnlyEntries[i].SetActive(inLobby);
            }
        }
    }

    protected override void OnAfterShow()
    {
        base.OnAfterShow();
        if (UiManager.instance != null && !UiManager.instance.InSlotMachine)
        {
            SlideUiToSidebarState();
        }
    }

    protected override void OnBeforeHide()
    {
        base.OnBeforeHide();
        SlideUiToLobbyState();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Slides the lobby aside for the side menu.
    /// </summary>
    public static void SlideUiToSidebarState()
    {
        if (UILobby.instance == null || UILobby.instance._scrollRectTransform == null)
        {
            return;
        }
        if (_slidRoot == null)
        {
            _slidRoot = UILobby.instance._scrollRectTransform;
            _slidRootPosition = _slidRoot.localPosition;
        }
        DOTween.Kill(_slidRoot);
        _slidRoot.DOLocalMoveX(_slidRootPosition.x + SLIDE_DISTANCE, SLIDE_TIME).SetEase(Ease.OutCubic).SetTarget(_slidRoot);
    }

    /// <summary>
    /// Slides the lobby back to where it was before the side menu opened.
    /// </summary>
    public static void SlideUiToLobbyState()
    {
        if (_slidRoot == null)
        {
            return;
        }
        Transform root = _slidRoot;
        _slidRoot = null;
        DOTween.Kill(root);
        root.DOLocalMoveX(_slidRootPosition.x, SLIDE_TIME).SetEase(Ease.OutCubic).SetTarget(root);
    }
}
