using UnityEngine;

public enum ChestType
{
    Silver,
    Gold, 
    Platinum,
    Diamond, //end of premiums
    /// <summary>
    /// Members before Tutorial are premium; END_ENUM is 5, the chest type count.
    /// </summary>
    Tutorial,
    END_ENUM
}
