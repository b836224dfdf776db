/*
 * Formats remaining time as hours and minutes when above one hour, and as hours, minutes and
 * seconds otherwise.
 */
using System;

public partial class HourlyStepBonus
{
    public static string TimeSpanToString(TimeSpan ts)
    {
        string s = string.Empty;
        if (ts > new TimeSpan(1, 0, 0))
        {
            s = string.Format("{0}h {1}m", ts.Hours, ts.Minutes);
        }
        else
        {
            s = string.Format("{0}h {1}m {2}s", ts.Hours, ts.Minutes, ts.Seconds);
        }
        return s;
    }
}
