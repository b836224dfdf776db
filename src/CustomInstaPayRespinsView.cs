/*
 * Runs a hold-and-respin bonus on top of the main slot reels. A single-symbol spinning reel covers
 * each visible cell; cells showing the mechanic's respin symbol lock, and the rest spin round
 * after round following the result lists held by CustomInstaPayRespins. InitReels builds the
 * overlay reels and borders once the machine layout exists. DoRespins drives the rounds: SetupSpin
 * picks each reel's stop value, and RespinOnReelStop and InstaPayCor count stops so the round can
 * finish. Landed jackpots pay through a trail into the last-win count-up, and the RespinReset
 * delegate undoes their visuals before the next round; reels filled with respin symbols become one
 * tall animated symbol.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CustomInstaPayRespinsView : MonoBehaviour
{
    #region Public Fields

    [Header("Single Symbol Reel Config")]
    public ReelsConfigAsset _reelConfig;
    /// <summary>
    /// Prefab set as the symbol override on the reel config before each overlay reel is
    /// instantiated in InitReels.
    /// </summary>
    public ReelSymbol _symbolPrefab;
    public GameObject _borderVfx;
    public GameObject _borderVfxFullReel;
    /// <summary>
    /// Symbols the first overlay reel spins through each round; together with _spinTime it fixes
    /// the per-symbol speed used to stagger later reels.
    /// </summary>
    public int _numSymbolsToSpin;
    public float _spinTime;
    public float _spinDelay;
    public AnimationCurve _spinCurve;
    /// <summary>
    /// Extra symbols added per reel in setup order, so the reel set up n-th spins n *
    /// _spinAddSymbols more and stops later.
    /// </summary>
    public int _spinAddSymbols;
    public bool _usesOversizedSymbols;

    [Header("Jackpot Anim Config")]
    public string _cameraLayer;
    public int _orderInSortingLayer;
    public Transform _countUpVfx;
    /// <summary>
    /// Indexed by reel id in TrailToCoinBox, so it needs one range per reel; each range bounds the
    /// random arc height of a jackpot trail.
    /// </summary>
    public FloatRange[] _vfxPowerRange;
    /// <summary>
    /// Length of one jackpot trail, and also the gap between successive trails of one round in
    /// InstaPayCor.
    /// </summary>
    public float _animTime;
    public float _perSymbolDelay;
    public float _gotJackpotsDelay;
    public FCSoundClip _jackpotSound;
    public bool _useFreespinVfx;
    public tk2dCamera _secondaryCameraPrefab;

    [Header("Full Reel Anim Config")]
    public SymbolAnimation _firstReelAnim;
    public float _fullReelAnimIntroTime;
    /// <summary>
    /// Period used to bring a newly completed full reel's animation into step with those already
    /// playing.
    /// </summary>
    public float _fullReelAnimLoopTime;
    public Transform _symbolLandAnim;

    [Header("Plus Respin")]
    public SpriteRenderer _plusRespinVfx;
    public float _plusRespinAnimTime;
    public float _preRespinDelay = 2f;
    public FCSoundClip _plusRespinSound;

    [Header("Sounds")]
    public FCMusicClip _respinBGM;
    public FCSoundClip _respinSymbolLand;
    public FCSoundClip _lastRespinSymbolOnReelLand;
    public FCSoundClip _fullReelAnimExpand;

    /// <summary>
    /// Receives the world position of the symbol being converted to a respin symbol and returns the
    /// seconds DoRespins waits before playing its land effect.
    /// </summary>
    public Func<Vector3, float> OnRespinAssistSymbolAdded;
    /// <summary>
    /// Invoked with the jackpot type as soon as a jackpot symbol stops, before its trail starts.
    /// </summary>
    public Action<CustomInstaPayRespins.InstaPayJackpotTypes> OnJackpotPayOut;
    public Action OnRespinsStart;
    public Action OnRespinsEnd;
    
    #endregion

    #region Private Fields

    /// <summary>
    /// Collects one restore action per jackpot landed in a round; DoRespins invokes and clears it
    /// before each following spin and once after the last round.
    /// </summary>
    private Action RespinReset;
    
    private OrderedReels _respinReels;
    private SlotMachine _sm;
    private CustomInstaPayRespins _mechanic;

    /// <summary>
    /// Overlay reels indexed [reel][cell], one per visible cell.
    /// </summary>
    private ReelControllerSingleSymbol[][] _reels;
    /// <summary>
    /// Overlay reels that must stop on the respin symbol this round; SetupSpin reads it, and after
    /// the round these reels leave the spinning list.
    /// </summary>
    private HashSet<ReelControllerSingleSymbol> _landingReels;

    /// <summary>
    /// Jackpots still waiting for a reel in the current round; SetupSpin removes each entry once it
    /// is matched.
    /// </summary>
    private List<InstaPayJackpotSymbolData> _jackpotData;
    /// <summary>
    /// Current round's jackpots keyed by GetUniqueIntBoardPosition, kept until RespinReset removes
    /// them, so GetJackpotTypeForPosition can report them.
    /// </summary>
    private Dictionary<int, InstaPayJackpotSymbolData> _spinningJackpots;

    /// <summary>
    /// Per-cell borders indexed like _reels; _tallSymbolBorders holds one border per reel for reels
    /// turned into a single tall symbol.
    /// </summary>
    private RespinBorder[][] _vfxPerSymbol;
    private RespinBorder[] _tallSymbolBorders;
    /// <summary>
    /// Seconds per symbol, _spinTime / _numSymbolsToSpin; 2 s over 20 symbols gives 0.1 s.
    /// </summary>
    private float _spinSpeed;
    /// <summary>
    /// _reelsToSpin and _stoppedReels form the round barrier: DoRespins polls until the stop count
    /// equals the number of reels started.
    /// </summary>
    private int _reelsToSpin;
    private int _stoppedReels;
    /// <summary>
    /// Each SetupSpin call overwrites it, so it ends as the stop time of the last reel set up,
    /// which is the latest stop whenever _spinAddSymbols is not negative.
    /// </summary>
    private float _intialSpinStopTime;     // Used to match the landing time of respin symbols with jackpot symbols
    /// <summary>
    /// Symbols held in place with their special animation running; released by
    /// ShowFullReelAnimation or at the end of DoRespins.
    /// </summary>
    private List<ReelSymbol> _lockedSymbols;
    /// <summary>
    /// Lets only the first jackpot of a DoRespins run reset the last-win display and force its
    /// count-up.
    /// </summary>
    private bool _lastWinCountUpActive;
    /// <summary>
    /// Landing-order counter for this round's jackpots; once every reel is set up it equals the
    /// round's jackpot count.
    /// </summary>
    private int _jackpotCount;
    /// <summary>
    /// Time at which the most recent full-reel intro ends; used to phase loop restarts and the
    /// pause after each round.
    /// </summary>
    private float _lastfullReelAnimationStart;
    /// <summary>
    /// The first symbol of each full reel, which carries the tall animation for the whole reel.
    /// </summary>
    private List<ReelSymbol> _tallSymbolOwners;
    private FCSoundClip _reelStart;
    private FCSoundClip _reelStop;
    private float _reelSoundVolume;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        _sm = SlotMachine.instance;
        _mechanic = _sm._model.GetCustomMechanics<CustomInstaPayRespins>();
        // Reel strip source for every overlay reel; only its first column is used, in both
        // SetupSpin and InitReels.
        _respinReels = _sm._model._symbolCollectionManagerModel.GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.special_reel_2);
        _sm._model._symbolCollectionManagerModel._usingBlankSymbols = false;
        _landingReels = new HashSet<ReelControllerSingleSymbol>();
        _jackpotData = new List<InstaPayJackpotSymbolData>();
        _spinningJackpots = new Dictionary<int, InstaPayJackpotSymbolData>();
        _lockedSymbols = new List<ReelSymbol>();
        _tallSymbolOwners = new List<ReelSymbol>();
        // The overlay reels copy the main reel layout, so they are built only once the reel
        // manager reports setup complete; OnDestroy removes this handler.
        ReelManagerView.instance.OnMachineSetupComplete += InitReels;
        if (_secondaryCameraPrefab != null)
        {
            OffScreenCameras.instance._secondaryCameraPrefab = _secondaryCameraPrefab;
        }

        #region Cache Sounds

        // A theme reel-start sound counts only when it has an audio clip; otherwise the global
        // default plays.
        if (_sm._themeConfig._reelStart != null && _sm._themeConfig._reelStart._audioClip != null)
        {
            _reelStart = _sm._themeConfig._reelStart;
        }
        else
        {
            _reelStart = AudioPlayer.instance._globalAudio._defaultReelStart;
        }

        SlotMachineThemeConfig.AudioOverride[] _layOverrides = _sm._themeConfig._sfxOverrides;
        if (_layOverrides != null && _layOverrides.Length > 0)
        {
            // The loop does not stop at a match, so the last NormalReelStop override in the array
            // wins; with none, the global stop sound is used.
            for (int i = 0, count = _layOverrides.Length; i < count; i++)
            {
                if (_layOverrides[i].sfx == ReelSpinSFX.NormalReelStop)
                {
                    _reelStop = _layOverrides[i].clip;
                }
            }
        }

        if (_reelStop == null)
        {
            _reelStop = AudioPlayer.instance._globalAudio._lights_normal_stop;
        }

        _reelSoundVolume = GameSettings.instance._soundSettings._reelStopVolume;

        #endregion
    }

    private void OnDestroy()
    {
        ReelManagerView.instance.OnMachineSetupComplete -= InitReels;
        OffScreenCameras.instance._secondaryCameraPrefab = null;
    }
    
    #endregion

    #region Public Methods

    public bool ShouldDoRespin()
    {
        // True when the mechanic holds at least one respin round; DoRespins reads that list with
        // no null check of its own.
        return _mechanic._respinResults != null && _mechanic._respinResults.Count > 0;
    }

    public IEnumerator DoRespins()
    {
        _lastWinCountUpActive = false;
        _lockedSymbols.Clear();
        _tallSymbolOwners.Clear();

        // Lock in all the non-respin symbols
        List<ReelControllerSingleSymbol> spinningReels = new List<ReelControllerSingleSymbol>();
        // When the mechanic names a non-respin symbol, that visible symbol gets a land effect and
        // is then re-skinned with the respin symbol's sprite, so it counts as a locked respin
        // symbol from here on.
        if (_mechanic._nonRespinSymbol != null)
        {
            ReelSymbol symbol = ReelManagerView.instance.GetVisibleSymbol(_mechanic._nonRespinSymbol);
            float waitTime = 0f;

            if (OnRespinAssistSymbolAdded != null)
            {
                waitTime = OnRespinAssistSymbolAdded(symbol.GetPosition());
            }
            
            // Vfx will not play until other vfx in the scene are done animating
            yield return new WaitForSeconds(waitTime);
            FCUtils.InstantiateAsChild(_symbolLandAnim, symbol._SymbolRoot);
            
            AudioPlayer.instance.PlaySoundEffect(_lastRespinSymbolOnReelLand, 0f);

            yield return new WaitForSeconds(0.1f);
            symbol.ClearData();
            symbol.SetSpriteData(SlotMachine.instance._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_mechanic._symbol));
            yield return new WaitForSeconds(_preRespinDelay);
        }

        #region Start Respin Music

        // With _useFreespinVfx set and no free spins running, the bonus borrows the free-spin
        // flow, UI event and music; the same condition undoes this after the rounds. Otherwise
        // only bonus music plays, if valid.
        if (_useFreespinVfx && !_sm._inFreeSpinModeOrWonFreeSpins)
        {
            SlotMachineFlow flow = Core.Get<SlotMachineFlow>();
            FreeSpinsStartFlow freeSpinFlow = flow.GetMechanics<FreeSpinsStartFlow>();
            freeSpinFlow.Init(flow);
            _sm._inFreeSpinModeVfx = true;
            _sm.EmitOnStartFreeSpins(_sm._model._numFreeSpins);
            if (_respinBGM != null)
            {
                MusicController.instance.SetFreeSpinsMusic(_respinBGM);
                MusicController.instance.PlayFreeSpinsMusic();
            }
        }
        
        else if (FCMusicClip.IsValid(_respinBGM))
        {
            MusicController.instance.PlayBonusMusic(_respinBGM);
        }
        SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(true);
        #endregion
        
        yield return new WaitForSeconds(0.5f);

        // Play full reel animation first, then assign "full reel" behavior for respin symbols
        // Keep track of which reels will not spin
        
        var tallSymbolReels = new HashSet<int>();
        // The FULL_REEL_INDEX reel always becomes a full reel; the loop below checks reels from
        // index 1 upward, so reel 0 is never checked by it.
        ShowFullReelAnimation(_mechanic.FULL_REEL_INDEX);
        tallSymbolReels.Add(_mechanic.FULL_REEL_INDEX);
        _lastfullReelAnimationStart = Time.time + _fullReelAnimIntroTime;
        for (int r = 1, rCount = ReelManagerView.instance._NumReels; r < rCount; r++)
        {
            if (CheckForFullReelOfRespinSymbol(r))
            {
                ShowFullReelAnimation(r);
                tallSymbolReels.Add(r);
            }
        }
        yield return new WaitForSeconds(_fullReelAnimIntroTime);
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            // Symbols whose visible id falls outside the overlay row count are deactivated for the
            // bonus and reactivated at the end; the bound uses reel 0's row count for every reel.
            if (symbol._SymbolVisibleId < 0 || symbol._SymbolVisibleId >= _reels[0].Length)
            {
                symbol._SymbolRoot.gameObject.SetActive(false);
                return;
            }

            if (symbol._SymbolValue != _mechanic._symbol)
            {
                // ForEachSymbol's index s is one above the overlay cell index, so s - 1 picks the
                // overlay reel covering this symbol.
                var respinReel = _reels[reelId][s - 1];
                respinReel.Show(symbol as ReelSymbol2D);
                spinningReels.Add(respinReel);
            }
            else
            {
                // Every respin symbol is locked, but those on a full reel already show the tall
                // animation, so only the others get their own animation and border.
                _lockedSymbols.Add(symbol);
                if (!tallSymbolReels.Contains(reelId))
                {
                    symbol.HideSymbol();
                    OffScreenCameras.instance.PlayAnimation(symbol, OffScreenCameras.AnimationSource.Special, null, null, true, true);
                    _vfxPerSymbol[reelId][s - 1].Show();
                }
            }
        });
        
        if (OnRespinsStart != null)
        {
            OnRespinsStart();
        }

        List<int> results = _mechanic._respinResults;
        List<List<CustomInstaPayRespins.InstaPayJackpotTypes>> jackpotResults = _mechanic._jackpotResults;
        int resultIndex = 0;
        int respinsSymbolPosIndex = 0;
        int jackpotSymbolPosIndex = 0;

        // Loop until all respins are complete
        _spinSpeed = _spinTime / _numSymbolsToSpin;
        // One pass per round; the bonus ends when the result list runs out or every cell has
        // locked.
        while (spinningReels.Count > 0 && resultIndex < results.Count)
        {
            int numRespinSymbols = results[resultIndex];

            // Get reel positions
            _landingReels.Clear();
            // Positions are consumed in order until this round's count of distinct reels is
            // reached; a repeated position still advances the index.
            while (_landingReels.Count < numRespinSymbols)
            {
                SymbolPosition pos = _mechanic._respinPositions[respinsSymbolPosIndex++];
                ReelControllerSingleSymbol reel = _reels[pos._reel][pos._position];
                if (!_landingReels.Contains(reel))
                {
                    _landingReels.Add(reel);
                }
            }

            // Get jackpot positions if in a jackpot
            _spinningJackpots.Clear();
            _jackpotData.Clear();
            // Jackpot types for this round pair in order with the next entries of
            // _jackpotPositions, which is read as one continuous list across rounds.
            if (jackpotResults != null && jackpotResults.Count > 0 && jackpotResults[resultIndex] != null
                && jackpotResults[resultIndex].Count > 0)
            {
                for (int index = 0, count = jackpotResults[resultIndex].Count; index < count; index++)
                {
                    _jackpotData.Add(new InstaPayJackpotSymbolData(jackpotResults[resultIndex][index], _mechanic._jackpotPositions[jackpotSymbolPosIndex++]));
                }
            }

            // Every round after the first shows the plus-respin effect before spinning.
            if (resultIndex > 0 && resultIndex < results.Count)
            {
                // Don't exit respins by "+ 1 respin" reel stop vfx
                ShowPlusRespinVfx();
            }

            resultIndex++;

            yield return new WaitForSeconds(_spinDelay);
            
            // Restores the previous round's jackpot symbols before the reels spin again; on the
            // first round the delegate is null.
            if (RespinReset != null)
            {
                RespinReset();
            }

            RespinReset = null;
            // Counters are reset before any reel starts, because stops are counted from callbacks
            // during the spin.
            int numSpinningReels = 0;
            _reelsToSpin = spinningReels.Count;
            _stoppedReels = 0;
            _jackpotCount = 0;

            AudioPlayer.instance.PlaySoundEffect(_reelStart, 0f, _reelSoundVolume);

            // BEGIN REEL SPIN
            for (int i = 0; i < spinningReels.Count; i++)
            {
                ReelControllerSingleSymbol reel = spinningReels[i];
                // The setup index grows with each reel, so later reels in the list spin longer and
                // land later.
                SetupSpin(reel, numSpinningReels);
                numSpinningReels++;
            }


            // Released once every started reel has reported a stop; jackpot reels report only at
            // the end of InstaPayCor, after their trails.
            while (_stoppedReels != _reelsToSpin)
            {
                yield return null;
            }

            // Reels that stopped on the respin symbol lock and leave the list; the rest spin again
            // next round.
            foreach (ReelControllerSingleSymbol reel in _landingReels)
            {
                spinningReels.Remove(reel);
            }

            // The wait covers whatever is left of the latest full-reel intro, counted as the field
            // plus one more intro length. Example: field 12.0, intro 0.5, now 11.8 gives 0.7, so
            // the pause is 1.7 s; when negative the pause is 1 s.
            float extraDelay = _lastfullReelAnimationStart + _fullReelAnimIntroTime - Time.time;
            yield return new WaitForSeconds(1f + (extraDelay > 0f ? extraDelay : 0f));
        }

        // Restores the jackpot symbols from the last spin before the respin cells are hidden.
        if (RespinReset != null)
        {
            RespinReset();
        }

        RespinReset = null;

        // Loop out any reels that did not get "respin symbols" this outcome
        for (int i = spinningReels.Count - 1; i >= 0; i--)
        {
            ReelControllerSingleSymbol reel = spinningReels[i];
            reel.SaveAndHide();
            spinningReels.Remove(reel);
        }
        // Locked symbols go back to their static sprite with animation paused.
        for (int i = 0, count = _lockedSymbols.Count; i < count; i++)
        {
            OffScreenCameras.instance.PauseAnimation(_lockedSymbols[i]._VisibleSymbolPosition);
            _lockedSymbols[i].ShowSymbol();
        }

        OffScreenCameras.instance.DisableSpecificAnimation(_mechanic._symbol);
        // Full-reel owners revert to a static tall symbol; each takes the custom-size id named for
        // reel 0, whatever reel it is on.
        for (int i = 0, count = _tallSymbolOwners.Count; i < count; i++)
        {
            OffScreenCameras.instance.PauseAnimation(_tallSymbolOwners[i]._VisibleSymbolPosition);
            _tallSymbolBorders[_tallSymbolOwners[i]._ReelId].Hide();
            _tallSymbolOwners[i].SetNewCustomSizeSymbolId(_firstReelAnim.name + "_reel_0");
            _tallSymbolOwners[i].ShowSymbol();
        }

        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            // Same row bound as at the start: hidden symbols come back, visible ones lose their
            // per-cell border.
            if (symbol._SymbolVisibleId < 0 || symbol._SymbolVisibleId >= _reels[0].Length)
            {
                symbol._SymbolRoot.gameObject.SetActive(true);
                return;
            }
            _vfxPerSymbol[reelId][s - 1].Hide();
        });

        // Outside free spins the normal music returns and any borrowed free-spin presentation is
        // turned off; inside free spins the free-spin music resumes.
        if (!_sm._inFreeSpinModeOrWonFreeSpins)
        {
            MusicController.instance.PlayMusic();
            if (_useFreespinVfx)
            {
                _sm.EmitOnEndFreeSpins(0);
                _sm._inFreeSpinModeVfx = false;
                _sm._uiManagerSlotMachine.SetFreeSpinUiEnabled(false, true);
            }
        }
        else
        {
            MusicController.instance.PlayFreeSpinsMusic();
        }
        SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(false);
        if (OnRespinsEnd!=null)
        {
            OnRespinsEnd();
        }
        
        // This prevents the baseline "paid missed big win threshold" from triggering "LOSE" vfx on the return to the base game
        // For theme -> "roll up sequence"
        SlotMachineFlow machineFlow = Core.Get<SlotMachineFlow>();
        machineFlow.ResetFlowStartTime();
    }

    #endregion

    #region Private Methods

    private void ShowPlusRespinVfx()
    {
        // The effect sits at the reel holder and starts transparent. Timings add up to
        // _plusRespinAnimTime: for 1.5 s, a 0.35 s punch plus a 1.15 s rise, and a 0.2 s fade-in,
        // 1.0 s hold and 0.3 s fade-out.
        SpriteRenderer respinVfx = Instantiate(_plusRespinVfx);
        respinVfx.transform.position = SlotMachine.instance._reelsHolder.position;
        respinVfx.color = new Color(1f, 1f, 1f, 0f);
        SlotMachine.instance._uiManagerSlotMachine._winBoxAnimation.PlayWinboxVFX();
        if (FCSoundClip.IsValid(_plusRespinSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_plusRespinSound, 0f);
        }

        Sequence seq = DOTween.Sequence();
        seq.Append(respinVfx.transform.DOPunchScale(Vector3.one * 0.15f, 0.35f, 2, 1f)
            .SetEase(Ease.InOutCirc));
        seq.Append(respinVfx.transform.DOLocalMoveY(respinVfx.transform.position.y + 100f, _plusRespinAnimTime - 0.35f)
            .SetEase(Ease.InQuart));

        Sequence alpha = DOTween.Sequence();
        alpha.Append(respinVfx.DOFade(1f, 0.2f)).AppendInterval(_plusRespinAnimTime - 0.5f)
            .Append(respinVfx.DOFade(0f, 0.3f));
    }

    private void SetupSpin(ReelControllerSingleSymbol reel, int numSpinningReels)
    {
        // Each spin resets the strip to the first column of the respin reel set.
        reel.SetReelStrip(_respinReels._symbols[0].ToArray());

        // Extra symbols and extra time grow together at _spinSpeed, so speed stays constant while
        // stop time grows. Example: 20 symbols in 2 s, _spinAddSymbols 3, index 2: 6 extra, 26
        // symbols over 2.6 s.
        int additionalSymbols = numSpinningReels * _spinAddSymbols;
        int totalSymbolsToSpin = _numSymbolsToSpin + additionalSymbols;
        float totalTimeToSpin = _spinTime + (_spinSpeed * additionalSymbols);
        SymbolValue stopValue = SymbolValue.None;

        InstaPayJackpotSymbolData data = null;
        for (int j = 0, jCount = _jackpotData.Count; j < jCount; j++)
        {
            SymbolPosition pos = _jackpotData[j]._position;
            // The first pending jackpot whose position matches this reel's cell is taken and
            // removed, so each jackpot stops at most one reel.
            if (pos.Equals(reel._viewSymbol._VisibleSymbolPosition))
            {
                data = _jackpotData[j];
                break;
            }
        }

        // A jackpot takes precedence over a respin landing; reels that are neither request
        // SymbolValue.None.
        if (data != null)
        {
            _jackpotData.Remove(data);
            stopValue = SymbolValue.Jackpot_Symbol;
            data._landingOrder = _jackpotCount++;
            // Dictionary.Add throws if two jackpots of one round share a board position.
            _spinningJackpots.Add(data._position.GetUniqueIntBoardPosition(), data);
        }
        else if (_landingReels.Contains(reel))
        {
            stopValue = _mechanic._symbol;
        }

        reel.DoSpin(totalSymbolsToSpin, totalTimeToSpin, _spinCurve, stopValue, true, RespinOnReelStop);
        _intialSpinStopTime = Time.time + totalTimeToSpin;
    }

    /// <summary>
    /// Stop callback passed to DoSpin for every overlay reel.
    /// </summary>
    private void RespinOnReelStop(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
    {
        if (FCSoundClip.IsValid(_reelStop))
        {
            AudioPlayer.instance.PlaySoundEffect(_reelStop, 0f, _reelSoundVolume);
        }

        // Jackpot stops are not counted here; InstaPayCor counts them after its trail, which holds
        // the round open.
        if (symbolValue == SymbolValue.Jackpot_Symbol)
        {
            StartCoroutine(InstaPayCor(reel));
        }
        else
        {
            _stoppedReels++;
            if (symbolValue == _mechanic._symbol)
            {
                reel.SaveAndHide();

                // Check if reel has all o' respin symbols after this stop
                if (CheckForFullReelOfRespinSymbol(reel._viewSymbol._ReelId))
                {
                    // Just start the animation again on loop - place in queue after the symbols land and other current animations are finished
                    float elapsed = Time.time - _lastfullReelAnimationStart;
                    float waitTime = _fullReelAnimLoopTime - (elapsed % _fullReelAnimLoopTime);

                    if (waitTime < 0f)
                    {
                        waitTime = 0f;
                    }
                    HelperMethods.CallAfterDelay(
                        () =>
                        {
                            ShowFullReelAnimation(reel._viewSymbol._ReelId);
                        }, waitTime);
                    
                    _lastfullReelAnimationStart = Time.time + waitTime + _fullReelAnimIntroTime;
                    
                    if (FCSoundClip.IsValid(_lastRespinSymbolOnReelLand))
                    {
                        AudioPlayer.instance.PlaySoundEffect(_lastRespinSymbolOnReelLand, 0f);
                    }
                }
                
                else if (FCSoundClip.IsValid(_respinSymbolLand))
                {
                    AudioPlayer.instance.PlaySoundEffect(_respinSymbolLand, 0f);
                }

                // The landed cell gets its border and special animation and joins the locked set.
                var pos = reel._viewSymbol._VisibleSymbolPosition;
                _vfxPerSymbol[pos._reel][pos._position].Show();

                if (reel._viewSymbol._symbolAnimation._specialAnimatedGameObject != null)
                {
                    if (reel._viewSymbol._symbolAnimation._hideStaticDuringSpineAnimation)
                    {
                        reel._viewSymbol.HideSymbol();
                    }
                    OffScreenCameras.instance.PlayAnimation(reel._viewSymbol, OffScreenCameras.AnimationSource.Special, null, null, true, true);
                }
                
                _lockedSymbols.Add(reel._viewSymbol);
            }
        }
    }

    /// <summary>
    /// Coroutine for one landed jackpot: hides the reel, raises the symbol onto the jackpot camera
    /// layer, plays its animation, waits for the round's last stop, then runs its trail in landing
    /// order.
    /// </summary>
    private IEnumerator InstaPayCor(ReelControllerSingleSymbol reel)
    {
        var symbol = reel._viewSymbol;
        var uniqueInt = reel._viewSymbol._VisibleSymbolPosition.GetUniqueIntBoardPosition();
        var data = _spinningJackpots[uniqueInt];
        reel.SaveAndHide();
        
        if (FCSoundClip.IsValid(_jackpotSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_jackpotSound, 0f);
        }

        SetLockedSymbolLayer(symbol._symbolAnimation.gameObject);

        // ANIMATION
        if (symbol._symbolAnimation._specialAnimatedGameObject != null)
        {
            symbol._symbolAnimation.PlaySpecialAnimation1(symbol);
        }

        if (OnJackpotPayOut != null)
        {
            OnJackpotPayOut(data._type);
        }

        // Waits for the latest reel stop of the round, so every jackpot starts its trail timing
        // from the same moment.
        while (Time.time < _intialSpinStopTime)
        {
            yield return null;
        }
        
        // Setup countup that stays turned on while respins are active
        if (!_lastWinCountUpActive)
        {
            CreditBalance.instanceLastWin.Reset();
            _sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1f);
            InformationMessages.instance.ForceLastWinCountUp(true);
            _lastWinCountUpActive = true;
        }

        // Will not trail to coinbox until other vfx are complete
        yield return new WaitForSeconds(data._landingOrder * _animTime);
        TrailToCoinBox(data, symbol.GetPosition(), reel._viewSymbol._ReelId);
        yield return new WaitForSeconds((_jackpotCount - data._landingOrder) * _animTime);

        // After end of coroutine, reel should show number again and jackpot symbol should return to it's idle animation
        RespinReset += () =>
        {
            RestoreLockedSymbolLayer(symbol._symbolAnimation.gameObject);
            symbol._symbolAnimation.MakeStatic();
            reel.ShowNoClear();
            _spinningJackpots.Remove(uniqueInt);
        };
        
        _stoppedReels++;
    }

    private bool CheckForFullReelOfRespinSymbol(int reelId)
    {
        // True only when every visible symbol on the main reel is the respin symbol; a reel with
        // no visible symbols returns true.
        var symbols = ReelManagerView.instance.GetReel(reelId)._symbolsVisible;
        for (int i = 0, count = symbols.Length; i < count; i++)
        {
            if (symbols[i]._SymbolValue != _mechanic._symbol)
            {
                return false;
            }
        }

        return true;
    }

    private void ShowFullReelAnimation(int reelId)
    {
        var symbols = ReelManagerView.instance.GetReel(reelId)._symbolsVisible;

        ReelSymbol firstSymbol = null;
        for (int i = 0, count = symbols.Length; i < count; i++)
        {
            var symbol = symbols[i] as ReelSymbol2D;
            
            // Locked symbols on this reel are released, since the tall animation replaces their
            // own; the border index here is _SymbolVisibleId.
            if (_lockedSymbols.Contains(symbol))
            {
                OffScreenCameras.instance.PauseAnimation(symbol._VisibleSymbolPosition);
                symbol.ShowSymbol();
                _lockedSymbols.Remove(symbol);
                _vfxPerSymbol[reelId][symbol._SymbolVisibleId].Hide();
            }

            // The first symbol becomes the owner: a copy of its sprite data is changed to use
            // _firstReelAnim as a plain tall symbol and applied under a name carrying the reel id.
            if (i == 0)
            {
                firstSymbol = symbol;

                // Save info about vfx adjustments for 1 symbol, stretching for the rest
                SymbolSpriteData data = new SymbolSpriteData(symbol._SpriteData);
                symbol.ClearData();

                data._symbolAnimationPrefab = _firstReelAnim;
                data._expandingSymbolAnimation = null;
                data._symbolStaticPrefab = null;
                data._stackableShortSymbol = false;
                data.SetTallSymbolData(0, 0);

                string name = _firstReelAnim.name + "_reel_" + reelId;
                symbol.SetSpriteData(data, false, null, name);
                symbol._symbolAnimation.name = name;
                // The mask is taken from the FULL_REEL_INDEX reel for every full reel.
                symbol._symbolAnimation.SetMaskIdToReel(_mechanic.FULL_REEL_INDEX);
                if (symbol._symbolAnimation._specialAnimatedGameObject != null)
                {
                    symbol.HideSymbol();
                    OffScreenCameras.instance.PlayAnimation(symbol, OffScreenCameras.AnimationSource.Special, null, null, true, false);
                }
            }

            else
            {
                // The remaining symbols are cleared and attached to the owner as parts of one tall
                // symbol.
                symbol.ClearData();
                symbol.SetTallSymbolOwner(firstSymbol as ReelSymbol2D);
            }
        }

        if (FCSoundClip.IsValid(_fullReelAnimExpand))
        {
            AudioPlayer.instance.PlaySoundEffect(_fullReelAnimExpand, 0f);
        }
        _tallSymbolOwners.Add(firstSymbol);

        // The tall border appears only after the intro has played.
        HelperMethods.CallAfterDelay(() =>
        {
            _tallSymbolBorders[reelId].Show();
        }, _fullReelAnimIntroTime);
    }

    private void TrailToCoinBox(InstaPayJackpotSymbolData data, Vector3 startPos, int reelId)
    {
        // Prize is the jackpot's multiplier times the last bet; a value of 50 on a bet of 2 gives
        // 100 credits, added when the trail lands.
        double prizeAmount = _mechanic.GetJackpotSymbolValue(data._type) * _sm._model._lastBetAmount;
        Transform trail = Instantiate(_countUpVfx);
        trail.transform.position = startPos;
        // The arc height is drawn per trail from the range for this reel.
        float startHeight = UnityEngine.Random.Range(_vfxPowerRange[reelId]._min, _vfxPowerRange[reelId]._max);

        trail.transform.DOCurvedMove2D(_sm._uiManagerSlotMachine._xPaysY.transform.position,
            startHeight,
            _animTime).OnComplete(() =>
        {
            CreditBalance.instanceLastWin.AddCredits(
                prizeAmount, 
                immediately: false
            );
            Destroy(trail.gameObject);
        });
    }

    /// <summary>
    /// Reports the jackpot type for a cell while its jackpot is in _spinningJackpots, from setup
    /// until RespinReset; any other cell gets the mechanic's display jackpot.
    /// </summary>
    public CustomInstaPayRespins.InstaPayJackpotTypes GetJackpotTypeForPosition(SymbolPosition position)
    {

        int uniqueInt = position.GetUniqueIntBoardPosition();
        InstaPayJackpotSymbolData data;
        if (_spinningJackpots.TryGetValue(uniqueInt, out data))
        {
            return data._type;
        }

        return _mechanic.GetShowJackpotSymbol();
    }

    /// <summary>
    /// Builds one hidden overlay reel and one hidden border per cell, plus one full-reel border per
    /// reel at its first symbol; cells are indexed from 0 in the order GetSymbols returns them.
    /// </summary>
    private void InitReels()
    {
        Vector2 symbolSize = _sm._themeConfig._SymbolSize;
        _reels = new ReelControllerSingleSymbol[ReelManagerView.instance._NumReels][];
        _vfxPerSymbol = new RespinBorder[ReelManagerView.instance._NumReels][];
        _tallSymbolBorders = new RespinBorder[ReelManagerView.instance._NumReels];
        for (int r = 0; r < _reels.Length; r++)
        {
            ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(r, false);
            _reels[r] = new ReelControllerSingleSymbol[symbols.Length];
            _vfxPerSymbol[r] = new RespinBorder[symbols.Length];

            GameObject fullReelBorder = Instantiate(_borderVfxFullReel);
            fullReelBorder.transform.SetParent(transform);
            fullReelBorder.transform.position = symbols[0].transform.position;
            _tallSymbolBorders[r] = fullReelBorder.GetComponent<RespinBorder>();
            _tallSymbolBorders[r].Hide(true);

            for (int s = 0; s < symbols.Length; s++)
            {
                // The config is initialised and given the symbol override again for each cell,
                // before that cell's reel is instantiated.
                ReelsConfig reelsConfig = _reelConfig._reelsConfig;
                reelsConfig.Init();
                reelsConfig.SetOverrideSymbolPrefab(_symbolPrefab);

                ReelControllerSingleSymbol reel = Instantiate(reelsConfig._ReelPrefab) as ReelControllerSingleSymbol;
                reel.Init(0, reelsConfig, SlotMachine.instance._uiManagerSlotMachine._reelCanvas, symbolSize.x, reelsConfig._ReelPadding);
                ReelSymbol symbol = symbols[s];

                reel.SetReelStrip(_respinReels._symbols[0].ToArray());

                reel.SetupReel(reelsConfig, symbolSize.x, symbolSize.y);
                reel.SetSymbolSize(symbolSize);
                // Scale and position copy the main reels so the overlay sits exactly over its
                // symbol.
                reel.transform.localScale = SlotMachine.instance._reelsHolder.localScale;
                reel.transform.position = symbol.GetPosition();
                reel._usingOversizedSymbols = _usesOversizedSymbols;
                reel.gameObject.SetActive(false);
                _reels[r][s] = reel;


                GameObject vfx = Instantiate(_borderVfx);
                vfx.transform.SetParent(transform);
                vfx.transform.position = symbol.GetPosition();
                _vfxPerSymbol[r][s] = vfx.GetComponent<RespinBorder>();
                _vfxPerSymbol[r][s].Hide(true);
            }
        }
    }
    
    /// <summary>
    /// Lifts a jackpot symbol onto the configured camera layer and sorting order while it animates;
    /// RestoreLockedSymbolLayer, run from RespinReset, returns it.
    /// </summary>
    private void SetLockedSymbolLayer(GameObject symbol)
    {
        HelperMethods.ChangeLayer(symbol, _cameraLayer);
        UITools.SetOrderInLayer(_orderInSortingLayer, symbol);

    }

    private void RestoreLockedSymbolLayer(GameObject symbol)
    {
        // Returns the symbol to the "Symbols" layer at order 0.
        HelperMethods.ChangeLayer(symbol, "Symbols");
        UITools.SetOrderInLayer(0, symbol);
    }
    
    #endregion

    #region Helper Class

    /// <summary>
    /// One jackpot for the current round: its type, board cell and the order SetupSpin assigned,
    /// which InstaPayCor uses to space the trails.
    /// </summary>
    private class InstaPayJackpotSymbolData
    {
        public CustomInstaPayRespins.InstaPayJackpotTypes _type;
        public SymbolPosition _position;
        public int _landingOrder;
        
        public InstaPayJackpotSymbolData(CustomInstaPayRespins.InstaPayJackpotTypes type, SymbolPosition position)
        {
            _type = type;
            _position = position;
        }
    }
    
    #endregion
}
