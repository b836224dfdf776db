/*
 * Holds a nested push status: not yet seen, yes, no, or connected.
 */
using UnityEngine;

public static class IncentivizedPush
{
    public enum IncentivizedPushStatus
    {
        HaventSeen,
        Yes,
        No,
        Connected
    }
}
