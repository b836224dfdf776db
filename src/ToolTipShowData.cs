/*
 * A per-tooltip show counter with a cooldown in minutes; ShouldShow both answers whether to show
 * and uses up a show when it says yes.
 */
using System;
using UnityEngine;

public class ToolTipShowData {

    public enum Type
    {
        SmbBananas,
        SonicBonus,
        FirstBossNode,
        FirstMultiThemeQuest,
    }

    public int _showsLeft;
    public DateTime _lastShowTime;
    public int _minutesBetweenShows;

    public override string ToString()
    {
        return "showsLeft=" + _showsLeft +
            ", lastShowTime=" + _lastShowTime +
            ", minutesBetweenShows=" + _minutesBetweenShows;
    }

    /// <summary>
    /// The count check is &gt;= 0, so a count of 1 passes twice (1 to 0, then 0 to -1) unless the
    /// caller removes the entry. A default _lastShowTime is the minimum date, so the first call
    /// always clears the cooldown.
    /// </summary>
    public bool ShouldShow()
    {
        if (_showsLeft >= 0 && DateTime.UtcNow >= _lastShowTime.AddMinutes(_minutesBetweenShows))
        {
            _showsLeft--;
            _lastShowTime = DateTime.UtcNow;
            return true;
        }

        return false;
    }
}
