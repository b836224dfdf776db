/*
 * Hides the slot machine behind the bonus when the game raises OnStart, and brings it back after
 * OnTallyComplete. IntroCor blocks drops, hides the game root and fades the UI, then optionally
 * lifts the reels out of view and switches the main background into its bonus transition. After
 * the intro time it shows the root and allows drops. OutroCor reverses these steps, returns the
 * reels, animates reel symbols when a free-spins transition view exists, and finally calls
 * EndGameManually on the game.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

// intro and outro screens for Pachinko(wonderball)
public class PachinkoGameIntroOutro : MonoBehaviour
{
    [Header("Intro/Outro objects")]
    // holds all the gubbins for this game that is active only during the bonus and should be disabled otherwise
    [SerializeField] private GameObject _root;
    [SerializeField] private GameObject _introBg;
    [SerializeField] private GameObject _outroBg;

    // delays before actually starting the game and animation time
    [SerializeField] private float _introAnimTime;
    [SerializeField] private float _outroAnimTime;
    [SerializeField] private float _reelsAnimTime;
    [SerializeField] private float _uiFadeTime;
    [SerializeField] private float _jackpotOutroDelay;
    [SerializeField] private float _chestsDelay;
         
    // move reels outside of the camera view (up) and back
    [SerializeField] private bool _moveReels = true;
    [SerializeField] private bool _disableMainBG = true;

    private PachinkoGame _game;
    private SlotMachine _slotMachine;
    private LobbyTopBar _topBar;
    private CustomSpineBackground _mainGameBg;

    private void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _topBar = LobbyTopBar.instance;
        _game = GetComponent<PachinkoGame>();
        _game.OnStart += OnStart;
        _game.OnTallyComplete += OnTallyComplete;
    }

    private void OnStart(PachinkoGame game)
    {
        StartCoroutine(IntroCor());
    }

    private void OnTallyComplete(PachinkoGame game)
    {
        StartCoroutine(OutroCor());
    }

    private IEnumerator IntroCor()
    {
        // HandleClick ignores taps until the end of this coroutine sets _allowDrop back to true.
        _game._allowDrop = false;

        FCUtils.SafeSetStatus(_root, false);
        _topBar.SetUIAlpha(0, _uiFadeTime);
        if (_moveReels)
        {
            _slotMachine._uiManagerSlotMachine.SetUIAlpha(0, _uiFadeTime);
            // The reels are deactivated only after they finish moving up; OutroCor reactivates
            // them before sliding them back to 0.
            var tween = _slotMachine._reelsHolder.DOLocalMoveY(710f, _reelsAnimTime).SetEase(Ease.InBack).OnComplete(() => { FCUtils.SafeSetStatus(_slotMachine._reelsHolder, false); });
            yield return tween.WaitForCompletion();
        }
        FCUtils.SafeSetStatus(_introBg, true);
        if (_disableMainBG)
        {
            // _mainGameBg is set only here, under the same _disableMainBG flag that OutroCor
            // checks before using it, so the intro must run before the outro.
            _mainGameBg = _slotMachine.GetMechanicsView<CustomSpineBackgroundWrapper>()._bg;
            _mainGameBg.ChangeAnimationLayers("Minigame", 300, Layers.ui);
            _mainGameBg.PlayBonusInTransition(1);
        }

        yield return new WaitForSeconds(_introAnimTime);

        FCUtils.SafeSetStatus(_root, true);
        // A further 1 s after the root appears before taps can drop balls.
        yield return new WaitForSeconds(1f);

        _game._allowDrop = true;
    }

    private IEnumerator OutroCor()
    {
        yield return new WaitForSeconds(0.5f);

        FCUtils.SafeSetStatus(_outroBg, true);
        FCUtils.SafeSetStatus(_root, false);
        FCUtils.SafeSetStatus(_introBg, false);
        if (_disableMainBG)
        {
            _mainGameBg.PlayBonusOutTransition(1);
            yield return new WaitForSeconds(_outroAnimTime);
            _mainGameBg.RestoreSortingLayer();
            _mainGameBg.PlayIdle();
        }
        FCUtils.SafeSetStatus(_outroBg, false);
        FCUtils.SafeSetStatus(_slotMachine._reelsHolder, true);
        _topBar.SetUIAlpha(1, _uiFadeTime);
        if (_moveReels)
        {
            _slotMachine._uiManagerSlotMachine.SetUIAlpha(1, _uiFadeTime);
            _slotMachine._reelsHolder.DOLocalMoveY(0f, _reelsAnimTime).SetEase(Ease.OutBack);
        }

        var fsTransition = _slotMachine.GetMechanicsView<CustomFreeSpinsTransitionAnimation>();
        if (fsTransition != null)
        {
            fsTransition.AnimateReelSymbols(_reelsAnimTime, true);
        }
        
        // Waits for the reel slide before handing control back to the game.
        yield return new WaitForSeconds(_reelsAnimTime);

        _game.EndGameManually();
    }
}
