/*
 * Supply run sizes; END_ENUM, at 3, comes one past Big.
 */
using UnityEngine;

public enum SupplyRunType
{
    Small,
    Medium,
    Big,
    END_ENUM
}
