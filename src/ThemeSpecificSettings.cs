/*
 * Per-theme unlock settings in which _unlockCondition is a flag set, so a theme can require keys,
 * a level, or both.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public class ThemeSpecificSettings
{
    public SlotMachineLobbyConfig _theme;

    public int _unlockLevel;

    public int _unlockKeys;

    [SerializeField]
    [EnumFlagsAttribute]
    public UnlockCondition _unlockCondition = UnlockCondition.KeyCount;
    
    public bool RequiresKeys()
    {
        return ( _unlockCondition & UnlockCondition.KeyCount ) != 0;
    }

    public bool RequiresLevel()
    {
        return ( _unlockCondition & UnlockCondition.Level ) != 0;
    }
}
