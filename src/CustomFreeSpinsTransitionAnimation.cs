/*
 * Animates the reels into and out of free spins and into and out of a mini-game. Entering free
 * spins, registered as a blocking start callback, it shows the triggering paylines and lifts the
 * reels off screen. It respins them with free-spin strips, switches the background and drops the
 * reels back. A free-spins label then flies to the spin button and the border is switched on. The
 * public coroutines for the mini-game and for the end of free spins repeat the lift, respin and
 * lower steps with the matching force flag on the symbol collection model. _reelsNormalPos is
 * captured at the start of each entry transition and used to bring the reels back.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class CustomFreeSpinsTransitionAnimation : MonoBehaviour
{
    public Transform _border;
    public Transform _freeSpinsImage;
    public Transform _symbolsParticlesPrefab;
    public Transform _reelParticlesPrefab;

    [Header("Sounds")]
    public FCSoundClip _toFreeSpins;
    public FCSoundClip _fromFreeSpins;
    public FCSoundClip _raiseReelsSound;
    public FCSoundClip _lowerReelsSound;

    [Header("Config")]
    public float _reelsOffScreenPosY;
    public float _reelAnimTime;
    public Ease _reelEaseIn;
    public Ease _reelEaseOut;
    public float _introSoundDelay;
    public float _offshoot;
    public float _spineAnimTime;
    public float _spineDelay;
    /// <summary>
    /// Seconds the triggering paylines stay shown before the transition goes on.
    /// </summary>
    public float _paylineDelay = 2;

    /// <summary>
    /// When true, the intro pauses after the label bounce until the left mouse button is pressed.
    /// </summary>
    public bool _waitForInput = true;

    public bool _animationReelSymbols = true;
    public float _symbolAnimTime;
    public float _finalDelay;
    public float _symbolDelay;
    public float _transitionOutDelay;

    public bool _resetSymbolPositionsOnFreeSpin = true;

    private Transform _reelsRoot;
    private float _reelsNormalPos;
    private SpineShowHideAnimHelper[] _borderSpines;
    private CustomSpineBackground _background;
    private SlotMachine _slotMachine;
    private PaylineController _paylines;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _paylines = PaylineController.instance;

        //init objects
        _reelsRoot = _slotMachine._reelsHolder;
        // The prefab field is replaced by its instance under the reels holder, so OnDestroy
        // destroys the instance.
        _border = FCUtils.InstantiateAsChild(_border, _slotMachine._reelsHolder);
        // Includes inactive children, so border pieces disabled in the prefab are found and can be
        // switched on at the end of the intro.
        _borderSpines = _border.GetComponentsInChildren<SpineShowHideAnimHelper>(true);

        //subscribe to events
        _slotMachine.OnStartFreeSpinsBlocking.Add(FreeSpinsTransitionInCor);
    }

    void Start()
    {
        // Looked up in Start rather than Awake, so all Awake calls have run before the background
        // view is read.
        _background = SlotMachine.instance.GetMechanicsView<CustomSpineBackgroundWrapper>()._bg;
    }

    void OnDestroy()
    {
        _slotMachine.OnStartFreeSpinsBlocking.Remove(FreeSpinsTransitionInCor);
        Destroy(_border.gameObject);
    }

    private IEnumerator FreeSpinsTransitionInCor(int spins)
    {
        // Recorded before any move so the reels can return to this height later.
        _reelsNormalPos = _reelsRoot.localPosition.y;

        var reelans = _slotMachine._model._currentSpinResultSummary._freeSpinsPaylines;
        _paylines.ShowPaylineResults(reelans, false, showAllWins: true);

        yield return new WaitForSeconds(_paylineDelay);

        //play VO and music
        AudioPlayer.instance.PlaySoundEffect(_toFreeSpins, _introSoundDelay, priority: AudioPlayer.SoundGroup.Important);

        _slotMachine.ResetSymbolsAndPaylineForSpin();

        //move camera up
        AudioPlayer.instance.PlaySoundEffect(_raiseReelsSound, priority: AudioPlayer.SoundGroup.Important);
        // _offshoot is passed as the ease overshoot; yielding on WaitForCompletion holds the
        // coroutine until the tween ends.
        yield return _reelsRoot.DOLocalMoveY(_reelsOffScreenPosY, _reelAnimTime).SetEase(_reelEaseOut, _offshoot).WaitForCompletion();

        //check reset symbol positions
        if (_resetSymbolPositionsOnFreeSpin)
        {
            // Set while the reels are off screen so the respin uses free-spin strips; cleared near
            // the end of this coroutine.
            _slotMachine._model._symbolCollectionManagerModel._forceFreeSpinReels = true;

            int numReels = ReelManagerView.instance._NumReels;
            for (int i = 0; i < numReels; i++)
            {
                ReelController reel = ReelManagerView.instance.GetReel(i);

                // Random.Range with int arguments excludes the upper bound, so start indexes run
                // from 5 to 14.
                int startSymIndex = Random.Range(5, 15);  //random to avoid repeats from spin to spin

                reel.Spin(startSymIndex);
            }
        }

        yield return new WaitForSeconds(_spineDelay);

        //hide reel symbols
        if (_animationReelSymbols)
        {
            // Symbols are raised by the off-screen offset while out of view, so AnimateReelSymbols
            // can drop them back later.
            HideReelSymbols();
        }

        //animate background to FreeSpins state and wait for animation to be mostly complete
        _background.PlayFreeSpins(spins);
        yield return new WaitForSeconds(_spineAnimTime);

        //copy and spawn freespins symbol to the center of the screen
        Transform freeSpinsRoot = FCUtils.InstantiateAsChild(_freeSpinsImage, _reelsRoot);
        Transform freeSpinsImage = null;
        // The label is found by name inside the spawned root; if it is missing, the bounce and fly
        // steps are skipped.
        if (freeSpinsRoot)
        {
            freeSpinsImage = HelperMethods.FindDeepChild(freeSpinsRoot, "lbl-freespins");
        }

        //move camera back down
        AudioPlayer.instance.PlaySoundEffect(_lowerReelsSound, priority: AudioPlayer.SoundGroup.Important);
        yield return _reelsRoot.DOLocalMoveY(_reelsNormalPos, _reelAnimTime).SetEase(_reelEaseIn, _offshoot).WaitForCompletion();

        //bounce freespins symbol in place
        if (freeSpinsImage != null)
        {
            Sequence seq = DOTween.Sequence();
            // Append returns the sequence, so this SetEase applies to the whole sequence, not just
            // the first scale.
            seq.Append(freeSpinsImage.DOScale(1.1f, 0.2f)).SetEase(Ease.InQuint);
            seq.Append(freeSpinsImage.DOScale(1f, 0.2f));
            seq.AppendInterval(0.3f);
            seq.Play();
        }

        //wait for input or delay
        if (_waitForInput)
        {
            // Checks once per frame; with no mouse press the coroutine never continues.
            while (true)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    break;
                }
                yield return null;
            }
        }

        //animate reel symbols
        if (_animationReelSymbols)
        {
            // hide is false because HideReelSymbols already raised the symbols.
            AnimateReelSymbols(_symbolDelay, false);
        }

        //animate freespins to Spin button like other wins tiles
        if (freeSpinsImage != null)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(HelperMethods.DOCurvedMove2D(freeSpinsImage, SlotMachine.instance._uiManagerSlotMachine._spinButtonArt.transform.position, 200, 1)).SetEase(Ease.InCubic);
            seq.Join(freeSpinsImage.DOScale(0.2f, 1));
            // Runs after the curved move and shrink, removing the label and then showing the free
            // spin count on the spin button.
            seq.AppendCallback(() =>
            {
                Destroy(freeSpinsRoot.gameObject);
                _slotMachine._uiManagerSlotMachine.SetSpinButtonText(SlotMachine.instance._model._numFreeSpins);
            });
            yield return seq.Play().WaitForCompletion();
        }
        else
        {
            _slotMachine._uiManagerSlotMachine.SetSpinButtonText(SlotMachine.instance._model._numFreeSpins);
        }

        //animate Framing in
        for (int i = 0, len = _borderSpines.Length; i < len; i++)
        {
            _borderSpines[i].gameObject.SetActive(true);
        }

        // Cleared so later spins use normal strip selection again.
        _slotMachine._model._symbolCollectionManagerModel._forceFreeSpinReels = false;

        // Waits for the symbol drop plus an extra pause before releasing the blocking flow.
        yield return new WaitForSeconds(_symbolAnimTime + _finalDelay);
    }

    public IEnumerator TransitionToMiniGame()
    {
        // Captured for TransitionFromMiniGame, which lowers the reels back to this height.
        _reelsNormalPos = _reelsRoot.localPosition.y;

        _paylines.StopAfterNextAnimFinishes();

        OffScreenCameras.instance.ResetForSpin();

        yield return new WaitForSeconds(0.5f);

        //move camera up
        AudioPlayer.instance.PlaySoundEffect(_raiseReelsSound, priority: AudioPlayer.SoundGroup.Important);
        yield return _reelsRoot.DOLocalMoveY(_reelsOffScreenPosY, _reelAnimTime).SetEase(_reelEaseOut, _offshoot).WaitForCompletion();

        //check reset symbol positions
        if (_resetSymbolPositionsOnFreeSpin)
        {
            // Stays set until TransitionFromMiniGame clears it.
            _slotMachine._model._symbolCollectionManagerModel._forceFreeSpinReels = true;

            int numReels = ReelManagerView.instance._NumReels;
            for (int i = 0; i < numReels; i++)
            {
                ReelController reel = ReelManagerView.instance.GetReel(i);

                int startSymIndex = Random.Range(5, 15);  //random to avoid repeats from spin to spin

                reel.Spin(startSymIndex);
            }
        }
    }

    public IEnumerator TransitionFromMiniGame()
    {
        //move camera back down
        AudioPlayer.instance.PlaySoundEffect(_lowerReelsSound, priority: AudioPlayer.SoundGroup.Important);
        yield return _reelsRoot.DOLocalMoveY(_reelsNormalPos, _reelAnimTime).SetEase(_reelEaseIn, _offshoot).WaitForCompletion();

        if (_resetSymbolPositionsOnFreeSpin)
        {
            // Clears the flag set by TransitionToMiniGame.
            _slotMachine._model._symbolCollectionManagerModel._forceFreeSpinReels = false;
        }
    }

    public void AnimateReelSymbols(float delay, bool hide)
    {
        ReelManagerView reelManager = ReelManagerView.instance;

        // Shared by every symbol's callback through the closure, so the reel particles spawn once,
        // on the first tween to finish.
        bool reelsAnimated = false;

        for (int r = 0, len0 = reelManager._NumReels; r < len0; r++)
        {
            ReelController reel = reelManager.GetReel(r);

            for (int s = 0, len1 = reel._symbolsVisible.Length; s < len1; s++)
            {
                // Copied to a local because a for loop variable is shared across iterations, and
                // each closure needs its own index.
                int symIndex = s;
                Transform symbolTf = reel._symbolsVisible[s].transform;

                if (hide)
                {
                    // With hide true, the symbol is raised first so the drop below ends where it
                    // started.
                    symbolTf.localPosition += new Vector3(0, _reelsOffScreenPosY);
                }

                // Up to 0.2 seconds of random extra delay per symbol staggers the drop.
                float randDelay = Random.Range(0.0f, 0.2f);

                // Targets the current height minus the offset, so a raised symbol lands back on
                // its row.
                symbolTf
                    .DOLocalMoveY(symbolTf.localPosition.y - _reelsOffScreenPosY, _symbolAnimTime)
                    .SetDelay(delay + randDelay)
                    .SetEase(Ease.OutBounce)
                    .OnStart(() =>
                    {
                        //after wait show particles for first symbol
                        if (symIndex == 0 && _symbolsParticlesPrefab != null)
                        {
                            // Only the symbol at index 0 of each reel spawns particles, so there
                            // is one burst per reel, parented to that reel.
                            Transform particles = FCUtils.InstantiateAsChild(_symbolsParticlesPrefab, reel.transform);
                            FCUtils.SafeSetStatus(particles, true);
                        }
                    })
                    .OnComplete(() =>
                    {
                        if (!reelsAnimated)
                        {
                            if (_reelParticlesPrefab != null)
                            {
                                Transform particles = FCUtils.InstantiateAsChild(_reelParticlesPrefab, _slotMachine._reelsHolder);
                            }

                            reelsAnimated = true;
                        }
                    });
            }
        }
    }

    private void HideReelSymbols()
    {
        ReelManagerView reelManager = ReelManagerView.instance;

        for (int r = 0, len0 = reelManager._NumReels; r < len0; r++)
        {
            ReelController reel = reelManager.GetReel(r);

            for (int s = 0, len1 = reel._symbolsVisible.Length; s < len1; s++)
            {
                Transform symbolTf = reel._symbolsVisible[s].transform;
                // Moved without a tween; symbols stay off their rows until AnimateReelSymbols
                // drops them.
                symbolTf.localPosition += new Vector3(0, _reelsOffScreenPosY);
            }
        }
    }

    public IEnumerator OnReelsStoppedBlocking()
    {
        // freespin is ending, deal with it.

        for (int i = 0, len = _borderSpines.Length; i < len; i++)
        {
            _borderSpines[i].Hide();
        }

        yield return new WaitForSeconds(_transitionOutDelay);

        _slotMachine.ResetSymbolsAndPaylineForSpin();

        //play VO
        AudioPlayer.instance.PlaySoundEffect(_fromFreeSpins, priority: AudioPlayer.SoundGroup.Important);

        //move camera up
        yield return _reelsRoot.DOLocalMoveY(_reelsOffScreenPosY, _reelAnimTime).SetEase(_reelEaseOut, _offshoot).WaitForCompletion();

        //check reset symbol positions
        if (_resetSymbolPositionsOnFreeSpin)
        {
            // Mirrors the free-spin entry but forces normal strips, so the base game resumes with
            // them.
            _slotMachine._model._symbolCollectionManagerModel._forceNormalReels = true;

            int numReels = ReelManagerView.instance._NumReels;
            for (int i = 0; i < numReels; i++)
            {
                ReelController reel = ReelManagerView.instance.GetReel(i);

                int startSymIndex = Random.Range(5, 15);  //random to avoid repeats from spin to spin

                reel.Spin(startSymIndex);
            }
        }

        yield return new WaitForSeconds(_spineDelay);

        // Switches the background back to idle while the reels are off screen.
        _background.PlayIdleFromFreeSpins(0);

        yield return new WaitForSeconds(_spineAnimTime);

        //move camera back down
        yield return _reelsRoot.DOLocalMoveY(_reelsNormalPos, _reelAnimTime).SetEase(_reelEaseIn, _offshoot).WaitForCompletion();

        //check reset symbol positions
        if (_resetSymbolPositionsOnFreeSpin)
        {
            // Cleared only after the reels are back in place.
            _slotMachine._model._symbolCollectionManagerModel._forceNormalReels = false;
        }
    }
}
