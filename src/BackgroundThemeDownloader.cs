using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Once the game has fully loaded, queues background downloads of the downloadable machines the
/// player can already play and does not have yet, so they open without waiting. Only on Wi-Fi,
/// and once per session.
/// </summary>
public static class BackgroundThemeDownloader
{
    static bool _started;

    public static void Start()
    {
        if (_started || DownloadManager.instance == null || UiManager.instance == null || DataPersister.instance == null || DataPersister.instance._data == null)
        {
            return;
        }
        if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            FC.Debug.Log("BackgroundThemeDownloader: not on Wi-Fi, no background downloads");
            return;
        }
        _started = true;

        PersistedData pd = DataPersister.instance._data;
        List<string> queued = new List<string>();
        foreach (KeyValuePair<string, SlotMachineLobbyConfig> kvp in UiManager.instance._themeConfigs)
        {
            SlotMachineLobbyConfig theme = kvp.Value;
            if (theme == null || !theme._DlSlot || queued.Contains(theme._id))
            {
                continue;
            }
            bool playable = GameSettings.instance._allThemesUnlocked || Brain.instance._vipManagerModel.AllThemesUnlocked || (pd.unlockedMachines != null && pd.unlockedMachines.Contains(theme._id));
            if (!playable || DownloadManager.instance.IsThemeDownloaded(theme._id))
            {
                continue;
            }
            queued.Add(theme._id);
            DownloadManager.instance.DownloadThemeInBackground(theme._id);
        }
        FC.Debug.Log("BackgroundThemeDownloader: queued " + queued.Count + " machines");
    }
}
