/*
 * Fills the tournament-start popup and handles its enter button. Init downloads the theme's icon,
 * keeping it hidden until loaded, and starts the countdown. Entering hides the popup and opens the
 * tournament theme through the lobby map if present, else returns to the lobby from a slot machine
 * first, else selects the theme directly. Download progress arrives through DownloadStatus, and
 * the returned flag tells the caller whether the theme is already downloaded.
 */
using ZENLANIX;
using UnityEngine;
using UnityEngine.UI;

public class TournamentStartWindowView : MonoBehaviour
{
	public RawImage _machineIcon;
    public FCQuadSpriteDownload _machineIconDownload;
    public CountdownTimer _timer;
	
	private Tournament _data;
	private bool _downloadingTheme;
	
	public void Init(Tournament data)
	{
		_data = data;
		// Reuses a downloader found in the children, otherwise adds one wired to the icon.
		_machineIconDownload = GetComponentInChildren<FCQuadSpriteDownload>();
		if(_machineIconDownload == null)
		{
			_machineIconDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
			_machineIconDownload._image = _machineIcon;
        }
			
		_machineIcon.gameObject.SetActive(false);
		_machineIconDownload.OnLoad += () =>
		{
			_machineIcon.gameObject.SetActive(true);
		};
		
		// Download Icon
		_machineIconDownload.DownloadAndReplaceInternalTextureCacheToDisk(TournamentDataManagerModel.IconFilenameForTheme(_data.theme), DownloadRequestSource.TournamentsLobby);

		// Do popup countdown (duration if not yet ended, endtime if not ended)
		_timer.StartTimer(_data.startTime, _data.endTime);
	}
	
	public void EnterButtonClicked()
	{
		TournamentStartPopupWindow._instance.Hide();
		EnterTheme();
	}

	public bool EnterTheme()
	{
		if(IsDownloadingTheme())
			return false;

		// Takes the theme name up to the first '('; "Name(x)" becomes "Name", and a theme starting
		// with '(' gives an empty name and no navigation.
		string trim = _data.theme.Split('(')[0];

		if(string.IsNullOrEmpty(trim) == false)
		{
			UILobby.instance._tryEnterTournament = trim;
			if(UILobbyMap.instance != null)
			{
				UILobbyMap.instance.ShowSlotMachineSelection(-1, false, trim, true);
            } else if (!string.IsNullOrEmpty(trim))
            {
                if (UiManager.instance.InSlotMachine)    
                {
                    // The callback re-selects the theme once the lobby is shown.
                    UiManager.instance.ShowLobby(); // need to go back to lobby since we need the map to show/hide the threads (else we would not see the threads of the selected tournament)
                    UiManager.instance._onLobbyShow += ReturnToLobbyAndLoadTournament;
                }
                else
                {
                    UILobby.instance.SelectTheme(trim, true, 0, false, false, true, DownloadStatus);
                }
            }
		}

		// Checked after navigation; an undownloaded theme is marked as downloading and false is
		// returned.
		if(DownloadManager.instance.IsThemeDownloaded (trim) == false)
		{
			DownloadStatus(0);
			return false;
		}

		return true;
	}

    void ReturnToLobbyAndLoadTournament()
    {
        // Waits until the UI is no longer in a state transition before selecting the theme.
        HelperMethods.CallAfterCondition(() =>
        {
            UILobby.instance.SelectTheme(_data.theme.Split('(')[0], true, 0, false, false, true, DownloadStatus);
        }, () => !UiManager.instance._inStateTransition);

        // finally remove callback as we only need it once
        UiManager.instance._onLobbyShow -= ReturnToLobbyAndLoadTournament;
    }

	void DownloadStatus(int status)
	{
		// Unity's overloaded null check catches a destroyed view.
		if(this == null || this.gameObject == null || _data == null)
			return;
		
		// Values of 100 or more mean finished; anything lower counts as still downloading.
		if(status >= 100)
			_downloadingTheme = false;
		else
			_downloadingTheme = true;
	}

	public bool IsDownloadingTheme()
	{
		// A theme that is already downloaded clears any stale downloading flag.
		if(DownloadManager.instance.IsThemeDownloaded(_data.theme))
			_downloadingTheme = false;
		return _downloadingTheme;
	}
}
