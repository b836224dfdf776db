/*
 * Shared respin settings: spin tag, free-spin amount and bonus reel flags.
 */
using UnityEngine;

public class SingleSymbolReelRespinsBase : CustomMechanics
{
    public const string SPIN_TAG = "special-respins";
    public int _freeSpinsAmount;
    [HideInInspector]
    public bool _useBonusRespinReels = false;
    [HideInInspector]
    public bool _usedBonusReels = false;
}
