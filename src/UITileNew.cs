using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A tile of the lobby strip: a theme's lobby card, or a promo event tile (a UiEventTile on the
/// same object). Card art is loaded when the tile scrolls into the loading trigger, straight away
/// or one tile per frame when queued, and released when it leaves. A click enters the theme or
/// hands the click to the event tile; a download status shows on the tile while its theme loads.
/// </summary>
public class UITileNew : MonoBehaviour, IPointerClickHandler
{
	public SlotMachineLobbyConfig _theme;
	public bool _isPromo;
	public Transform _artRoot;
	public GameObject _statusRoot;
	public TextBoxProxy _statusText;

	/// <summary>
	/// The window a tap on a locked theme opens, which offers its unlock.
	/// </summary>
	public KeyManagerWindow _keyManagerWindowPrefab;

	/// <summary>
	/// Set by a loading trigger to load the art on a later frame instead of at once.
	/// </summary>
	public bool _addToQueue;

	private static bool _handlingMachineClick;
	private static int _lastQueuedLoadFrame = -1;

	private GameObject _card;
	private bool _loadingArt;
	private bool _animationAllowed = true;

	public int _siblingIndex
	{
		get { return transform.GetSiblingIndex(); }
	}

	/// <summary>
	/// True from a tile click until the theme it asked for has been selected, so promos do not
	/// pop up over the transition.
	/// </summary>
	public static bool HandlingMachineClicked()
	{
		return _handlingMachineClick;
	}

	public T GetOrAddComponent<T>() where T : Component
	{
		T component = GetComponent<T>();
		return component != null ? component : gameObject.AddComponent<T>();
	}

	void Update()
	{
		if (_addToQueue && _lastQueuedLoadFrame != Time.frameCount)
		{
			_lastQueuedLoadFrame = Time.frameCount;
			_addToQueue = false;
			SetThemeTileArt();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_isPromo)
		{
			var eventTile = GetComponent<UiEventTile>();
			if (eventTile != null)
			{
				eventTile.OnClick(this);
			}
			return;
		}

		if (_theme == null || string.IsNullOrEmpty(_theme._id) || UILobby.instance == null || _handlingMachineClick)
		{
			return;
		}

		if (UILobby.instance.IsThemeLocked(_theme._id))
		{
			ShowUnlockWindow();
			return;
		}

		_handlingMachineClick = true;
		DownloadStatus(0);
		UILobby.instance.SelectTheme(_theme._id, true, 0f, false, false, true, DownloadStatus);
		_handlingMachineClick = false;
	}

	/// <summary>
	/// Opens the unlock window for this tile's theme: the keys it costs when the player has them
	/// (a tap on unlock spends them and enters the theme), otherwise the locked panel with the
	/// purchase that unlocks it.
	/// </summary>
	private void ShowUnlockWindow()
	{
		if (!UiManager.instance.PrepareShowingFullscreenWindow())
		{
			return;
		}
		KeyManager keyManager = Brain.instance._keyManager;
		int cost = keyManager.GetUnlockKeys(_theme._id);
		ThemeSelectorCard card = _card.GetComponent<ThemeSelectorCard>();
		KeyManagerWindow window = Instantiate(_keyManagerWindowPrefab);
		window._themeId = _theme._id;
		window._sender = this;
		if (cost > 0 && keyManager._keys >= cost)
		{
			window.OnBuy = w =>
			{
				keyManager.UnlockTheme(_theme._id, () => UiManager.instance.EnterThemeDelayed(this), false);
				w.AnimationIsCompleted();
			};
			window.SetFromPrefab(cost, card);
		}
		else
		{
			window.SetLocked(cost, card, "MACHINE LOCKED");
		}
	}

	/// <summary>
	/// Loads the theme's lobby card under the art root, once.
	/// </summary>
	public void SetThemeTileArt()
	{
		if (_isPromo || _theme == null || _card != null || _loadingArt)
		{
			return;
		}
		_loadingArt = true;
		string resourceName = GameSettings.instance._lobby.GetLobbyCardResourceName(_theme._id, null);
		AsynchronousLoadingManager._instance.RequestGameObjectLoad(resourceName, true, go =>
		{
			_loadingArt = false;
			if (go == null)
			{
				return;
			}
			if (this == null)
			{
				Destroy(go);
				return;
			}
			_card = go;
			go.transform.SetParent(_artRoot != null ? _artRoot : transform, false);
			ToggleAnimationAllowed(_animationAllowed);
		});
	}

	/// <summary>
	/// Removes the loaded card. A promo tile keeps its content unless clearPromo is set; with
	/// unloadAssets the freed art is released too.
	/// </summary>
	public void ClearTile(bool clearPromo, bool unloadAssets)
	{
		if (_isPromo && !clearPromo)
		{
			return;
		}
		_addToQueue = false;
		if (_card != null)
		{
			Destroy(_card);
			_card = null;
			if (unloadAssets)
			{
				Resources.UnloadUnusedAssets();
			}
		}
	}

	public void SetVisibleStatus(bool visible)
	{
		var root = _artRoot != null ? _artRoot.gameObject : _card;
		if (root != null)
		{
			root.SetActive(visible);
		}
	}

	/// <summary>
	/// Card animations run only while the card is near the middle of the lobby.
	/// </summary>
	public void ToggleAnimationAllowed(bool allowed)
	{
		_animationAllowed = allowed;
		if (_card == null)
		{
			return;
		}
		foreach (var animator in _card.GetComponentsInChildren<Animator>(true))
		{
			animator.enabled = allowed;
		}
	}

	/// <summary>
	/// Shows the download progress of the tile's theme; 100 or more hides it.
	/// </summary>
	public void DownloadStatus(int percent)
	{
		if (this == null)
		{
			return;
		}
		if (percent >= 100)
		{
			HideStatus();
			return;
		}
		if (_statusRoot != null)
		{
			_statusRoot.SetActive(true);
		}
		TextBoxProxy.SafeSetText(_statusText, Mathf.Clamp(percent, 0, 99) + "%");
	}

	public void HideStatus()
	{
		if (this == null)
		{
			return;
		}
		if (_statusRoot != null)
		{
			_statusRoot.SetActive(false);
		}
	}
}
