/*
 * Maps theme ids to their unlocked and locked sprites, filling a dictionary from the editor-set
 * array in Awake so GetThemeSprites is a direct lookup; the dialog and map read it only when
 * _overrideThemeSprites is on.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "ScriptableObject/TimedEventQuestAssets", fileName = "TimedEventQuestAssets")]
public class TimedEventQuestAssets : ScriptableObject
{
    [System.Serializable]
    public class ThemeSprites
    {
        public string _themeId;
        public Sprite _unlockedImage;
        public Sprite _lockedImage;
    }
    [Header("Theme Sprites")]
    public bool _overrideThemeSprites = true;
    [SerializeField]
    ThemeSprites[]          _themeSprites = new ThemeSprites[0];
    Dictionary<string, ThemeSprites> _themeSpriteDict = new Dictionary<string, ThemeSprites>();

    void Awake()
    {
        int count = _themeSprites.Length;
        for( int i=0; i<count; i++ )
        {
            // A duplicate _themeId makes Add throw, and an unknown id later makes GetThemeSprites
            // throw KeyNotFoundException.
            _themeSpriteDict.Add( _themeSprites[i]._themeId, _themeSprites[i] );
        }
    }

    public ThemeSprites GetThemeSprites( string themeId )
    {
        return _themeSpriteDict[themeId];
    }
}
