using UnityEngine;

/// <summary>
/// Loads shipped art by the game's resource names.
/// </summary>
public static class ResourcesHelper
{
    /// <summary>
    /// A machine's title art for unlock and result screens, "lobbycard-&lt;theme&gt;-title"; null when
    /// the build does not ship it.
    /// </summary>
    public static Sprite LoadUnlockTitle(string themeId)
    {
        if (string.IsNullOrEmpty(themeId) || GameSettings.instance == null)
        {
            return null;
        }
        return Resources.Load<Sprite>(GameSettings.instance._lobby.GetLobbyCardResourceName(themeId, "title"));
    }
}
