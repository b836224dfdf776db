/*
 * Plays the wild multiplier reveal after the reels stop, then switches each animated wild to an
 * alternative payline animation. ShouldRunView reports whether the current spin's WILD_MULTIPLIER
 * value is above 1. OnReelsStopBlocking is a coroutine: it waits _delay, spawns the full-reel
 * effect and sound, and plays the special animation on each distinct Hi_Wild inside winning
 * paylines whose multiplier is above 1. It then waits _fullAnimTime and rebuilds each of those
 * symbols' sprite data with the alternative animation. Awake caches the SlotMachine singleton and,
 * when pattern matching is on, builds the id-to-animation lookup the coroutine needs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WildMultiplierRevealAnimation : MonoBehaviour
{
    /// <summary>
    /// Inspector pair that maps a symbol's _CustomSizedSymbolId to the animation it gets after the
    /// reveal.
    /// </summary>
    [System.Serializable]
    public class Pattern
    {
        public string _pattern;
        public SymbolAnimation _symbolAnimation;
    }

    /// <summary>
    /// Mechanic data key read by ShouldRunView; it is static but not readonly, so it can be
    /// reassigned at runtime.
    /// </summary>
    public static string WILD_MULTIPLIER_KEY = "WILD_MULTIPLIER";

    public Transform _fullReelAnimation;
    public FCSoundClip _fullReelAnimationSound;
    public FCSoundClip _symbolAnimationSound;
    public SymbolAnimation _alternativePaylineAnimation;

    /// <summary>
    /// Selects between the per-symbol lookup built in Awake and the single
    /// _alternativePaylineAnimation.
    /// </summary>
    [SerializeField]
    private bool _usePatternMatchingForAlternativePaylineAnimations = false;

    [Header("Animation Config")]
    public float _delay;
    public float _fullAnimTime;
    /// <summary>
    /// Passed as the delay of the symbol sound, which offsets it from the moment the wild
    /// animations start.
    /// </summary>
    public float _symbolSoundDelay;

    [SerializeField]
    private Pattern[] _alternativePaylineAnimationPatterns = new Pattern[0];

    private Dictionary<string, SymbolAnimation> _alternativePaylineAnimations = new Dictionary<string, SymbolAnimation>();
    private SlotMachine _sm;

    void Awake()
    {
        _sm = SlotMachine.instance;

        if(_usePatternMatchingForAlternativePaylineAnimations)
        {
            for (int i = 0, count = _alternativePaylineAnimationPatterns.Length; i < count; i++)
            {
                // Dictionary.Add throws on a repeated key, so each _pattern string in the
                // inspector array must be unique.
                _alternativePaylineAnimations.Add(_alternativePaylineAnimationPatterns[i]._pattern, _alternativePaylineAnimationPatterns[i]._symbolAnimation);
            }
        }
    }

    public bool ShouldRunView()
    {
        float multiplier = _sm._model._currentSpinResultSummary.GetMechanicData<float>(WILD_MULTIPLIER_KEY);
        // A stored value of 2 returns true; a value of 1 or less returns false.
        if (multiplier > 1) return true;
        return false;
    }

    public IEnumerator OnReelsStopBlocking()
    {
        yield return new WaitForSeconds(_delay);

        if (_fullReelAnimation != null)
        {
            // Spawned under the reels holder; this method does not destroy it afterwards.
            FCUtils.InstantiateAsChild(_fullReelAnimation, _sm._reelsHolder, true);
        }

        AudioPlayer.instance.PlaySoundEffect(_fullReelAnimationSound, 0, 1, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);

        // Animate Wilds
        List<ReelSymbol2D> animatingSymbols = new List<ReelSymbol2D>();

        for (int i = 0, count = _sm._lastPaylineResults.Count; i < count; i++)
        {
            PaylineResult payline = _sm._lastPaylineResults[i];

            // Only paylines that the multiplier actually boosted animate their wilds.
            if (payline._multiplier > 1)
            {
                for (int j = 0, len = payline._processPaylineData._originalSymbols.Length; j < len; j++)
                {
                    // j < payline._count limits the check to the positions that make up the win;
                    // for example, a 3-symbol win on a 5-position line checks indices 0 to 2.
                    if (j < payline._count && payline._processPaylineData._originalSymbols[j] == SymbolValue.Hi_Wild)
                    {
                        ReelSymbol2D s = ReelManagerView.instance.GetVisibleSymbol(new SymbolPosition(payline._reelPositions[j], payline._symbolPositions[j])) as ReelSymbol2D;

                        // A wild that is part of a tall symbol is animated through its owner, and
                        // the list stops the same symbol or owner from being played twice when
                        // paylines overlap.
                        if(s._AttachedTallSymbolOwner == null && !animatingSymbols.Contains(s))
                        {
                            OffScreenCameras.instance.PlayAnimation(s, OffScreenCameras.AnimationSource.Special, null, null, true, false, true);
                            animatingSymbols.Add(s);
                        }
                        else if(s._AttachedTallSymbolOwner != null && !animatingSymbols.Contains(s._AttachedTallSymbolOwner))
                        {
                            OffScreenCameras.instance.PlayAnimation(s._AttachedTallSymbolOwner, OffScreenCameras.AnimationSource.Special, null, null, true, false, true);
                            animatingSymbols.Add(s._AttachedTallSymbolOwner);
                        }
                    }
                }
            }
        }

        // Only the symbol sound is checked for validity; the full-reel sound above is played
        // without a check.
        if(FCSoundClip.IsValid(_symbolAnimationSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_symbolAnimationSound, 
                _symbolSoundDelay, 1, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, 0f);
        }     

        yield return new WaitForSeconds(_fullAnimTime);

        

        for (int i = 0, count = animatingSymbols.Count; i < count; i++)
        {
            // Copies the sprite data before ClearData so the original values survive and can be
            // edited before they are applied again.
            SymbolSpriteData data = new SymbolSpriteData(animatingSymbols[i]._SpriteData);

            animatingSymbols[i].ClearData();

            string symbolAnimationName = string.Empty;

            // Alternative payline animations - using pattern matching
            if(_usePatternMatchingForAlternativePaylineAnimations)
            {
                string keyValue = animatingSymbols[i]._CustomSizedSymbolId;

                // If the id has no pattern, the prefab from the copied data is kept and the
                // animation name stays empty.
                if (_alternativePaylineAnimations.ContainsKey(keyValue))
                {
                    data._symbolAnimationPrefab = _alternativePaylineAnimations[keyValue];
                    symbolAnimationName = data._symbolAnimationPrefab.name;
                }
            }
            // Alternative payline animations - strictly using prefab, required _alternativePaylineAnimation must be set
            else
            {
                data._symbolAnimationPrefab = _alternativePaylineAnimation;
                symbolAnimationName = _alternativePaylineAnimation.name;
            }

            // Clearing the expanding and static prefabs leaves the chosen payline animation as the
            // symbol's only visual.
            data._expandingSymbolAnimation = null;
            data._symbolStaticPrefab = null;
            animatingSymbols[i].SetSpriteData(data, false, null, symbolAnimationName);

            // The animation object is renamed after SetSpriteData, and its mask is tied to the
            // symbol's visible reel.
            animatingSymbols[i]._symbolAnimation.name = symbolAnimationName;
            animatingSymbols[i]._symbolAnimation.SetMaskIdToReel(animatingSymbols[i]._VisibleSymbolPosition._reel);
        }
  
        animatingSymbols.Clear();
    }
}
