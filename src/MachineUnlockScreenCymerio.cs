/*
 * A window shown for an unlocked theme. Set loads the theme's title sprite into the card image and
 * requests the lobby card prefab asynchronously. When the prefab arrives, a copy is placed under
 * the card root and its renderers are moved to a fixed sorting layer. Both buttons close the
 * window with a fade-and-rise tween. Disabling releases the sprite and destroys the card copy.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MachineUnlockScreenCymerio : WindowV2, INewMachineUnlockWindow
{
	[Header("Window")]
	[SerializeField]
	private CanvasGroup _cg;
	[Header("Theme")]
	[SerializeField]
	private TextBoxProxy _themeText;
	[SerializeField]
	private Transform _lobbyCardRoot;
	[SerializeField]
	private Image _lobbyCardImage;

	private ThemeSelectorCard _lobbyCard;
	private Sprite _themeSprite;
	/// <summary>
	/// Set on the first Close and not reset here, so later Close calls do nothing.
	/// </summary>
	private bool _doingDestroy;

	private string _themeId = "";

	private void OnDisable()
	{
		Resources.UnloadAsset(this._themeSprite);
		if (this._lobbyCard != null)
		{
			UnityEngine.Object.Destroy(this._lobbyCard.gameObject);
		}
	}

	public void Set(string themeId, bool removeButtons, string mainText = "", bool showLobbyCard = false)
	{
		// Null or empty ids return before any field changes, so an earlier theme stays shown.
		if (themeId == null || themeId == string.Empty)
		{
			return;
		}
		this._themeId = themeId;
		this._themeText.text = mainText;
		this._themeSprite = ResourcesHelper.LoadUnlockTitle(this._themeId);
		// With no sprite found, the image keeps whatever sprite it already had.
		if (this._themeSprite != null)
		{
			this._lobbyCardImage.sprite = this._themeSprite;
		}
		string lobbyCardResourceName = GameSettings.instance._lobby.GetLobbyCardResourceName(this._themeId, null);
		AsynchronousLoadingManager._instance.RequestGameObjectLoad(lobbyCardResourceName, false, new Action<GameObject>(this.OnLobbyCardResourceLoaded), null, true);
	}

	private void OnLobbyCardResourceLoaded(GameObject go)
	{
		// Expects the loaded prefab to carry ThemeSelectorCard on its root object.
		_lobbyCard = FCUtils.InstantiateAsChild(go.GetComponent<ThemeSelectorCard>().transform, _lobbyCardRoot, true).GetComponent<ThemeSelectorCard>();
		if (this._lobbyCard != null)
		{
			this.MakeStatic(this._lobbyCard.gameObject);
		}
	}

	public void StayHereClicked()
	{
		Close();
	}

	public void PlayNowClicked()
	{
		// Inside the lobby, the button only closes the window.
		if (!UiManager.IsInLobby())
		{
			UILobby.instance.SetNextThemeToPlay(this._themeId, true, false);
			UILobbyMap._showLevelUp = false;

			if (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
			{
				TimedEventQuestsManager.instance.RemoveLobbyCallbacks();
			}

			UiManager.instance._lastState = UiState.Lobby;
			UiManager.instance.ShowLobby(true, false);
		}
		Close();
	}

	private void Close()
	{
		if (_doingDestroy)
			return;

		_doingDestroy = true;
		// The fade and the 300-unit rise both run for 0.3 seconds. Hiding waits for the rise to
		// finish.
		_cg.DOFade(0, 0.3f);
		_cg.transform.DOMoveY(_cg.transform.position.y + 300, 0.3f, false).SetEase(Ease.OutQuad).OnComplete(() =>
		{
			TryHide(true);
		});
	}

	public void MakeStatic(GameObject go)
	{
		Renderer[] componentsInChildren = go.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in componentsInChildren)
		{
			if (renderer != null)
			{
				renderer.sortingLayerName = "FSW";
				renderer.sortingOrder = 1;
			}
		}
	}
}
