/*
 * Tracks which tooltips are still to be shown in the persisted log, in a dictionary keyed by the
 * enum name. SetupNewData seeds four entries for a new log. ShouldShow uses up a show and removes
 * entries with no shows left, setting the dictionary to null once it is empty. OnDataLoaded adds
 * one more SmbBananas show when the log's update date is at least 14 days old and no such entry
 * exists.
 */
using System;
using System.Collections.Generic;

public static class ToolTipShowDataManager
{

    /// <summary>
    /// A null or empty dictionary, or a type with no entry, returns false without changing
    /// anything.
    /// </summary>
    public static bool ShouldShow(ToolTipShowData.Type type)
    {
        Dictionary<string, ToolTipShowData> availableTips = DataPersister.instance._log._availableTips;
        if (availableTips == null || availableTips.Count == 0)
        {
            return false;
        }

        ToolTipShowData toolTip = null;
        bool isShowing = false;

        if (availableTips.TryGetValue(type.ToString(), out toolTip))
        {
            if (toolTip.ShouldShow())
            {
                isShowing = true;
            }

            // Exhausted entries are removed in the same call. A tip with one show displays once,
            // then drops to 0 and is removed. SmbBananas with two shows and a 24 hour cooldown
            // shows once, then again a day later, and is then removed.
            if (toolTip._showsLeft <= 0)
            {
                availableTips.Remove(type.ToString());
                if (availableTips.Count == 0)
                {
                    // An empty dictionary is stored as null, which is the first case checked by
                    // ShouldShow and OnDataLoaded.
                    DataPersister.instance._log._availableTips = null;
                }
            }
        }

        return isShowing;
    }

    /// <summary>
    /// Any existing dictionary on the log is replaced. Entries without _minutesBetweenShows get 0,
    /// so no cooldown.
    /// </summary>
    public static void SetupNewData(PersistedDataLog log)
    {
        log._availableTips = new Dictionary<String, ToolTipShowData>();
        Dictionary<string, ToolTipShowData> availableTips = log._availableTips;

        availableTips.Add(ToolTipShowData.Type.SonicBonus.ToString(),
            new ToolTipShowData()
            {
                _showsLeft = 1,
            });

        availableTips.Add(ToolTipShowData.Type.SmbBananas.ToString(),
            new ToolTipShowData()
            {
                _showsLeft = 2,
                _minutesBetweenShows = 24 * 60,
            });

        availableTips.Add(ToolTipShowData.Type.FirstBossNode.ToString(),
            new ToolTipShowData()
            {
                _showsLeft = 1,
            });

        availableTips.Add(ToolTipShowData.Type.FirstMultiThemeQuest.ToString(),
            new ToolTipShowData()
            {
                _showsLeft = 1,
            });
    }

    /// <summary>
    /// The date is read from the log argument, while the tips dictionary is read and created on
    /// DataPersister.instance._log. An existing SmbBananas entry is left untouched; a new one gets
    /// a single show with no cooldown.
    /// </summary>
    public static void OnDataLoaded(PersistedDataLog log)
    {
        if (log.updateDate.IsSet() && log.updateDate.AddDays(14) <= DateTime.UtcNow)
        {
            FC.Debug.Log("ToolTips: 2 weeks have passed, adding another SMB show! " + log.updateDate + " vs " + DateTime.UtcNow);
            Dictionary<string, ToolTipShowData> availableTips = DataPersister.instance._log._availableTips;
            if (availableTips == null)
            {
                availableTips = new Dictionary<string, ToolTipShowData>();
                DataPersister.instance._log._availableTips = availableTips;
            }
            if (availableTips.ContainsKey(ToolTipShowData.Type.SmbBananas.ToString()))
            {
                return;
            }
            availableTips.Add(ToolTipShowData.Type.SmbBananas.ToString(),
                new ToolTipShowData()
                {
                    _showsLeft = 1,
                });
        }
    }

}
