/*
 * Positions and scales the slot machine's reel holder by layout: widescreen or tablet, tournament
 * or default, with optional overrides for 3:2 and 16:10 screens. It also spreads the reels apart
 * by a per-reel offset. Setup runs in a coroutine started from Awake, optionally after one frame,
 * and captures the holder's starting transform so OnDestroy can restore it. When the free spin
 * option is on, free spin start tweens to the free spin layout and the end of the summary tweens
 * back to the base layout.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Placeholder class, because we can't add Scene to CustomMechanicsBase on asset side. Asset: CustomReelPositionAdjacent
/// </summary>
public class CustomReelScaleAndPosition : MonoBehaviour
{
    public bool _delayOneFrame;

    [Header("Default")]
    public Vector3 _reelPos;
    public Vector3 _reelPosTablet;
    public Vector3 _reelScaleAdjustment = Vector3.one;
    public Vector3 _reelScaleAdjustmentTablet = Vector3.one;

    [Header("Tournament")]
    public Vector3 _reelPosTournament;
    public Vector3 _reelPosTabletTournament;
    public Vector3 _reelScaleAdjustmentTournament = Vector3.one;
    public Vector3 _reelScaleAdjustmentTabletTournament = Vector3.one;

    [SerializeField]
    private Vector3 _reelLeftToRightOffset;

    [Header("FS")]
    [SerializeField]
    private bool _useCustomPositionForFreeSpins;
    [SerializeField]
    private Vector3 _reelPosFS;
    [SerializeField]
    private Vector3 _reelPosFSTablet;
    [SerializeField]
    private Vector3 _reelScaleFS = Vector3.one;
    [SerializeField]
    private Vector3 _reelScaleFSTablet = Vector3.one;

    [SerializeField]
    private Vector3 _reelPosFSTournament;
    [SerializeField]
    private Vector3 _reelPosFSTabletTournament;
    [SerializeField]
    private Vector3 _reelScaleFSTournament = Vector3.one;
    [SerializeField]
    private Vector3 _reelScaleFSTabletTournament = Vector3.one;

    [Header("3 To 2")]
    [SerializeField]
    private bool _useCustomPosAndScale3To2;
    [SerializeField]
    private Vector3 _reelPos3To2;
    [SerializeField]
    private Vector3 _reelScale3To2;
    [SerializeField]
    private Vector3 _reelPosTournament3To2;
    [SerializeField]
    private Vector3 _reelScaleTournament3To2;

    [Header("16 To 10")]
    [SerializeField]
    private bool _useCustomPosAndScale16To10;
    [SerializeField]
    private Vector3 _reelPos16To10;
    [SerializeField]
    private Vector3 _reelScale16To10;
    [SerializeField]
    private Vector3 _reelPosTournament16To10;
    [SerializeField]
    private Vector3 _reelScaleTournament16To10;

    /// <summary>
    /// These are compared with Mathf.Approximately against Brain._aspectRatio, so only a ratio
    /// within float tolerance of 1.5 or 1.6 selects the matching overrides.
    /// </summary>
    private const float ASPECT_RATIO_3_TO_2 = 1.5f;
    private const float ASPECT_RATIO_16_TO_10 = 1.6f;
    private SlotMachine _slotMachine;
	private Vector3 _oldPos;
	private Vector3 _oldScale;
    private bool _useTournamentLayout;

	private void Awake()
	{
        StartCoroutine(SetReelScaleAndPositionCor());
	}

	private void OnDestroy()
	{
		_slotMachine._reelsHolder.localPosition = _oldPos;
		_slotMachine._reelsHolder.localScale = _oldScale;

        if (_useCustomPositionForFreeSpins)
        {
            _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
            _slotMachine.OnAfterFreeSpinsSummary -= OnAfterFreeSpinsSummary;
        }
    }

    /// <summary>
    /// Chooses only by the tournament and widescreen flags; the 3:2 and 16:10 overrides are not
    /// applied to the free spin layout.
    /// </summary>
    private void OnStartFreeSpins(int fs)
    {
        Vector3 newPos = Vector3.zero;
        Vector3 newScale = Vector3.zero;
        if (_useTournamentLayout)
        {
            newPos = Brain._widescreen ? _reelPosFSTournament : _reelPosFSTabletTournament;
            newScale = Brain._widescreen ? _reelScaleFSTournament : _reelScaleFSTabletTournament;
        }
        else
        {
            newPos = Brain._widescreen ? _reelPosFS : _reelPosFSTablet;
            newScale = Brain._widescreen ? _reelScaleFS : _reelScaleFSTablet;
        }

        ChangePosition(newPos);
        ChangeScale(newScale);
    }

    /// <summary>
    /// Restores the base layout in this order of priority: 3:2 override, then 16:10 override, then
    /// widescreen, then tablet. Each choice is split by the tournament flag.
    /// </summary>
    private void OnAfterFreeSpinsSummary(double fsWin)
    {
        Vector3 newPos = Vector3.zero;
        Vector3 newScale = Vector3.zero;

        if (_useCustomPosAndScale3To2 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_3_TO_2))
        {
            newPos = _useTournamentLayout ? _reelPosTournament3To2 : _reelPos3To2;
            newScale = _useTournamentLayout ? _reelScaleTournament3To2 : _reelScale3To2;
        }
        else if (_useCustomPosAndScale16To10 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_16_TO_10))
        {
            newPos = _useTournamentLayout ? _reelPosTournament16To10 : _reelPos16To10;
            newScale = _useTournamentLayout ? _reelScaleTournament16To10 : _reelScale16To10;
        }
        else if (Brain._widescreen)
        {
            newPos = _useTournamentLayout ? _reelPosTournament : _reelPos;
            newScale = _useTournamentLayout ? _reelScaleAdjustmentTournament : _reelScaleAdjustment;
        }
        else
        {
            newPos = _useTournamentLayout ? _reelPosTabletTournament : _reelPosTablet;
            newScale = _useTournamentLayout ? _reelScaleAdjustmentTabletTournament : _reelScaleAdjustmentTablet;
        }
        ChangePosition(newPos);
        ChangeScale(newScale);
    }

    /// <summary>
    /// Kills any earlier position tween of this component before starting a 0.3 second move, so
    /// repeated event calls don't fight over the holder. The tween id is the instance id.
    /// </summary>
    private void ChangePosition(Vector3 pos)
    {
        DOTween.Kill(GetInstanceID());
        _slotMachine._reelsHolder.DOLocalMove(pos, 0.3f, false).SetId(GetInstanceID());
    }

    /// <summary>
    /// Scale tweens use the instance id plus one, so killing them leaves a running position tween
    /// untouched.
    /// </summary>
    private void ChangeScale(Vector3 scale)
    {
        DOTween.Kill(GetInstanceID() + 1);
        _slotMachine._reelsHolder.DOScale(scale, 0.3f).SetId(GetInstanceID() + 1);
    }

    private IEnumerator SetReelScaleAndPositionCor()
    {
        if(_delayOneFrame)
        {
            yield return new WaitForEndOfFrame();
        }
        _slotMachine = SlotMachine.instance;
        // Tournament layout needs three things: no progressive tournament for the theme, an
        // existing tournament for it, and the player having entered. An active timed quest or an
        // active dice event turns it on regardless.
        _useTournamentLayout = TournamentDataManager.instance.TryGetProgressiveTournament(_slotMachine._themeConfig._id) == null
                    && TournamentDataManager.instance.TournamentForThemeExists(_slotMachine._themeConfig._id)
                    && UiManager.instance._enterTournament;

        if(TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
        {
            _useTournamentLayout = true;
        }

        if(DiceGameManager.HasActiveEvent())
        {
            _useTournamentLayout = true;
        }

        // The original position is read after the optional frame delay and before any change, and
        // OnDestroy writes it back.
        _oldPos = _slotMachine._reelsHolder.localPosition;
        // Starts from the tablet value, lets widescreen replace it, then lets a matching aspect
        // override replace that. The same order is repeated for scale below.
        Vector3 newPos = _useTournamentLayout ? _reelPosTabletTournament : _reelPosTablet;
        if (Brain._widescreen)
        {
            newPos = _useTournamentLayout ? _reelPosTournament : _reelPos;
        }

        if (_useCustomPosAndScale3To2 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_3_TO_2))
        {
            newPos = _useTournamentLayout ? _reelPosTournament3To2 : _reelPos3To2;
        }
        if (_useCustomPosAndScale16To10 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_16_TO_10))
        {
            newPos = _useTournamentLayout ? _reelPosTournament16To10 : _reelPos16To10;
        }
        _slotMachine._reelsHolder.localPosition = newPos;

        _oldScale = _slotMachine._reelsHolder.localScale;
        Vector3 newScale = _useTournamentLayout ? _reelScaleAdjustmentTabletTournament : _reelScaleAdjustmentTablet;
        if (Brain._widescreen)
        {
            newScale = _useTournamentLayout ? _reelScaleAdjustmentTournament : _reelScaleAdjustment;
        }
        if (_useCustomPosAndScale3To2 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_3_TO_2))
        {
            newScale = _useTournamentLayout ? _reelScaleTournament3To2 : _reelScale3To2;

        }

        if (_useCustomPosAndScale16To10 && Mathf.Approximately(Brain._aspectRatio, ASPECT_RATIO_16_TO_10))
        {
            newScale = _useTournamentLayout ? _reelScaleTournament16To10 : _reelScale16To10;
        }

        _slotMachine._reelsHolder.localScale = newScale;

        // Each offset is added to the reel's current local position and scaled by the reel's
        // index. With an offset of (0.2, 0, 0), reel 0 stays put and reel 3 moves 0.6 to the
        // right.
        for (int i = 0; i < ReelManagerView.instance._NumReels; i++)
        {
            ReelController reel = ReelManagerView.instance.GetReel(i);
            reel.transform.localPosition += i * _reelLeftToRightOffset;
        }

        // Subscribing only here, after setup, means free spin events can't retarget the holder
        // before the base layout and original transform are set. OnDestroy unsubscribes under the
        // same flag.
        if(_useCustomPositionForFreeSpins)
        {
            _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
            _slotMachine.OnAfterFreeSpinsSummary += OnAfterFreeSpinsSummary;
        }
    }
}
