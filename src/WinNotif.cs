/*
 * Holds one win notification about another player and decides whether it can be shown.
 */
using System;

public class WinNotif
{
    public string fbId { get; set; }
    public string name { get; set; }
    /// <summary>
    /// The name that should be shown to other users in the app.
    /// </summary>
	public string displayName { get; set; }
    public ulong win { get; set; }
    public string machine { get; set; }
    public WinNotification.NotifType type { get; set; }
    public DateTime timestamp { get; set; }

    // -------------------------------------------------

    public bool IsValid()
    {
        // Every required field must be set: a player id, a nonzero win, a machine name, a known
        // type and a timestamp other than the DateTime default.
        bool valid = string.IsNullOrEmpty(fbId) == false &&
                    win != 0UL &&
                    string.IsNullOrEmpty(machine) == false &&
                    type != WinNotification.NotifType.unknown &&
                    timestamp != default(DateTime);

        if(!valid) {
            return false;
        }
        
        // Rejects notifications for machines with no lobby theme config.
        SlotMachineLobbyConfig themeConfig = UiManager.instance.GetThemeConfig(machine);
        if(themeConfig == null) {
            return false;
        }

        string currentUserFbId = DataPersister.instance._data.fbUserId;
        // Drops the current player's own wins; if the stored user id is empty, this check is
        // skipped.
        if(string.IsNullOrEmpty(currentUserFbId) == false && currentUserFbId == fbId) {
            return false;
        }

        return true;
    }
}
