/*
 * The unlock window, shared by several kinds of unlock. Each Set or Init call stores the theme (or
 * clears it) and fills the title and message through SetTexts, which also sets button visibility.
 * Only the theme variant can show the lobby card and the play-now button. Closing by either button
 * ends in OnAfterHide, which raises the static _finished flag.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "something new unlocked" window: a slot machine, a pinata rank, a quest chest, tournaments
/// or a free max bet. Each Init fills the title and message; _finished is raised once the window
/// has been closed.
/// </summary>
public class NewGameUnlockedScreen : WindowV2, INewMachineUnlockWindow
{
	/// <summary>
	/// Set to true in OnAfterHide; nothing in this class sets it back to false.
	/// </summary>
	public static bool _finished;

	public TextBoxProxy _titleText;
	public TextBoxProxy _messageText;
	public Image _themeImage;
	public GameObject[] _buttons;
	public GameObject _playNowButton;

	private string _themeId;
	private Sprite _themeSprite;

	public void Set(string themeId, bool removeButtons, string mainText = "", bool showLobbyCard = false)
	{
		_themeId = themeId;
		SetTexts("NEW GAME UNLOCKED!", mainText, removeButtons);
		// The unlock art is loaded only for a non-empty theme id. The image shows only when art
		// was found and the lobby card was asked for.
		_themeSprite = string.IsNullOrEmpty(themeId) ? null : ResourcesHelper.LoadUnlockTitle(themeId);
		if (_themeImage != null)
		{
			_themeImage.gameObject.SetActive(_themeSprite != null && showLobbyCard);
			_themeImage.sprite = _themeSprite;
		}
		if (_playNowButton != null)
		{
			// This must come after SetTexts, which always hides the play-now button. It is shown
			// only for a theme unlock that keeps its buttons.
			_playNowButton.SetActive(!removeButtons && !string.IsNullOrEmpty(themeId));
		}
	}

	public void Set(int pinataRank, bool removeButtons)
	{
		_themeId = null;
		// The rank is shown one higher than passed, so rank 0 reads "Pinata rank 1".
		SetTexts("NEW PINATA UNLOCKED!", string.Format("Pinata rank {0} is now open!", pinataRank + 1), removeButtons);
	}

	public void InitChestUnlock(QuestChestInfo chestInfo)
	{
		_themeId = null;
		SetTexts("NEW CHEST UNLOCKED!", chestInfo != null ? chestInfo._name : string.Empty, false);
	}

	public void InitTournamentsUnlocked(bool removeButtons)
	{
		_themeId = null;
		SetTexts("TOURNAMENTS UNLOCKED!", "Compete against other players for big prizes!", removeButtons);
	}

	public void InitFreeMaxBet()
	{
		_themeId = null;
		SetTexts("FREE MAX BET!", "Your next spin is played at max bet for free!", false);
	}

	private void SetTexts(string title, string message, bool removeButtons)
	{
		TextBoxProxy.SafeSetText(_titleText, title);
		TextBoxProxy.SafeSetText(_messageText, message);
		if (_buttons != null)
		{
			for (int i = 0; i < _buttons.Length; i++)
			{
				if (_buttons[i] != null)
				{
					_buttons[i].SetActive(!removeButtons);
				}
			}
		}
		// Hidden for every unlock type here; only the theme overload turns it back on afterwards.
		if (_playNowButton != null)
		{
			_playNowButton.SetActive(false);
		}
	}

	public void PlayNowClicked()
	{
		// Switching happens only outside the lobby: the theme is queued, the last UI state is set
		// to Lobby, and the lobby is shown. In the lobby, or without a theme, the button only
		// closes the window.
		if (!string.IsNullOrEmpty(_themeId) && !UiManager.IsInLobby())
		{
			UILobby.instance.SetNextThemeToPlay(_themeId, true, false);
			UiManager.instance._lastState = UiState.Lobby;
			UiManager.instance.ShowLobby(true, false);
		}
		TryHide(true);
	}

	public void CloseClicked()
	{
		TryHide(false);
	}

	protected override void OnAfterHide()
	{
		base.OnAfterHide();
		_finished = true;
	}
}
