/*
 * Builds the on-screen view of the matches. In the older flow, after the reels stop, it waits
 * _delay and then, for each detection that has a view with the same name, turns the block's corner
 * reel symbol into that view's animation and marks the other cells in the block as owned by it.
 * Blocks at least 3x3 also force the pay animation and play the symbol's own expand sound, and one
 * general expand sound follows. Before payline results are shown, HideSymbols waits the big
 * symbol's animation time, then restores those cells to their normal sprites and stops the
 * off-screen animation. Init registers the handlers and Unload removes them; when a
 * SlotMachineFlow exists, OnReelsStopBlocking is not registered here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CustomSizedSymbolsView : CustomMechanicsView
{
    /// <summary>
    /// Pairs a symbol with its own expand sound, which is played when that symbol forms a big
    /// block.
    /// </summary>
    [Serializable]
    public class SymbolToSoundPair
    {
        public SymbolValue _symbolValue;
        public FCSoundClip _sound;
    }

    [Serializable]
    public class PatternView
    {
        public string _name;
        public SymbolAnimation _animation;
    }

    [SerializeField]
    private List<PatternView> _views = new List<PatternView>();

    public CustomSizedSymbols _model { get; private set; }

    public FCSoundClip _expandSound;
    public FCSoundClip _expandSoundFS;
    public SymbolToSoundPair[] _perSymbolExpandSound;

    /// <summary>
    /// Built in Init only when per-symbol sounds are configured and left null otherwise, which both
    /// lookups check; Dictionary.Add throws if the same symbol is listed twice.
    /// </summary>
    private Dictionary<SymbolValue, FCSoundClip> _expandSoundForSymbol;

    public float _delay = 0.5f;

    /// <summary>
    /// Seconds HideSymbols waits before restoring a big block, one value for low symbols and one
    /// for all others.
    /// </summary>
    public float _bigSymbolAnimTime;
    public float _bigLowSymbolAnimTime;

    private SlotMachine _slotMachine;

    private List<CustomSizedSymbols.DetectionResult> _activeSymbols;

    private bool _useNewFlow = false;

    protected override void Init()
    {
        _slotMachine = SlotMachine.instance;

        _model = GetComponent<CustomSizedSymbols>();
        // Returning here also skips the handler registration and the creation of _activeSymbols
        // and the sound map.
        if (_model == null)
        {
            FC.Debug.LogError("CustomSizedSymbols not found.");
            return;
        }

        if(Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
        }

        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopBlocking.Add(OnReelsStopBlocking);
        }

        _slotMachine.OnBeforeShowPaylineResultsBlocking.Add(OnBeforeShowPaylineResultsBlocking);

        if (_perSymbolExpandSound.Length > 0)
        {
            _expandSoundForSymbol = new Dictionary<SymbolValue, FCSoundClip>();
            for (int i = 0, imax = _perSymbolExpandSound.Length; i < imax; ++i)
            {
                _expandSoundForSymbol.Add(_perSymbolExpandSound[i]._symbolValue, _perSymbolExpandSound[i]._sound);
            }
        }

        _activeSymbols = new List<CustomSizedSymbols.DetectionResult>();
    }

    protected override void Unload()
    {
        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopBlocking.Remove(OnReelsStopBlocking);
        }

        _slotMachine.OnBeforeShowPaylineResultsBlocking.Remove(OnBeforeShowPaylineResultsBlocking);
    }

    /// <summary>
    /// Clears the shown detections as a side effect before reporting the model's flag.
    /// </summary>
    public bool ShouldRunView()
    {
        _activeSymbols.Clear();

        return _model._triggered;
    }

    public IEnumerator OnReelsStopBlocking()
    {
        yield return new WaitForSeconds(_delay);

        foreach (CustomSizedSymbols.DetectionResult dr in _model._detected)
        {

            PatternView view = GetViewByName(dr._pattern._name);
            // A detection with no view of the same name is skipped, so its cells keep their normal
            // symbols.
            if (view == null)
                continue;

            ReelSymbol2D parentSymbol = CreateView(dr, view);

            if (dr._pattern._height >= 3 && dr._pattern._width >= 3)
            {
                // Force the pay animation
                OffScreenCameras.instance.PlayAnimation(parentSymbol, OffScreenCameras.AnimationSource.Normal);
                PlayExpandSoundForSymbol(dr._pattern._symbol);
            }

            _activeSymbols.Add(dr);
        }

        // The general expand sound plays once after the loop, whichever detections were shown.
        if (_slotMachine._isFreeSpinningOrWonFreeSpins)
        {
            AudioPlayer.instance.PlaySoundEffect(_expandSoundFS);
        }
        else
        {
            AudioPlayer.instance.PlaySoundEffect(_expandSound);
        }
    }

    private IEnumerator OnBeforeShowPaylineResultsBlocking()
    {
        yield return StartCoroutine(HideSymbols());
    }

    public IEnumerator HideSymbols()
    {
        if (!_model._triggered)
            yield break;

        CustomSizedSymbols.DetectionResult bigSymbol = null;
       
        // When there are several big blocks, the last one in detection order is the one restored
        // below.
        foreach (CustomSizedSymbols.DetectionResult dr in _model._detected)
        {
            if (dr._pattern._height >= 3 && dr._pattern._width >= 3)
            {
                bigSymbol = dr;
            }
        }

        if (bigSymbol != null)
        {
            float waitTime = Symbol.IsLowSymbol(bigSymbol._pattern._symbol) ? _bigLowSymbolAnimTime : _bigSymbolAnimTime;
            yield return new WaitForSeconds(waitTime);

            RestoreView(bigSymbol, false);
            OffScreenCameras.instance.PauseAnimation(new SymbolPosition(bigSymbol._x, bigSymbol._y), true);
            OffScreenCameras.instance.DisableSpecificAnimation(bigSymbol._pattern._symbol);
        }

        // This fixed pause runs whether or not a big block was found.
        yield return new WaitForSeconds(0.2f);
    }

    public void PlayExpandSoundForSymbol(SymbolValue symbol, float delay = 0f, Action<AudioSource> almostFinishCb = null)
    {
        FCSoundClip sound;
        if (_expandSoundForSymbol != null && _expandSoundForSymbol.TryGetValue(symbol, out sound))
        {
            AudioPlayer.instance.PlaySoundEffect(sound, delay, almostFinishCb: almostFinishCb);
        }
    }

    public FCSoundClip GetSymbolSound(SymbolValue symbol)
    {
        FCSoundClip s = null;
        if (_expandSoundForSymbol != null)
            _expandSoundForSymbol.TryGetValue(symbol, out s);

        return s;
    }

    public PatternView GetViewByName(string name)
    {
        // Returns the first view whose name equals the pattern name, or null when no view matches.
        PatternView view = _views.Find(a => a._name == name);
        return view;
    }

    /// <summary>
    /// Walks the block x then y, so the corner cell is visited first and becomes the owner before
    /// any other cell points to it. Returns the corner symbol, or null if that cell is not a
    /// ReelSymbol2D.
    /// </summary>
    public ReelSymbol2D CreateView(CustomSizedSymbols.DetectionResult dr, CustomSizedSymbolsView.PatternView view)
    {
        ReelSymbol2D parentSymbol = null;
        ReelSymbol2D tallSymbol = null;

        for (int x = dr._x; x < dr._x + dr._pattern._width; ++x)
        {
            for (int y = dr._y; y < dr._y + dr._pattern._height; ++y)
            {
                ReelSymbol2D symbol = ReelManagerView.instance.GetSymbols(x)[y] as ReelSymbol2D;

                if (symbol == null)
                    continue;

                if (x == dr._x && y == dr._y)
                {
                    tallSymbol = symbol;

                    // The sprite data is copied before ClearData, and only its prefabs are then
                    // swapped for the view's animation.
                    SymbolSpriteData data = new SymbolSpriteData(symbol._SpriteData);

                    symbol.ClearData();

                    data._symbolAnimationPrefab = view._animation;
                    data._expandingSymbolAnimation = null;
                    data._symbolStaticPrefab = null;

                    string name = dr._pattern._name;

                    symbol.SetSpriteData(data, false, null, name);
                    symbol._symbolAnimation.name = name;

                    // Set the mask shader correctly so it applies for either smear or squeeze even when running out of a standard playline position
                    symbol._symbolAnimation.SetMaskIdToReel(x);

                    parentSymbol = symbol;
                }
                else
                {
                    symbol.ClearData();
                    symbol.SetTallSymbolOwner(tallSymbol);
                }
            }
        }

        return parentSymbol;
    }

    /// <summary>
    /// Resets every cell of the block to the standard sprite of the pattern's symbol and returns
    /// the restored symbols.
    /// </summary>
    public List<ReelSymbol2D> RestoreView(CustomSizedSymbols.DetectionResult dr, bool animate)
    {
        List<ReelSymbol2D> activeSymbols = new List<ReelSymbol2D>();

        for (int x = dr._x; x < dr._x + dr._pattern._width; ++x)
        {
            for (int y = dr._y; y < dr._y + dr._pattern._height; ++y)
            {
                ReelSymbol2D symbol = ReelManagerView.instance.GetSymbols(x)[y] as ReelSymbol2D;

                if (symbol == null)
                    continue;

                // Reset it to standard configuration
                symbol.ClearData();

                SymbolSpriteData data = _slotMachine._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(dr._pattern._symbol);

                symbol.SetSpriteData(data);

                activeSymbols.Add(symbol);

                if (animate)
                {
                    // With animate set, each cell starts at row 0 of its reel and moves back to
                    // its own place over 0.2 seconds.
                    ReelSymbol2D firstSymbol = ReelManagerView.instance.GetSymbols(x)[0] as ReelSymbol2D;

                    // The local end position is read before the root is moved, otherwise the tween
                    // would target the starting point.
                    Vector3 endPos = symbol._SymbolRoot.localPosition;

                    symbol._SymbolRoot.position = firstSymbol._SymbolRoot.position;
                    symbol._SymbolRoot.DOLocalMove(endPos, .2f);
                }
            }
        }

        return activeSymbols;
    }
}
