/*
 * Plays a wild-placement sequence after the reels stop, but only when the random-symbols mechanic
 * reports a trigger. Animate(bool) is started by exactly one of two reel-stop handlers, chosen by
 * _playBlockingAnimation. It spawns any Hi_Wild entry animation and raises the duel events. It
 * then visits every visible cell whose entry in the mechanic's changed-symbol grid is set, and
 * creates or tweens a wild indicator there. Spawned objects collect in _instances, which
 * ClearAnims empties at spin start, after replacement sprites are applied, and on destroy. A click
 * during the sequence sets _userClicked, so the remaining consequent wilds appear without waiting
 * and without their sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Sirenix.OdinInspector;
using UnityEngine.Events;

public class CustomSymbolStopAnimation : MonoBehaviour
{
    public Transform _wild;
    public Transform[] _wilds;
    public FCSoundClip _wildLand;
    public FCSoundClip[] _wildTones;
    public FCSoundClip _wildCreationSound;
    public FCSoundClip _whaleAnimSound;
    public Transform _landFx;
    public bool _playBlockingAnimation;
    public Transform _animation;
    /// <summary>
    /// When nonzero, this replaces the delay Animate computes from the wild count. Zero means
    /// compute it.
    /// </summary>
    public float _overrideDelay = 0f;
    public float _wildLandDelay = 1.6f;
    public float _blockingAnimationDelay = 0.5f;
    public bool _hideAnimatedSymbol = true;
    public bool _animateWilds = true;
    /// <summary>
    /// SymbolValue.END_ENUM means no replacement: changed cells are then only marked to ignore
    /// animation, and their sprites are left as they are.
    /// </summary>
    public SymbolValue _replacementAnim;
    public List<AnimationEntry> _animations = new List<AnimationEntry>();
    /// <summary>
    /// Holds every spawned indicator and entry animation, so ClearAnims or OnDestroy can destroy
    /// them all together.
    /// </summary>
    private List<Transform> _instances = new List<Transform>();
    /// <summary>
    /// Tween start points: wilds on reels 0 and 1 start from _leftSpawn, and wilds on every other
    /// reel start from _rightSpawn.
    /// </summary>
    public Transform _leftSpawn;
    public Transform _rightSpawn;
    public bool _noDelayOnWildLandSound;
    public bool _curvedAnimation;
    /// <summary>
    /// When set, each wild waits for the one before it until the player clicks. Animated wilds
    /// await their tween, and static wilds await _consequentWildsDelay.
    /// </summary>
    public bool _consequentWilds;
    public float _consequentWildsDelay = 0.5f;
    public bool _changeLayer;
    /// <summary>
    /// Symbol roots moved to the ReelsOverlay layer. OnSpinStart moves them back to Symbols.
    /// </summary>
    private List<Transform> _changedLayers = new List<Transform>();
    private CustomRandomSymbols _mechanics;
    private SlotMachine _slotMachine;
    private ReelSpinAudioAssistant _reelStopSounds;
    /// <summary>
    /// Set when a SlotMachineFlow exists. The reel-stop handlers then stay unregistered, and
    /// Animate waits out its delay itself instead of handing it to the machine.
    /// </summary>
    private bool _useNewFlow;
    /// <summary>
    /// Open from the start of the wild loop until Update handles the first click.
    /// </summary>
    private bool _waitingForInput;
    private bool _userClicked;

    /// <summary>
    /// Pairs a symbol value with a prefab. Animate uses only entries whose value is Hi_Wild and
    /// whose prefab is assigned.
    /// </summary>
    [System.Serializable]
    public class AnimationEntry
    {
        public SymbolValue _symbolValue;
        public Transform _animation;
    }

    //Events
    [Header("Events")]
    public UnityEvent _duelStartEvent;
    public UnityEvent _duelFinishEvent;

    //
    //Events
    //

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _mechanics = _slotMachine._model.GetCustomMechanics<CustomRandomSymbols>();
        _slotMachine.OnSpinStart += OnSpinStart;
        // The flow type decides whether this component registers its own reel-stop handlers.
        if (Core.Exists<SlotMachineFlow>())
        {
            _useNewFlow = true;
        }
        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopped += OnReelsStopped;
            _slotMachine.OnReelsStopBlocking.Add(OnReelsStopBlocking);
        }
        // The audio assistant is looked up only when a GameMechanicsContainer exists. Otherwise
        // _reelStopSounds stays null and the voice-over delay is never written.
        if (GameMechanicsContainer.instance != null)
        {
            _reelStopSounds = ReelSpinManager.instance.gameObject.GetComponent<ReelSpinAudioAssistant>();
        }
    }

    private void OnDestroy()
    {
        _slotMachine.OnSpinStart -= OnSpinStart;
        // Unsubscribing must mirror Awake, which registered only under the same flag.
        if (!_useNewFlow)
        {
            _slotMachine.OnReelsStopped -= OnReelsStopped;
            _slotMachine.OnReelsStopBlocking.Remove(OnReelsStopBlocking);
        }
        foreach (Transform instance in _instances)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }
        _instances.Clear();
    }

    private void Update()
    {
        // The wait flag is cleared right after the click, so only the first click in a sequence
        // counts.
        if (_waitingForInput && Input.GetMouseButtonDown(0))
        {
            OnUserClick();
            _waitingForInput = false;
        }
    }

    public void OnReelsStopped()
    {
        if (!_playBlockingAnimation)
        {
            // Fire-and-forget: the reel-stopped event does not wait for the sequence.
            StartCoroutine(Animate(false));
        }
    }

    public IEnumerator OnReelsStopBlocking()
    {
        if (_playBlockingAnimation)
        {
            // Yields on the whole sequence, so whoever runs this blocking handler waits until
            // Animate ends.
            yield return StartCoroutine(Animate(true));
        }
    }

    private IEnumerator Animate(bool blocking)
    {
        // Clears click state before the trigger check, so a click left from an earlier sequence
        // cannot skip this one.
        _waitingForInput = false;
        _userClicked = false;
        if (_mechanics == null || !_mechanics._triggered)
        {
            yield break;
        }
        bool animationPlayed = false;
        foreach (var animation in _animations)
        {
            // Each matching entry is parented to the first symbol of reel 2 and then moved to the
            // reels holder's x and y. A played entry later hides reel 2 and sets the voice-over
            // delay.
            if (animation._symbolValue == SymbolValue.Hi_Wild && animation._animation != null)
            {
                Transform aTf = ReelManagerView.instance.GetSymbols(2, false)[0].transform;
                Transform instance = FCUtils.InstantiateAsChild(animation._animation, aTf, true);
                Vector3 pos = _slotMachine._reelsHolder.position;
                pos.z = -300;
                instance.position = pos;
                _instances.Add(instance);
                animationPlayed = true;
            }
        }

        if (blocking)
        {
            yield return new WaitForSeconds(_blockingAnimationDelay);
        }

        if (_duelStartEvent != null)
        {
            _duelStartEvent.Invoke();
        }

        GameObject blockingAnim = null;
        if (_animation != null)
        {
            Transform instance = Object.Instantiate(_animation);
            blockingAnim = instance.gameObject;
        }

        if (blocking)
        {
            // Unity's null comparison turns true once the spawned object is destroyed, so this
            // waits until something destroys it.
            while (blockingAnim != null)
            {
                yield return null;
            }
        }

        // Clicks count from here on, which is after any blocking animation has gone.
        _waitingForInput = true;
        _userClicked = false;
        if (FCSoundClip.IsValid(_whaleAnimSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_whaleAnimSound);
        }

        // Visits reels left to right and rows by index. wildNumber counts the changed cells found
        // so far, and it staggers tween delays and picks the wild tone.
        int wildNumber = 0;
        for (int i = 0; i < _slotMachine._model._reelsConfig._NumReels; i++)
        {
            for (int j = 0; j < _slotMachine._model._reelsConfig._Reels[i]._NumSymbolsVisible; j++)
            {
                var changedSymbol = _mechanics._changedSymbols[i][j];
                if (changedSymbol != null)
                {
                    if (_animateWilds)
                    {
                        //Consequent wilds timing
                        if (_consequentWilds && !_userClicked)
                        {
                            yield return StartCoroutine(Animate(i, j, wildNumber, true));
                        }
                        else
                        {
                            yield return StartCoroutine(Animate(i, j, wildNumber));
                        }
                    }
                    else
                    {
                        if (_consequentWilds && !_userClicked)
                        {
                            yield return StartCoroutine(CreateSymbolAnimAt(i, j, true, wildNumber));
                        }
                        else
                        {
                            yield return StartCoroutine(CreateSymbolAnimAt(i, j, false, wildNumber));
                        }
                    }
                    wildNumber++;
                }
            }
        }

        if (animationPlayed && _reelStopSounds != null)
        {
            // Allows 0.65 s per wild, so 3 wilds give a voice-over delay of 1.95 s.
            _reelStopSounds._customVoDelay = wildNumber * (0.25f + 0.4f);
        }

        // With 3 wilds and no override, the delay is 3 × 0.5 + 1.5 = 3.0 s with the no-delay sound
        // flag set, or 4.0 s without it.
        float delay = _overrideDelay;
        if (delay == 0)
        {
            if (_noDelayOnWildLandSound)
            {
                delay = wildNumber * (0.0f + 0.5f) + 0.5f + 1f;
            }
            else
            {
                delay = wildNumber * (0.0f + 0.5f) + 0.5f + 1f + 1f;
            }
        }

        //When the user clicks the screen, the wild is created immediately.
        if (_consequentWilds)
        {
            if (_userClicked)
            {
                delay = 0f;
            }
            else
            {
                delay = 0f;
            }
        }

        if (!_useNewFlow)
        {
            // The old flow hands the delay to the machine and does not wait here; the new flow
            // waits before swapping symbols.
            _slotMachine._processingDelay = delay;
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }

        // Applies the final symbol state after the presentation: it hides reel 2 if needed and
        // swaps or freezes the changed cells.
        for (int reelId = 0; reelId < _slotMachine._model._reelsConfig._NumReels; reelId++)
        {
            ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId, false);
            for(int rowId= 0; rowId < symbols.Length; rowId++)
            {
                ReelSymbol symbol = symbols[rowId];
                if (reelId == 2 && _mechanics != null && _mechanics._triggered)
                {
                    // When an entry animation played and _hideAnimatedSymbol is set, every symbol
                    // on reel 2 is hidden and excluded from animation.
                    if (animationPlayed && _hideAnimatedSymbol)
                    {
                        symbol.SetIgnoreAnimation(true);
                        symbol.HideSymbol();
                    }
                }

                var changedSymbol = _mechanics._changedSymbols[reelId][rowId];
                if (changedSymbol != null)
                {
                    if (_replacementAnim != SymbolValue.END_ENUM)
                    {
                        symbol.ClearData();
                        var newSpriteData = _slotMachine._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_replacementAnim);
                        // Carries the cell's tall-symbol height and positions over to the
                        // replacement sprite data.
                        newSpriteData.SetTallSymbolData(symbol._TallSymbolHeight, symbol._TallPos, symbol._TallPosX);
                        symbol.SetSpriteData(newSpriteData, false);
                        if (_changeLayer)
                        {
                            HelperMethods.ChangeLayersRecursively(symbol._SymbolRoot, "ReelsOverlay");
                            // Recorded so that the next spin start returns this root to the
                            // Symbols layer.
                            _changedLayers.Add(symbol._SymbolRoot);
                        }
                    }
                    else
                    {
                        symbol.SetIgnoreAnimation(true);
                    }
                }
            }
        }

        if (_replacementAnim != SymbolValue.END_ENUM)
        {
            // The indicators are removed once the replacement sprites are in place.
            ClearAnims();
        }
        if (_duelFinishEvent != null)
        {
            _duelFinishEvent.Invoke();
        }
    }

    //
    //Methods
    //

    private void OnSpinStart()
    {
        // Runs at every spin start. It destroys the objects left from the last sequence and
        // returns overlay symbols to the Symbols layer.
        ClearAnims();
        foreach (Transform changedLayerTf in _changedLayers)
        {
            if (changedLayerTf != null)
            {
                HelperMethods.ChangeLayersRecursively(changedLayerTf, "Symbols");
            }
        }
        _changedLayers.Clear();
    }

    private void ClearAnims()
    {
        foreach (Transform instance in _instances)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }
        _instances.Clear();
    }

    /// <summary>
    /// Creates a hidden indicator at the cell and tweens it over 0.3 s with EaseOutCirc from the
    /// side spawn point to the cell position, with z lowered by 200. The curved variant adds a
    /// midpoint raised by 80 units.
    /// </summary>
    private IEnumerator Animate(int reelId, int index, int wildNumber = 0, bool blocking = false)
    {
        Transform wild = CreateSymbolAnim(reelId, index);
        wild.gameObject.SetActive(false);
        Vector3 endP = ReelManagerView.instance.GetSymbolPositions(reelId, false)[index];
        endP.z -= 200;
        Vector3 startP = reelId < 2 ? _leftSpawn.position : _rightSpawn.position;
        startP.z = endP.z;
        Vector3[] path = new Vector3[2]{startP, endP};
        if (_curvedAnimation)
        {
            Vector3 middleP = (startP + endP) / 2 + new Vector3(0, 80, 0);
            path = new Vector3[3]{startP, middleP, endP};
        }
        // Staggers wilds by 0.5 s each. Wild number 2 starts after 1.7 s with the no-delay sound
        // flag set, or after 1.2 s without it. Blocking calls start at once.
        float delay = (_noDelayOnWildLandSound ? 0.7f : 0.2f) + wildNumber * (0.0f + 0.5f);
        if (blocking)
        {
            delay = 0;
        }

        // OnStart shows the indicator only when the delayed tween begins. OnComplete plays the
        // landing sound, delayed by _wildLandDelay unless the no-delay flag is set, and spawns the
        // land effect at the indicator's final position.
        var tween = HOTween.To(wild, 0.3f, new TweenParms()
            .Prop("position", new PlugVector3Path(path, PathType.Linear))
            .Ease(EaseType.EaseOutCirc)
            .OnStart(delegate ()
            {
                wild.gameObject.SetActive(true);
            })
            .OnComplete(delegate ()
            {
                if (FCSoundClip.IsValid(_wildLand))
                {
                    if (_noDelayOnWildLandSound)
                    {
                        AudioPlayer.instance.PlaySoundEffect(_wildLand);
                    }
                    else
                    {
                        AudioPlayer.instance.PlaySoundEffect(_wildLand, _wildLandDelay);
                    }
                }
                if(_landFx != null)
                {
                    Object.Instantiate(_landFx, wild.position, Quaternion.identity);
                }
            })
            .Delay(delay)
        );
        // Non-blocking calls return without waiting, so their tweens overlap and are separated
        // only by their delays.
        if (blocking)
        {
            yield return tween.WaitForCompletion();
        }
    }

    /// <summary>
    /// Instantiates a wild indicator as a child of the cell's symbol and records it for ClearAnims.
    /// </summary>
    private Transform CreateSymbolAnim(int reelId, int index)
    {
        Transform sTf = ReelManagerView.instance.GetSymbols(reelId, false)[index].transform;
        Transform wild = FCUtils.InstantiateAsChild(GetWildIndicatorPrefab(), sTf, true);
        _instances.Add(wild);
        return wild;
    }

    //Consequent wilds timing
    private IEnumerator CreateSymbolAnimAt(int reelId, int index, bool blocking, int number)
    {
        // After a click, the creation sound and tones are skipped for the remaining wilds.
        if (!_userClicked && FCSoundClip.IsValid(_wildCreationSound))
        {
            AudioPlayer.instance.PlaySoundEffect(_wildCreationSound);
        }

        Transform sym = CreateSymbolAnim(reelId, index);
        if (blocking)
        {
            yield return new WaitForSeconds(_consequentWildsDelay);
            if (!_userClicked && _wildTones != null && _wildTones.Length > 0)
            {
                int rndSound = 0;
                // Picks the tone by wild order and clamps it to the last tone. With 3 tones, wild
                // 5 uses tone index 2.
                if (number >= 0 && number < _wildTones.Length)
                {
                    rndSound = number;
                }
                else
                {
                    rndSound = _wildTones.Length - 1;
                }

                if (FCSoundClip.IsValid(_wildTones[rndSound]))
                {
                    AudioPlayer.instance.PlaySoundEffect(_wildTones[rndSound]);
                }
            }
        }
    }

    /// <summary>
    /// The single _wild prefab wins when it is assigned. Otherwise one entry of _wilds is picked at
    /// random per wild, which needs at least one entry.
    /// </summary>
    private Transform GetWildIndicatorPrefab()
    {
        if (_wild != null)
        {
            return _wild;
        }
        return _wilds[Random.Range(0, _wilds.Length)];
    }

    /// <summary>
    /// Public so other input can end the wait. It is ignored unless a wild sequence is waiting for
    /// input.
    /// </summary>
    public void OnUserClick()
    {
        if (_waitingForInput)
        {
            _userClicked = true;
        }
    }
}
