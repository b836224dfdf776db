using DG.Tweening;
using UnityEngine;

/// <summary>
/// The lobby's machine selection panel (on the lobby object): Show brings it up over the map.
/// </summary>
public class UILobbyContainer : MonoBehaviour
{
    public CanvasGroup _group;
    public float _fadeTime = 0.25f;

    public void Show()
    {
        gameObject.SetActive(true);
        if (UILobby.instance != null && UILobby.instance.gameObject == gameObject)
        {
            UILobby.instance.Show();
        }
        CanvasGroup group = _group != null ? _group : GetComponent<CanvasGroup>();
        if (group != null)
        {
            DOTween.Kill(group);
            group.alpha = 0f;
            group.blocksRaycasts = true;
            DOTween.To(() => group.alpha, a => group.alpha = a, 1f, _fadeTime).SetTarget(group);
        }
    }
}
