using DG.Tweening;
using UnityEngine;

/// <summary>
/// The lobby's level map: a node per level and a marker on the player's level, which walks to
/// the new level after a level-up (_showLevelUp) the next time the map shows.
/// </summary>
public class UILobbyMap : MonoBehaviour
{
    public static UILobbyMap instance;

    /// <summary>
    /// Set when a level was gained; the next Show animates the marker to it.
    /// </summary>
    public static bool _showLevelUp;

    public RectTransform[] _levelNodes;
    public RectTransform _playerMarker;
    public float _moveTime = 1f;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Shows the map; when a theme is about to open the marker is placed without animating.
    /// </summary>
    public static void Show(bool hasThemeToPlay)
    {
        if (instance == null)
        {
            return;
        }
        instance.gameObject.SetActive(true);
        bool animate = _showLevelUp && !hasThemeToPlay;
        _showLevelUp = false;
        instance.MoveMarker(!animate);
    }

    public static void Hide()
    {
        if (instance != null)
        {
            instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the marker on the player's current level.
    /// </summary>
    public void UpdatePosition()
    {
        MoveMarker(true);
    }

    /// <summary>
    /// Opens the machine selection for a level of the map (-1: the player's level); with a theme
    /// given, that machine is opened.
    /// </summary>
    public void ShowSlotMachineSelection(int levelIndex, bool immediately, string themeId, bool tryEnterTournament)
    {
        if (QuestManager.instance != null)
        {
            QuestManager.instance.SetLevelIndex(levelIndex);
        }
        if (UILobby.instance == null)
        {
            return;
        }
        UILobbyContainer container = UILobby.instance.GetComponent<UILobbyContainer>();
        if (container != null)
        {
            container.Show();
        }
        if (!string.IsNullOrEmpty(themeId))
        {
            UILobby.instance.SelectTheme(themeId, true, 0f, immediately, tryEnterTournament, true, null);
        }
    }

    void MoveMarker(bool immediately)
    {
        if (_playerMarker == null || _levelNodes == null || _levelNodes.Length == 0 || DataPersister.instance == null || DataPersister.instance._data == null)
        {
            return;
        }
        int index = Mathf.Clamp((int)DataPersister.instance._data.xpLevel - 1, 0, _levelNodes.Length - 1);
        RectTransform node = _levelNodes[index];
        if (node == null)
        {
            return;
        }
        DOTween.Kill(_playerMarker);
        if (immediately)
        {
            _playerMarker.position = node.position;
        }
        else
        {
            _playerMarker.DOMove(node.position, _moveTime).SetEase(Ease.InOutCubic).SetTarget(_playerMarker);
        }
    }
}
