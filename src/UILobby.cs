using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's strip of tiles: one per machine (in the order of the theme settings) plus promo
/// event tiles in front. Selecting a tile scrolls to it and opens its machine (downloading it
/// first when needed, with the progress going to the tile). A theme can be queued to open the
/// next time the lobby shows. The memory tier decides how many tiles around the centre keep
/// their art loaded.
/// </summary>
public class UILobby : MonoBehaviour
{
    /// <summary>
    /// A machine's card in the lobby and its button.
    /// </summary>
    public class LobbyCard
    {
        public UITileNew _tile;
        public Button _button;
    }

    const float TILE_WIDTH = 320f;
    const float SCROLL_TIME = 0.4f;
    const float SLIDE_IN_TIME = 0.35f;
    const float SLIDE_IN_STAGGER = 0.08f;

    public static UILobby instance;

    public RectTransform _scrollRectTransform;
    public Vector2 _scrollRectShownPos;
    public Transform _tileRoot;
    public UITileNew _tilePrefab;
    public UITileNew _promoTilePrefab;
    public GameObject _dockedCardMask;
    public bool _instantShow = true;

    public List<UITileNew> _tiles = new List<UITileNew>();
    public bool _loaded;
    public Coroutine _tileSlideCor;
    public int _currentCenteredTheme;
    public float _extraTimeToLoadTilesStart;
    public int _initialTilesInLoadingTrigger;
    public string _tryEnterTournament;

    public event Action _onAfterShow;
    public event Action<SlotMachineLobbyConfig> _onLoadSlotMachine;
    public event Action OnResetTags;

    string _nextThemeToPlay;
    bool _nextThemeImmediately;
    bool _nextThemeTournament;
    bool _locked;
    MemoryTier _memoryTier = MemoryTier.Auto;
    readonly List<UITileNew> _promoTiles = new List<UITileNew>();

    public bool _hasThemeToPlay
    {
        get { return !string.IsNullOrEmpty(_nextThemeToPlay); }
    }

    void Awake()
    {
        instance = this;
        if (_scrollRectTransform != null)
        {
            _scrollRectShownPos = _scrollRectTransform.anchoredPosition;
        }
        if (_tileRoot == null)
        {
            _tileRoot = _scrollRectTransform != null ? (Transform)_scrollRectTransform : transform;
        }
    }

    void Start()
    {
        BuildTiles();
        _loaded = true;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void BuildTiles()
    {
        _tiles.Clear();
        _tiles.AddRange(_tileRoot.GetComponentsInChildren<UITileNew>(true));
        if (_tiles.Count > 0 || _tilePrefab == null || GameSettings.instance == null)
        {
            return;
        }
        ThemeSpecificSettings[] themes = GameSettings.instance._themeSpecificSettings;
        for (int i = 0; i < themes.Length; i++)
        {
            if (themes[i] == null || themes[i]._theme == null)
            {
                continue;
            }
            UITileNew tile = Instantiate(_tilePrefab, _tileRoot, false);
            tile.gameObject.SetActive(true);
            tile._theme = themes[i]._theme;
            tile._isPromo = false;
            _tiles.Add(tile);
        }
    }

    #region Show and hide

    public void Show()
    {
        gameObject.SetActive(true);
        if (_scrollRectTransform != null)
        {
            _scrollRectTransform.anchoredPosition = _scrollRectShownPos;
        }
        SetLockStatus(false);
        ApplyMemoryTier();
        if (_onAfterShow != null)
        {
            _onAfterShow();
        }
        if (_hasThemeToPlay)
        {
            PlayNextTheme();
        }
    }

    public void Hide()
    {
        if (_tileSlideCor != null)
        {
            StopCoroutine(_tileSlideCor);
            _tileSlideCor = null;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// While locked (a machine is loading) tile clicks do nothing.
    /// </summary>
    public void SetLockStatus(bool locked)
    {
        _locked = locked;
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg != null)
        {
            cg.blocksRaycasts = !locked;
        }
    }

    /// <summary>
    /// Clears the lobby back to its first state: queued theme dropped, promo tiles removed, art
    /// released, scrolled to the start.
    /// </summary>
    public void Reset()
    {
        _nextThemeToPlay = null;
        _tryEnterTournament = null;
        for (int i = _promoTiles.Count - 1; i >= 0; i--)
        {
            DestroyPromoTile(_promoTiles[i]);
        }
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (_tiles[i] != null)
            {
                _tiles[i].ClearTile(true, true);
            }
        }
        _currentCenteredTheme = 0;
        ScrollToIndex(0, true);
    }

    /// <summary>
    /// Tells the tiles to refresh their tags (locks, new, event markers).
    /// </summary>
    public void ResetTags()
    {
        if (OnResetTags != null)
        {
            OnResetTags();
        }
    }

    /// <summary>
    /// Tiles slide up into place one after another (the first lobby show).
    /// </summary>
    public IEnumerator SlideInVisibleTiles()
    {
        List<UITileNew> tiles = GetVisibleTilesForSlideIn();
        for (int i = 0; i < tiles.Count; i++)
        {
            Transform t = tiles[i].transform;
            Vector3 rest = t.localPosition;
            t.localPosition = rest + new Vector3(0f, -TILE_WIDTH, 0f);
            t.DOLocalMove(rest, SLIDE_IN_TIME).SetEase(Ease.OutBack).SetTarget(t);
            yield return new WaitForSeconds(SLIDE_IN_STAGGER);
        }
        _tileSlideCor = null;
    }

    /// <summary>
    /// The tiles on screen from the centred one on, with their art loaded, ready to slide in.
    /// </summary>
    public List<UITileNew> GetVisibleTilesForSlideIn()
    {
        List<UITileNew> visible = new List<UITileNew>();
        int count = Mathf.Max(1, GetLoadedRange());
        for (int i = _currentCenteredTheme; i < _tiles.Count && visible.Count < count; i++)
        {
            if (_tiles[i] != null)
            {
                _tiles[i].SetThemeTileArt();
                visible.Add(_tiles[i]);
            }
        }
        return visible;
    }

    /// <summary>
    /// The endless lobby's opening: scrolls in from one tile back onto the centred tile.
    /// </summary>
    public void InfiniteLobbyIntroAnimation()
    {
        ScrollToIndex(_currentCenteredTheme + 1, true);
        ScrollToIndex(_currentCenteredTheme, false);
    }

    /// <summary>
    /// The endless strip: moves the first tile behind the last (toEnd) or the last in front of
    /// the first, so scrolling never reaches an end.
    /// </summary>
    public void MoveFirstOrLastSiblingToOtherEnd(bool toEnd)
    {
        if (_tiles.Count < 2)
        {
            return;
        }
        if (toEnd)
        {
            UITileNew first = _tiles[0];
            _tiles.RemoveAt(0);
            _tiles.Add(first);
            first.transform.SetAsLastSibling();
        }
        else
        {
            UITileNew last = _tiles[_tiles.Count - 1];
            _tiles.RemoveAt(_tiles.Count - 1);
            _tiles.Insert(0, last);
            last.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Shows the mask over the card docked at the side while the strip slides in.
    /// </summary>
    public void SetupMaskForDockedCard()
    {
        if (_dockedCardMask != null)
        {
            _dockedCardMask.SetActive(true);
        }
    }

    #endregion

    #region Themes

    public LobbyCard GetLobbyCard(string themeId)
    {
        UITileNew tile = FindTile(themeId);
        if (tile == null)
        {
            return null;
        }
        return new LobbyCard { _tile = tile, _button = tile.GetComponentInChildren<Button>(true) };
    }

    /// <summary>
    /// Opens a theme's machine: with scrollTo the strip centres its tile first, then after delay
    /// the machine loads (immediately skips the lobby's hide animation). With checkLocked a
    /// machine the player has not unlocked is refused. statusCb gets the download progress
    /// (0..100) of a machine that has to be downloaded first, and -1 when refused.
    /// </summary>
    public void SelectTheme(string themeId, bool scrollTo, float delay, bool immediately, bool tryEnterTournament, bool checkLocked, Action<int> statusCb)
    {
        if (_locked || string.IsNullOrEmpty(themeId) || UiManager.instance == null)
        {
            return;
        }
        SlotMachineLobbyConfig theme = UiManager.instance.GetThemeConfig(themeId);
        if (theme == null)
        {
            FC.Debug.LogError("UILobby.SelectTheme: unknown theme " + themeId);
            if (statusCb != null) { statusCb(-1); }
            return;
        }
        if (checkLocked && IsThemeLocked(themeId))
        {
            FC.Debug.Log("UILobby.SelectTheme: theme is locked " + themeId);
            if (statusCb != null) { statusCb(-1); }
            return;
        }
        if (scrollTo)
        {
            int index = _tiles.IndexOf(FindTile(themeId));
            if (index >= 0)
            {
                ScrollToIndex(index, false);
            }
        }

        bool tournament = tryEnterTournament || _tryEnterTournament == themeId;
        _tryEnterTournament = null;
        StartCoroutine(SelectThemeCor(theme, delay, immediately, tournament, statusCb));
    }

    IEnumerator SelectThemeCor(SlotMachineLobbyConfig theme, float delay, bool immediately, bool tournament, Action<int> statusCb)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        if (!UiManager.instance.ShouldLoadSlotMachine())
        {
            yield break;
        }
        if (_onLoadSlotMachine != null)
        {
            _onLoadSlotMachine(theme);
        }

        if (theme._DlSlot && statusCb != null && DownloadManager.instance != null && !DownloadManager.instance.IsThemeDownloaded(theme._id))
        {
            DownloadRequestCallbackGroup callbacks = new DownloadRequestCallbackGroup();
            callbacks._statusCb = statusCb;
            callbacks._successCb = request =>
            {
                UiManager.instance.HideLobbyAndLoadSlotMachine(theme, immediately, tournament, request);
                return true;
            };
            DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.ThemeSelector, callbacks);
        }
        else
        {
            UiManager.instance.HideLobbyAndLoadSlotMachine(theme, immediately, tournament);
        }
    }

    /// <summary>
    /// Queues a theme to open: at once when the lobby is up, otherwise the next time it shows.
    /// </summary>
    public void SetNextThemeToPlay(string themeId, bool immediately, bool tryEnterTournament)
    {
        _nextThemeToPlay = themeId;
        _nextThemeImmediately = immediately;
        _nextThemeTournament = tryEnterTournament;
        if (gameObject.activeInHierarchy && UiManager.instance != null && !UiManager.instance.InSlotMachine)
        {
            PlayNextTheme();
        }
    }

    void PlayNextTheme()
    {
        string themeId = _nextThemeToPlay;
        _nextThemeToPlay = null;
        SelectTheme(themeId, true, 0f, _nextThemeImmediately, _nextThemeTournament, false, null);
    }

    public bool IsThemeLocked(string themeId)
    {
        if (GameSettings.instance == null || GameSettings.instance._allThemesUnlocked || Brain.instance._vipManagerModel.AllThemesUnlocked || DataPersister.instance == null || DataPersister.instance._data == null)
        {
            return false;
        }
        PersistedData pd = DataPersister.instance._data;
        if (pd.unlockedMachines != null && pd.unlockedMachines.Contains(themeId))
        {
            return false;
        }
        ThemeSpecificSettings[] themes = GameSettings.instance._themeSpecificSettings;
        for (int i = 0; i < themes.Length; i++)
        {
            if (themes[i] != null && themes[i]._theme != null && themes[i]._theme._id == themeId)
            {
                if (themes[i].RequiresLevel())
                {
                    return (int)pd.xpLevel < themes[i]._unlockLevel;
                }
                return themes[i].RequiresKeys();
            }
        }
        return false;
    }

    UITileNew FindTile(string themeId)
    {
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (_tiles[i] != null && _tiles[i]._theme != null && _tiles[i]._theme._id == themeId)
            {
                return _tiles[i];
            }
        }
        return null;
    }

    void ScrollToIndex(int index, bool immediately)
    {
        if (_scrollRectTransform == null || _tiles.Count == 0)
        {
            return;
        }
        index = Mathf.Clamp(index, 0, _tiles.Count - 1);
        _currentCenteredTheme = index;
        Vector2 target = _scrollRectShownPos + new Vector2(-index * TILE_WIDTH, 0f);
        RectTransform rt = _scrollRectTransform;
        DOTween.Kill(rt);
        if (immediately)
        {
            rt.anchoredPosition = target;
        }
        else
        {
            DOTween.To(() => rt.anchoredPosition, p => rt.anchoredPosition = p, target, SCROLL_TIME).SetEase(Ease.OutCubic).SetTarget(rt);
        }
        ApplyMemoryTier();
    }

    #endregion

    #region Promo tiles

    /// <summary>
    /// Replaces the promo event tiles with one per promo, in front of the machines.
    /// </summary>
    public void SetPromoTiles(List<PromoInfo> promos)
    {
        for (int i = _promoTiles.Count - 1; i >= 0; i--)
        {
            DestroyPromoTile(_promoTiles[i]);
        }
        if (promos == null || _promoTilePrefab == null)
        {
            return;
        }
        for (int i = 0; i < promos.Count; i++)
        {
            // A promo that names its own tile (_tileUrl) shows that tile, the others the plain one.
            UITileNew prefab = string.IsNullOrEmpty(promos[i]._tileUrl) ? null : Resources.Load<UITileNew>(promos[i]._tileUrl);
            UITileNew tile = Instantiate(prefab != null ? prefab : _promoTilePrefab, _tileRoot, false);
            tile.gameObject.SetActive(true);
            tile._isPromo = true;
            tile.transform.SetSiblingIndex(i);
            _tiles.Insert(i, tile);
            _promoTiles.Add(tile);
            UiEventTile eventTile = tile.GetComponent<UiEventTile>();
            if (eventTile != null)
            {
                eventTile.Init(promos[i], tile);
            }
        }
    }

    /// <summary>
    /// True once every promo tile has its art (an event tile's card image set).
    /// </summary>
    public bool AllPromoTilesLoaded()
    {
        for (int i = 0; i < _promoTiles.Count; i++)
        {
            UiEventTile eventTile = _promoTiles[i] != null ? _promoTiles[i].GetComponent<UiEventTile>() : null;
            if (eventTile != null && eventTile._cardImage != null && eventTile._cardImage.sprite == null)
            {
                return false;
            }
        }
        return true;
    }

    public void DestroyPromoTile(UITileNew tile)
    {
        _promoTiles.Remove(tile);
        _tiles.Remove(tile);
        if (tile != null)
        {
            Destroy(tile.gameObject);
        }
    }

    #endregion

    #region Memory

    public void ForceChangeMemoryTier(MemoryTier tier)
    {
        _memoryTier = tier;
        ApplyMemoryTier();
    }

    /// <summary>
    /// How many tiles on each side of the centre keep their art loaded.
    /// </summary>
    int GetLoadedRange()
    {
        MemoryTier tier = _memoryTier;
        if (tier == MemoryTier.Auto)
        {
            int mb = SystemInfo.systemMemorySize;
            tier = mb >= 3000 ? MemoryTier.Maximum : (mb >= 1500 ? MemoryTier.Medium : MemoryTier.Minimum);
        }
        switch (tier)
        {
            case MemoryTier.Minimum:
                return 2;
            case MemoryTier.Medium:
                return 4;
            default:
                return _tiles.Count;
        }
    }

    void ApplyMemoryTier()
    {
        int range = GetLoadedRange();
        for (int i = 0; i < _tiles.Count; i++)
        {
            if (_tiles[i] != null && Mathf.Abs(i - _currentCenteredTheme) > range)
            {
                _tiles[i].ClearTile(false, true);
            }
        }
    }

    #endregion
}
