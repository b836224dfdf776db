using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays symbol animations above the reels, apart from the reel symbols themselves: each played
/// symbol gets an animation from the symbol pool, placed at the symbol and seen by its own
/// camera (made from the camera prefab, or from the secondary prefab while one is set). An
/// animation is kept per board position and source, so replaying reuses it until it is marked
/// dirty or the spin resets.
/// </summary>
public class OffScreenCameras : MonoBehaviour
{
    public enum AnimationSource
    {
        Normal,
        Special,
        Special2
    }

    public class OffscreenSymbol
    {
        public ReelSymbol _symbol;
        public SymbolPosition _position;
        public SymbolValue _symbolValue;
        public AnimationSource _source;
        public SymbolAnimation _animation;
        public tk2dCamera _camera;
        public bool _playing;
        public bool _dirty;
        public bool _hidesSymbol;
    }

    public static OffScreenCameras instance;

    public tk2dCamera _cameraPrefab;
    public tk2dCamera _secondaryCameraPrefab;

    readonly List<OffscreenSymbol> _symbols = new List<OffscreenSymbol>();

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Starts a fresh set of animations for a newly loaded machine.
    /// </summary>
    public void InitForTheme(SlotMachineThemeConfig themeConfig)
    {
        CleanAnimationsAndCameras();
    }

    /// <summary>
    /// Plays the symbol's animation of the given source (Normal: its win animation, Special and
    /// Special2: its special animations). onStart runs when it starts, onComplete once it is
    /// paused or removed. With hideSymbol the reel symbol is hidden under it; with
    /// useSecondaryCamera the secondary camera prefab (if set) shows it; with restart an
    /// animation already playing starts over.
    /// </summary>
    public OffscreenSymbol PlayAnimation(ReelSymbol symbol, AnimationSource source = AnimationSource.Normal, Action<OffscreenSymbol> onStart = null, Action<OffscreenSymbol> onComplete = null, bool hideSymbol = true, bool useSecondaryCamera = false, bool restart = false)
    {
        if (symbol == null)
        {
            return null;
        }

        OffscreenSymbol entry = GetExistingOffscreenSymbol(symbol, source);
        if (entry != null && (entry._dirty || entry._symbolValue != symbol._SymbolValue))
        {
            Remove(entry);
            entry = null;
        }
        if (entry == null)
        {
            entry = Create(symbol, source, useSecondaryCamera);
            if (entry == null)
            {
                return null;
            }
        }
        else if (entry._playing && !restart)
        {
            return entry;
        }

        entry._hidesSymbol = hideSymbol;
        if (hideSymbol)
        {
            symbol.HideSymbol();
        }
        Play(entry);
        if (onStart != null)
        {
            onStart(entry);
        }
        if (onComplete != null)
        {
            _onComplete[entry] = onComplete;
        }
        return entry;
    }

    readonly Dictionary<OffscreenSymbol, Action<OffscreenSymbol>> _onComplete = new Dictionary<OffscreenSymbol, Action<OffscreenSymbol>>();

    public OffscreenSymbol GetExistingOffscreenSymbol(ReelSymbol symbol, AnimationSource source)
    {
        if (symbol == null)
        {
            return null;
        }
        SymbolPosition position = symbol._VisibleSymbolPosition;
        for (int i = 0; i < _symbols.Count; i++)
        {
            if (_symbols[i]._source == source && Equals(_symbols[i]._position, position))
            {
                return _symbols[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Stops the animations at a board position; with remove they are also given back to the
    /// pool.
    /// </summary>
    public void PauseAnimation(SymbolPosition position, bool remove = false)
    {
        for (int i = _symbols.Count - 1; i >= 0; i--)
        {
            OffscreenSymbol entry = _symbols[i];
            if (!Equals(entry._position, position))
            {
                continue;
            }
            if (remove)
            {
                Remove(entry);
            }
            else
            {
                Pause(entry);
            }
        }
    }

    /// <summary>
    /// Removes every animation of one symbol.
    /// </summary>
    public void DisableSpecificAnimation(SymbolValue symbolValue)
    {
        for (int i = _symbols.Count - 1; i >= 0; i--)
        {
            if (_symbols[i]._symbolValue == symbolValue)
            {
                Remove(_symbols[i]);
            }
        }
    }

    /// <summary>
    /// Marks the matching animations to be rebuilt the next time they are played.
    /// </summary>
    public void MarkDirty(Func<OffscreenSymbol, bool> match)
    {
        for (int i = 0; i < _symbols.Count; i++)
        {
            if (match(_symbols[i]))
            {
                _symbols[i]._dirty = true;
            }
        }
    }

    /// <summary>
    /// Brings the animations at the symbol's position in line with the symbol now there: moved
    /// along with it, rebuilt when the symbol changed, and with replay played again.
    /// </summary>
    public void UpdateReelSymbol(ReelSymbol symbol, bool replay)
    {
        if (symbol == null)
        {
            return;
        }
        SymbolPosition position = symbol._VisibleSymbolPosition;
        for (int i = _symbols.Count - 1; i >= 0; i--)
        {
            OffscreenSymbol entry = _symbols[i];
            if (!Equals(entry._position, position))
            {
                continue;
            }
            if (entry._symbolValue != symbol._SymbolValue || entry._dirty)
            {
                bool wasPlaying = entry._playing;
                AnimationSource source = entry._source;
                bool secondary = entry._camera != null && _secondaryCameraPrefab != null && entry._camera.name.StartsWith(_secondaryCameraPrefab.name);
                Remove(entry);
                if (replay || wasPlaying)
                {
                    PlayAnimation(symbol, source, null, null, true, secondary, true);
                }
                continue;
            }
            entry._symbol = symbol;
            Place(entry);
            if (replay)
            {
                Play(entry);
            }
        }
    }

    /// <summary>
    /// Gives every animation back before a new spin.
    /// </summary>
    public void ResetForSpin()
    {
        for (int i = _symbols.Count - 1; i >= 0; i--)
        {
            Remove(_symbols[i]);
        }
    }

    /// <summary>
    /// Removes all animations and their cameras.
    /// </summary>
    public void CleanAnimationsAndCameras()
    {
        ResetForSpin();
        _onComplete.Clear();
    }

    OffscreenSymbol Create(ReelSymbol symbol, AnimationSource source, bool useSecondaryCamera)
    {
        SymbolSpriteData spriteData = symbol._SpriteData;
        if (spriteData == null || spriteData._symbolAnimationPrefab == null)
        {
            return null;
        }
        SymbolAnimation animation = SymbolPoolManager.GetFromPool(spriteData._symbolAnimationPrefab);
        if (animation == null)
        {
            return null;
        }

        tk2dCamera cameraPrefab = useSecondaryCamera && _secondaryCameraPrefab != null ? _secondaryCameraPrefab : _cameraPrefab;
        OffscreenSymbol entry = new OffscreenSymbol
        {
            _symbol = symbol,
            _position = symbol._VisibleSymbolPosition,
            _symbolValue = symbol._SymbolValue,
            _source = source,
            _animation = animation,
            _camera = cameraPrefab != null ? Instantiate(cameraPrefab, transform, false) : null,
        };
        animation.gameObject.SetActive(true);
        Place(entry);
        _symbols.Add(entry);
        return entry;
    }

    void Place(OffscreenSymbol entry)
    {
        if (entry._animation == null || entry._symbol == null || entry._symbol._SymbolRoot == null)
        {
            return;
        }
        Transform t = entry._animation.transform;
        t.SetParent(transform, true);
        t.position = entry._symbol._SymbolRoot.position;
        t.localScale = entry._symbol._SymbolRoot.lossyScale;
    }

    void Play(OffscreenSymbol entry)
    {
        PaylineController.PaylineAnimationState state = new PaylineController.PaylineAnimationState
        {
            _firstLoop = true,
            _firstItem = true,
            _phase = PaylineController.Phase.Single,
        };
        switch (entry._source)
        {
            case AnimationSource.Special:
                entry._animation.PlaySpecialAnimation1(entry._symbol, state);
                break;
            case AnimationSource.Special2:
                entry._animation.PlaySpecialAnimation2(entry._symbol, state, entry._position._reel);
                break;
            default:
                entry._animation.Play(entry._symbol, state);
                break;
        }
        entry._playing = true;
        entry._dirty = false;
    }

    void Pause(OffscreenSymbol entry)
    {
        if (entry._animation != null)
        {
            entry._animation.Pause();
        }
        entry._playing = false;
        Action<OffscreenSymbol> cb;
        if (_onComplete.TryGetValue(entry, out cb))
        {
            _onComplete.Remove(entry);
            cb(entry);
        }
    }

    void Remove(OffscreenSymbol entry)
    {
        Pause(entry);
        _symbols.Remove(entry);
        if (entry._animation != null)
        {
            SymbolPoolManager.ReturnToPool(entry._animation);
            entry._animation = null;
        }
        if (entry._camera != null)
        {
            Destroy(entry._camera.gameObject);
            entry._camera = null;
        }
    }
}
