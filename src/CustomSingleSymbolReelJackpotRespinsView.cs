/*
 * Runs a respin feature on top of the normal reels. It builds one single-symbol reel and one
 * jackpot landing effect for each board cell once machine setup completes. When the mechanic
 * reports a trigger, RunView hides the board symbols, spins the per-cell reels in rounds read from
 * the mechanic's precomputed results, and lands jackpot symbols on the positions the mechanic
 * lists. After the last round, each jackpot symbol's prize flies as a trail to the win box and is
 * added to the last-win balance, then the board is restored. RunView indexes _reels and _vfx, so
 * InitReels must already have run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CustomSingleSymbolReelJackpotRespinsView : CustomMechanicsView
{
    /// <summary>
    /// Value the respin counter shows when the feature starts, and the value it is reset to after
    /// any round that lands at least one jackpot.
    /// </summary>
    private const int RESPIN_START_COUNT = 3;

    //START RESPINS
    public FCSoundClip _respinStartSound;
    public FCSoundClip _jpSymbolLand;
    public FCSoundClip[] _jpTrailStartClips;
    public FCSoundClip[] _jpTrailLandClips;
    public FCSoundClip _respinRecharge;

    /// <summary>
    /// Waited after the start sound, only when the run is not on bonus reels.
    /// </summary>
    public float _afterRespinStartSoundDelay = 0;



    //SPINNING
    public ReelsConfigAsset _reelConfig;
    public ReelSymbol _symbolPrefab;
    /// <summary>
    /// Base spin length in symbols for the first reel of a round; _spinTime is divided by it, so it
    /// should stay above zero.
    /// </summary>
    public int _numSymbolsToSpin;
    public float _spinTime;
    public float _spinDelay;
    public AnimationCurve _spinCurve;
    /// <summary>
    /// Extra symbols added per reel in spin order, which staggers the stops.
    /// </summary>
    public int _spinAddSymbols;

    //LANDING
    public float _timeBetweenJpCollects;
    public bool _playSpecial1OnCollect;

    
    public RespinJpLandVfx _jackpotSymbolVfx;
    public GameObject _trailStartVfx;
    public GameObject _trailVfx;
    public float _trailFlyDuration = .8f;
    /// <summary>
    /// Indexed by reel id when a trail is launched, so it needs one entry per reel.
    /// </summary>
    public FloatRange[] _trailPowerRange;





    //MESSAGE BAR
    public SkeletonAnimation _messageBarVfxPrefab;
    public GameObject _messageBarVfxPrefabGo;
    public GameObject _messageBarVfxPrefabGoTablet;
    public Image _messageBarImage;

    public CustomSingleSymbolReelJackpotBanner _grandJackpot;

    /// <summary>
    /// Symbol values whose reel is hidden and darkened after it stops, and restored at the next
    /// round.
    /// </summary>
    public SymbolValue[] _oversizedSymbols;
    public System.Action OnRespinsStart;
    public System.Action OnRespinsEnd;

    /// <summary>
    /// Base and bonus respin strips; only the first strip of each is ever used, for every cell.
    /// </summary>
    private OrderedReels _respinBase;
    private OrderedReels _respinBonus;
    private SlotMachine _sm;
    private CustomSingleSymbolReelJackpotRespins _mechanic;
    private DarkSymbolsWhenNotInPaylines _dark;

    /// <summary>
    /// Reels hidden for an oversized symbol in the current round; emptied when the next round
    /// starts.
    /// </summary>
    private List<ReelControllerSingleSymbol> _oversizedSymbolReels;
    /// <summary>
    /// Indexed as [reelId][cell], one entry per board symbol, built in InitReels.
    /// </summary>
    private ReelControllerSingleSymbol[][] _reels;
    /// <summary>
    /// Indexed the same way as _reels.
    /// </summary>
    private RespinJpLandVfx[][] _vfx;

    private SkeletonAnimation _messageBarVfx;
    private GameObject _messageBarVfxGo;

    private FCSoundClip _reelStart, _reelStop;
    private float _reelSoundVolume;

    /// <summary>
    /// Starts at -1 so sequential playback begins at index 0.
    /// </summary>
    private int _lastPlayedTrailLandSfx = -1;
    private int _lastPlayedTrailSfx = -1;

    /// <summary>
    /// Set when a round lands a jackpot; the next UpdateRespinText plays the recharge effects once
    /// and clears it.
    /// </summary>
    private bool _doMessageBarVfx;
    private Image _leftMessageBar;
    private Image _rightMessageBar;

    private WinBoxAnimationView _winBoxAnimation;

    protected override void Init()
    {
        base.Init();
        
        _sm = SlotMachine.instance;
        _mechanic = _sm._model.GetCustomMechanics<CustomSingleSymbolReelJackpotRespins>();

        _respinBase = _sm._model._symbolCollectionManagerModel.GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.special_reel_2);
        _respinBonus = _sm._model._symbolCollectionManagerModel.GetNamedReels(SlotMachineSpinResolverModel.NamedReelsType.special_reel_3);

        // InitReels reads the board's reel count and symbol positions, so it waits for the
        // setup-complete event.
        ReelManagerView.instance.OnMachineSetupComplete += InitReels;

        _sm._model._symbolCollectionManagerModel._usingBlankSymbols = false;

        // The theme's reel start sound is used only when it has an audio clip; otherwise the
        // global default is used.
        if (_sm._themeConfig._reelStart != null && _sm._themeConfig._reelStart._audioClip != null)
        {
            _reelStart = _sm._themeConfig._reelStart;
        }
        else
        {
            _reelStart = AudioPlayer.instance._globalAudio._defaultReelStart;
        }

        SlotMachineThemeConfig.AudioOverride[] sfxOverride = _sm._themeConfig._sfxOverrides;

        if(sfxOverride != null && sfxOverride.Length > 0)
        {
            // An override for the normal reel stop gives the stop sound. Otherwise the global
            // default stop sound is used below.
            for (int i = 0, ii = sfxOverride.Length; i < ii; i++)
            {
                // When several overrides match, the last one wins.
                if (sfxOverride[i].sfx == ReelSpinSFX.NormalReelStop)
                {
                    _reelStop = sfxOverride[i].clip;
                }
            }
        }

        if (_reelStop == null)
        {
            _reelStop = AudioPlayer.instance._globalAudio._lights_normal_stop;
        }

        // One volume is shared by the reel start and stop sounds.
        _reelSoundVolume = GameSettings.instance._soundSettings._reelStopVolume;

        _oversizedSymbolReels = new List<ReelControllerSingleSymbol>();
        _dark = GetComponent<DarkSymbolsWhenNotInPaylines>();

        _winBoxAnimation = _sm._uiManagerSlotMachine._winBoxAnimation;
    }

    /// <summary>
    /// The message bar copies are destroyed under the same condition InitReels used to create them.
    /// </summary>
    protected override void Unload()
    {
        base.Unload();
        ReelManagerView.instance.OnMachineSetupComplete -= InitReels;

        if(_messageBarImage != null)
        {
            Destroy(_leftMessageBar.gameObject);
            Destroy(_rightMessageBar.gameObject);
        }
    }

    private void UpdateInfoText(string newText)
    {
        InformationMessages.instance.ShowCustomMessage(newText);
    }

    /// <summary>
    /// Builds the counter text, e.g. 1 gives "1 respin remaining" and 0 or 2 give the plural. When
    /// _doMessageBarVfx is set, it also plays the recharge sound, message bar effect, bar fades and
    /// win box effect once.
    /// </summary>
    private void UpdateRespinText(int count)
    {
        string respinText = "respin";
        if(count != 1)
        {
            respinText += 's';
        }
        UpdateInfoText($"{count} {respinText} remaining");

        if (_doMessageBarVfx)
        {
            if(FCSoundClip.IsValid(_respinRecharge))
                AudioPlayer.instance.PlaySoundEffect(_respinRecharge, priority: AudioPlayer.SoundGroup.Important);

            if (_messageBarVfx != null)
            {
                // A spine effect is preferred; otherwise the plain game object effect is shown.
                SkeletonAnimation.PlayAnimation(_messageBarVfx, true, null, 0);
            }
            else
            {
                FCUtils.SafeSetStatus(_messageBarVfxGo, true);
            }

            if (_messageBarImage != null)
            {
                // Each bar fades in over 0.2s, holds for 0.4s, then fades out over 0.25s.
                DOTween.Sequence().Append(_leftMessageBar.DOFade(1, .2f)).AppendInterval(.4f).Append(_leftMessageBar.DOFade(0, .25f));
                DOTween.Sequence().Append(_rightMessageBar.DOFade(1, .2f)).AppendInterval(.4f).Append(_rightMessageBar.DOFade(0, .25f));
            }

            _winBoxAnimation.PlayWinboxVFX();

            _doMessageBarVfx = false;
        }
    }

    public override bool ShouldRun()
    {
        return _mechanic._triggered;
    }

    /// <summary>
    /// Coroutine that plays the whole feature: it prepares the cells, plays the spin rounds,
    /// collects the prizes and restores the board, raising OnRespinsStart and OnRespinsEnd around
    /// it.
    /// </summary>
    public override IEnumerator RunView()
    {
        OnRespinsStart?.Invoke();

        // The start sound and its delay are skipped when the run uses the bonus reels.
        if(!_mechanic._usedBonusReels)
        {
            if(FCSoundClip.IsValid(_respinStartSound))
                AudioPlayer.instance.PlaySoundEffect(_respinStartSound, priority: AudioPlayer.SoundGroup.Important);

            yield return new WaitForSeconds(_afterRespinStartSoundDelay);
        }

        SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(true);

        List<ReelControllerSingleSymbol> spinningReels = new List<ReelControllerSingleSymbol>();
        _oversizedSymbolReels.Clear();


        // Symbols outside the visible rows are hidden. On base reels, jackpot symbols stay in
        // place and get their landing effect. Every other visible symbol, and on bonus reels every
        // visible symbol, is copied into its cell's reel, which joins the spinning set. The
        // callback's s is one above the cell index, hence s - 1.
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            if(symbol._SymbolVisibleId < 0 || symbol._SymbolVisibleId >= _reels[0].Length)
            {
                symbol._SymbolRoot.gameObject.SetActive(false);
            }
            else if(_mechanic._usedBonusReels || symbol._SymbolValue != SymbolValue.Jackpot_Symbol)
            {
                ReelControllerSingleSymbol reel = _reels[reelId][s - 1];

                reel.Show(symbol as ReelSymbol2D);
                spinningReels.Add(reel);

                CheckForOversizedSymbols(reel, symbol._SymbolValue);
            }
            else
            {
                _vfx[reelId][s - 1].Show();
            }
        }, true);

        // Each entry is the number of jackpots that land in one round. _respinPositions is read
        // with one running index across all rounds.
        List<int> results = _mechanic._respinResults;

        int resultIndex = 0;
        int posIndex = 0;

        int respinCountVisual = RESPIN_START_COUNT;

        _sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1);

        float spinSpeed = (_spinTime) / (_numSymbolsToSpin);

        // Rounds continue until every reel has landed a jackpot or the results run out.
        while (spinningReels.Count > 0 && resultIndex < results.Count)
        {
            // The counter is shown before the delay and decremented as the spin starts, e.g. 3 is
            // shown, then 2 while spinning.
            UpdateRespinText(respinCountVisual);

            int numJpSymbols = results[resultIndex++];
            HashSet<ReelControllerSingleSymbol> landingReels = new HashSet<ReelControllerSingleSymbol>();

            // Positions are consumed until numJpSymbols distinct reels are collected; a repeated
            // reel still advances posIndex.
            while(landingReels.Count < numJpSymbols)
            {
                SymbolPosition pos = _mechanic._respinPositions[posIndex++];
                ReelControllerSingleSymbol reel = _reels[pos._reel][pos._position];

                if(!landingReels.Contains(reel))
                    landingReels.Add(reel);
            }

            yield return new WaitForSeconds(_spinDelay);
            respinCountVisual--;
            UpdateRespinText(respinCountVisual);

            int numSpinningReels = 0;
            float lastSpinTime = 0;

            // Oversized symbols hidden in the previous round are shown again and undarkened before
            // this round spins.
            for(int i = 0, ii = _oversizedSymbolReels.Count; i < ii; i++)
            {
                _oversizedSymbolReels[i].ShowNoClear();
                _dark.ResetSymbol(_oversizedSymbolReels[i]._viewSymbol);
            }
            _oversizedSymbolReels.Clear();

            for (int i = 0; i < spinningReels.Count; i++)
            {
                ReelControllerSingleSymbol reel = spinningReels[i];

                reel.SetReelStrip((_mechanic._usedBonusReels ? _respinBonus : _respinBase)._symbols[0].ToArray());

                bool landFiller = landingReels.Contains(reel);

                // Reel i in spin order spins _numSymbolsToSpin + i*_spinAddSymbols symbols at the
                // base speed. E.g. with 10 symbols, 1s and an add of 2, spinSpeed is 0.1, so reel
                // 0 spins 10 symbols in 1s and reel 2 spins 14 in 1.4s.
                int spinCount = _numSymbolsToSpin + numSpinningReels * _spinAddSymbols;
                float spinTime = _spinTime + spinSpeed * (numSpinningReels * _spinAddSymbols);

                // resultIndex was already advanced, so this is true only in the final round.
                // There, reels not chosen to land a jackpot stop at the mechanic's strip position
                // for their cell. All other reels get the jackpot value, with landFiller telling
                // whether this reel is one of the chosen ones.
                if (!landFiller && resultIndex == results.Count)
                {
                    int finalStripPos = _mechanic._respinReelStripPositions[new SymbolPosition(reel._viewSymbol._ReelId, reel._viewSymbol._SymbolVisibleId)];
                    reel.DoSpin(spinCount, spinTime, _spinCurve, finalStripPos, RespinOnReelStop);
                }
                else
                {
                    reel.DoSpin(spinCount, spinTime, _spinCurve, SymbolValue.Jackpot_Symbol, landFiller, RespinOnReelStop);
                }

                numSpinningReels++;
                lastSpinTime = spinTime;
            }

            if(FCSoundClip.IsValid(_reelStart))
                AudioPlayer.instance.PlaySoundEffect(_reelStart, volume: _reelSoundVolume, priority: AudioPlayer.SoundGroup.Important);

            // With a non-negative _spinAddSymbols, the last reel has the longest spin time, so
            // this waits for all of them.
            yield return new WaitForSeconds(lastSpinTime);

            // Landing any jackpot resets the counter and arms the recharge effects for the next
            // text update.
            if (numJpSymbols > 0)
            {
                respinCountVisual = RESPIN_START_COUNT;
                _doMessageBarVfx = true;
            }

            yield return null;

            // Reels that landed a jackpot leave the spinning set and do not spin in later rounds.
            foreach (ReelControllerSingleSymbol reel in landingReels)
            {
                spinningReels.Remove(reel);
            }
        }
        // Runs backwards so that removing items does not skip any reel; leftover reels are saved
        // and hidden.
        for(int i = spinningReels.Count - 1; i >= 0; i--)
        {
            ReelControllerSingleSymbol reel = spinningReels[i];

            reel.SaveAndHide();
            spinningReels.Remove(reel);
        }

        yield return new WaitForSeconds(1);
        
        // Jackpot symbols are excluded from animation and darkening before the collect step.
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            if (symbol._SymbolValue == SymbolValue.Jackpot_Symbol)
            {
                symbol.SetIgnoreAnimation(true);
                symbol.SetIgnoreDarken(true);
            }
        });

        InformationMessages.instance.ForceLastWinCountUp(false);
        CreditBalance.instanceLastWin.Reset();

        // When the mechanic data flags this jackpot, the banner plays with the information
        // messages hidden. The wait ends once the banner object is destroyed, since a destroyed
        // Unity object compares equal to null.
        if (_sm._model._currentSpinResultSummary.GetMechanicData<bool>("DP_JACKPOT"))
        {
            _sm._uiManagerSlotMachine.SetInformationMessagesAlpha(0);
            var jpAnim = Instantiate(_grandJackpot);
            StartCoroutine(jpAnim.PlayAnimationCor());

            while(jpAnim != null)
            {
                yield return null;
            }
            _sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1);
        }

        yield return new WaitForSeconds(1);

        // Every board symbol with a jackpot symbol component is collected in reel order, then cell
        // order, one trail every _timeBetweenJpCollects seconds.
        for (int reelId = 0; reelId < _reels.Length; reelId++)
        {
            var symbols = ReelManagerView.instance.GetSymbols(reelId);

            for (int s = 0; s < symbols.Length; s++)
            {
                var jpSymbol = ((ReelSymbol2D)symbols[s])._symbolAnimation.GetComponent<SingleSymbolReelJackpotSymbol>();

                if (jpSymbol != null)
                {
                    if (_playSpecial1OnCollect)
                    {
                        SymbolAnimation anim = ((ReelSymbol2D)symbols[s])._symbolAnimation;

                        var anims = anim._specialAnimatedGameObject.GetComponentsInChildren<SkeletonAnimation>();
                        for (int x = 0; x < anims.Length; x++)
                        {
                            // The spine animations are reset so the special animation restarts
                            // from its first frame.
                            anims[x].Reset();
                        }

                        anim.PlaySpecialAnimation1(symbols[s]);
                    }

                    TrailToCoinBox(jpSymbol.GetFinalPrize(), jpSymbol.transform.position, reelId, s);
                    yield return new WaitForSeconds(_timeBetweenJpCollects);
                }
            }
        }

        yield return new WaitForSeconds(.8f);
        _winBoxAnimation.PlayWinboxVFX();

        // Undoes the setup step: hidden rows are reactivated and the landing effects on visible
        // cells are hidden.
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            if (symbol._SymbolVisibleId < 0 || symbol._SymbolVisibleId >= _reels[0].Length)
            {
                symbol._SymbolRoot.gameObject.SetActive(true);
            }
            else
            {
                _vfx[reelId][s - 1].Hide();
            }
        }, true);

        yield return new WaitForSeconds(1);

        if (_mechanic._usedBonusReels)
        {
            _sm._uiManagerSlotMachine.SetFreeSpinUiEnabled(false);
        }

        SlotMachine.instance._uiManagerSlotMachine.SetFeatureActive(false);
        OnRespinsEnd?.Invoke();
    }

    /// <summary>
    /// Spawns the start effect at once. After 0.3s it spawns the trail, hides the cell's landing
    /// effect, plays the next start clip in sequence and curves the trail to the win box over 0.8s,
    /// using a power drawn from this reel's range. On arrival it plays a random land clip, adds
    /// prizeAmount to the last-win balance and destroys the trail one second later.
    /// </summary>
    private void TrailToCoinBox(double prizeAmount, Vector3 startPos, int reelId, int s)
    {
        GameObject landFx = Instantiate(_trailStartVfx);
        landFx.transform.position = startPos;

        HelperMethods.CallAfterDelay(() =>
        {
            GameObject trail = Instantiate(_trailVfx);
            trail.transform.position = startPos;

            _vfx[reelId][s].Hide();

            PlaySfxFromArray(_jpTrailStartClips, ref _lastPlayedTrailSfx);

            var power = Random.Range(_trailPowerRange[reelId]._min, _trailPowerRange[reelId]._max);

            trail.transform.DOCurvedMove2D(_sm._uiManagerSlotMachine._xPaysY.transform.position, power, .8f)
           .OnComplete(() =>
           {
               PlaySfxFromArray(_jpTrailLandClips, ref _lastPlayedTrailLandSfx, true);
               CreditBalance.instanceLastWin.AddCredits(prizeAmount);
               Destroy(trail.gameObject, 1);
           });
        }, .3f);
    }

    /// <summary>
    /// In sequential mode the next index wraps around, e.g. -1 gives 0, and the last index gives 0
    /// again. In random mode it rerolls until the pick differs from the last one, unless there is
    /// only one clip. lastPlayed changes only when the chosen clip is valid. An empty or null array
    /// plays nothing.
    /// </summary>
    private void PlaySfxFromArray(FCSoundClip[] sfx, ref int lastPlayed, bool random = false)
    {
        if(sfx == null || sfx.Length <= 0)
        {
            return;
        }

        int idx = 0;
        if(random)
        {
            idx = Random.Range(0, sfx.Length);
            while (sfx.Length > 1 && idx == lastPlayed)
            {
                idx = Random.Range(0, sfx.Length);
            }
        }
        else
        {
            idx = (lastPlayed + 1) < sfx.Length ? lastPlayed + 1 : 0;
        }

        if (FCSoundClip.IsValid(sfx[idx]))
        {
            AudioPlayer.instance.PlaySoundEffect(sfx[idx], priority: AudioPlayer.SoundGroup.Important);
            lastPlayed = idx;
        }
    }

    /// <summary>
    /// Called by each per-cell reel when it stops. A jackpot hides the reel, shows that cell's
    /// landing effect, plays the land sound and plays the symbol's special animation when it has
    /// one. Any other value goes to the oversized check.
    /// </summary>
    private void RespinOnReelStop(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
    {
        if (_reelStop._audioClip != null && FCSoundClip.IsValid(_reelStop))
        {
            AudioPlayer.instance.PlaySoundEffect(_reelStop, volume: _reelSoundVolume, priority: AudioPlayer.SoundGroup.Important);
        }

        if(symbolValue == SymbolValue.Jackpot_Symbol)
        {
            reel.SaveAndHide();

            // The cell comes from the view symbol's reel id and visible id.
            _vfx[reel._viewSymbol._ReelId][reel._viewSymbol._SymbolVisibleId].Show(true);

            AudioPlayer.instance.PlaySoundEffect(_jpSymbolLand, priority: AudioPlayer.SoundGroup.Important);

            SymbolAnimation anim = reel._viewSymbol._symbolAnimation;

            if (anim._specialAnimatedGameObject != null)
            {
                reel._viewSymbol._symbolAnimation.PlaySpecialAnimation1(reel._viewSymbol);
            }
        }
        else
        {
            CheckForOversizedSymbols(reel, symbolValue);
        }
    }

    /// <summary>
    /// When the value is in _oversizedSymbols, the reel is hidden, recorded for restoring in the
    /// next round and its view symbol darkened.
    /// </summary>
    private void CheckForOversizedSymbols(ReelControllerSingleSymbol reel, SymbolValue symbolValue)
    {
        for (int i = 0, ii = _oversizedSymbols.Length; i < ii; i++)
        {
            if (_oversizedSymbols[i] == symbolValue)
            {
                reel.SaveAndHide();
                _oversizedSymbolReels.Add(reel);

                _dark.DarkenSymbol(reel._viewSymbol);
            }
        }
    }

    /// <summary>
    /// Creates the message bar effect: the spine prefab when set, otherwise the tablet or phone
    /// game object. It is parked inactive at the message bar top target. Then one hidden
    /// single-symbol reel and one hidden landing effect are built at each board symbol's position
    /// and scale.
    /// </summary>
    private void InitReels()
    {
        var uiObj = SlotMachine.instance._uiManagerSlotMachine;

        if (_messageBarVfxPrefab != null)
        {
            _messageBarVfx = Instantiate(_messageBarVfxPrefab);
            _messageBarVfx.gameObject.SetActive(false);
            _messageBarVfx.transform.SetParent(transform);
            _messageBarVfx.transform.position = uiObj._messageBarTopTarget.position;
        }
        else
        {
            GameObject msgBarVfx = GameLoadingManager._tabletSlotMachine ? _messageBarVfxPrefabGoTablet : _messageBarVfxPrefabGo;

            if (msgBarVfx != null)
            {
                _messageBarVfxGo = Instantiate(msgBarVfx);
                _messageBarVfxGo.gameObject.SetActive(false);
                _messageBarVfxGo.transform.SetParent(transform);
                _messageBarVfxGo.transform.position = uiObj._messageBarTopTarget.position;
            }
        }

        if (_messageBarImage != null)
        {
            _leftMessageBar = SetupMessageBar(uiObj._messageBarLeftBg);
            _rightMessageBar = SetupMessageBar(uiObj._messageBarRightBg);
        }

        Vector2 symbolSize = _sm._themeConfig._SymbolSize;
        _reels = new ReelControllerSingleSymbol[ReelManagerView.instance._NumReels][];
        _vfx = new RespinJpLandVfx[ReelManagerView.instance._NumReels][];

        for (int reelId = 0; reelId < _reels.Length; reelId++)
        {
            ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId);
            _reels[reelId] = new ReelControllerSingleSymbol[symbols.Length];
            _vfx[reelId] = new RespinJpLandVfx[symbols.Length];

            for (int s = 0; s < symbols.Length; s++)
            {
                // The shared config is re-initialised, with the override prefab, before every
                // instantiation.
                ReelsConfig technicalReelsConfig = _reelConfig._reelsConfig;
                technicalReelsConfig.Init();
                technicalReelsConfig.SetOverrideSymbolPrefab(_symbolPrefab);

                ReelControllerSingleSymbol reelClone = Instantiate(technicalReelsConfig._ReelPrefab) as ReelControllerSingleSymbol;
                reelClone.Init(0, technicalReelsConfig, SlotMachine.instance._uiManagerSlotMachine._reelCanvas, symbolSize.x, technicalReelsConfig._ReelPadding);

                ReelSymbol symbol = symbols[s];
                // Starts on the base strip; RunView sets the strip again each round.
                reelClone.SetReelStrip(_respinBase._symbols[0].ToArray());

                reelClone.SetupReel(technicalReelsConfig, symbolSize.x, symbolSize.y);
                reelClone.SetSymbolSize(symbolSize);
                reelClone.transform.localScale = SlotMachine.instance._reelsHolder.localScale;
                reelClone.transform.position = symbol.GetPosition();
                reelClone.gameObject.SetActive(false);
                _reels[reelId][s] = reelClone;

                RespinJpLandVfx vfx = Instantiate(_jackpotSymbolVfx);
                vfx.transform.SetParent(transform);
                vfx.transform.position = symbol.GetPosition();
                vfx.transform.localScale = _sm._reelsHolder.localScale;
                vfx.gameObject.SetActive(false);
                _vfx[reelId][s] = vfx;
            }
        }
    }

    /// <summary>
    /// Stretches the copy over root with full anchors, zero offset and zero size delta. It starts
    /// fully transparent, so the alpha fades in UpdateRespinText make it visible.
    /// </summary>
    private Image SetupMessageBar(RectTransform root)
    {
        var bar = Instantiate(_messageBarImage);
        bar.transform.SetParent(root);

        RectTransform barRect = bar.GetComponent<RectTransform>();
        barRect.anchorMin = Vector2.zero;
        barRect.anchorMax = Vector2.one;
        barRect.anchoredPosition = Vector2.zero;
        barRect.localScale = Vector3.one;
        barRect.sizeDelta = Vector2.zero;

        bar.color = new Color(1, 1, 1, 0);

        return bar;
    }
}
