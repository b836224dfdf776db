/*
 * Drives a Spine background through idle, big-win, free-spins and bonus animations. It swaps
 * separate normal and free-spins background objects on free-spin transitions. When _useCallBacks
 * is set, Awake subscribes to slot machine and big-win events, and OnDestroy removes them using
 * the same flags, so those flags must not change while the component is alive. Big wins shown
 * during free spins leave the background alone, and their hide event does not return it to idle.
 */
using UnityEngine;
using DG.Tweening;

//anim state based spine BG module, works with:
//game entrance, idle, bonus in, bonus output anim, free spin anim, bigwin anim
public class CustomSpineBackground : MonoBehaviour
{
    public SkeletonAnimation _animationLayer;

    [Header("Animations")]
    public string _idleAnimName;
    public string _gameEntranceAnimName;
    public string _bigWinAnimName;
    public string _freeSpinsAnimName;
    public string _bonusInAnimName;
    public string _bonusInAnimName2;
    public string _bonusOutAnimName;
    public string _bonusOutAnimName2;
    public string _normalToFreeTransition;
    public string _freeToNormalTransition;
    public SpriteRenderer _fadeInOnFSStart;

    [Header("Sounds")]
    public FCSoundClip _toFreeSpins;
    public FCSoundClip _fromFreeSpins;

    [Header("Gameobjects")]
    public GameObject _normalBg;
    public GameObject _freeSpinsBg;

    /// <summary>
    /// These flags are read in both Awake and OnDestroy, and only Awake's values decide what was
    /// subscribed.
    /// </summary>
    [Header("Config")]
    public bool _disableGameobjectForMissingAnim = true;
    public bool _useBigWin = true;
    public bool _useCallBacks = true;
    public bool _endFsOnSummaryEnd = true;
    public bool _playIdleOnStart = true;
    public bool _disableMainBG = true;

    public float _idleTimeScale = 1f;
    public float _bigWinTimeScale = 1f;
    public float _freeSpinsTimeScale = 1f;

    public string _originalLayer = "Default";
    public int _originalOrder;
    /// <summary>
    /// Delay in seconds before the background object being left is switched off, which gives the
    /// transition time to play over it.
    /// </summary>
    public float _transitionTime;

    public string _freeSpinSkinName = string.Empty;
    public string _normalSpinSkinName = string.Empty;

    private BigWinText _bigWin;
    private SlotMachine _slotMachine;
    /// <summary>
    /// Set when a big win starts during free spins, so the matching hide event skips the return to
    /// idle. It is cleared on every hide.
    /// </summary>
    private bool _ignoreBigWinEnd;
    /// <summary>
    /// Captured in Awake from the animation object's layer, so RestoreSortingLayer can undo
    /// ChangeAnimationLayers.
    /// </summary>
    private string _originalCameraLayer;

    private void Awake()
    {
        if (_useCallBacks)
        {
            _slotMachine = SlotMachine.instance;
            _bigWin = Core.Get<BigWinText>();
            if (_useBigWin)
            {
                _bigWin.OnStart += PlayBigWin;
                _bigWin.OnHide += OnEndBigWin;
            }
            _slotMachine.OnStartFreeSpins += PlayFreeSpins;
            if (_endFsOnSummaryEnd)
            {
                // One of the two free-spin end events is used, chosen by _endFsOnSummaryEnd:
                // either after the summary closes or when free spins end.
                _slotMachine.OnAfterFreeSpinsSummary += PlayIdleFromFreeSpins;
            }
            else
            {
                _slotMachine.OnEndFreeSpins += PlayIdleFromFreeSpins;
            }

            if (_playIdleOnStart)
            {
                PlayIdle();
            }
        }
        if (_animationLayer != null)
        {
            _originalCameraLayer = LayerMask.LayerToName(_animationLayer.gameObject.layer);
        }
    }

    private void OnDestroy()
    {
        if (_useCallBacks)
        {
            if (_useBigWin)
            {
                _bigWin.OnStart -= PlayBigWin;
                _bigWin.OnHide -= OnEndBigWin;
            }
            _slotMachine.OnStartFreeSpins -= PlayFreeSpins;
            if (_endFsOnSummaryEnd)
            {
                _slotMachine.OnAfterFreeSpinsSummary -= PlayIdleFromFreeSpins;
            }
            else
            {
                _slotMachine.OnEndFreeSpins -= PlayIdleFromFreeSpins;
            }
        }
    }

    public void RestoreSortingLayer()
    {
        ChangeAnimationLayers(_originalLayer, _originalOrder, _originalCameraLayer);
    }

    public void ChangeAnimationLayers(string layer, int order, string cameraLayer)
    {
        if (_animationLayer != null)
        {
            UITools.SetSortingLayer(layer, _animationLayer.gameObject);
            UITools.SetOrderInLayer(order, _animationLayer.gameObject);
            // Sets the sorting layer and order for rendering and, separately, the GameObject layer
            // that cameras filter on, resolved by name.
            UITools.SetLayer(_animationLayer.gameObject, LayerMask.NameToLayer(cameraLayer));
        }
    }

    private void PlayBigWin(BigWinText.CustomBigWin.Message message)
    {
        if (!_slotMachine._inFreeSpinModeOrWonFreeSpins)
        {
            PlayAnim(_bigWinAnimName, _bigWinTimeScale, true);
        }
        else //don't show free spins win that are in between
        {
            _ignoreBigWinEnd = true;
        }
    }
    public void PlayIdle()
    {
        PlayAnim(_idleAnimName, _idleTimeScale, true, _normalSpinSkinName);
    }
    public void PlayGameEntrance(float timeScale = 1f)
    {
        PlayAnim(_gameEntranceAnimName, timeScale, false);
    }

    [ContextMenu("Play Normal")]
    public void PlayNormal()
    {
        PlayIdleFromFreeSpins(0);
    }
    public void PlayIdleFromFreeSpins(double value)
    {
        FCUtils.SafeSetStatus(_normalBg, true);
        if (FCSoundClip.IsValid(_fromFreeSpins))
        {
            AudioPlayer.instance.PlaySoundEffect(_fromFreeSpins);
        }
        // With a transition configured, Spine plays it once and then loops idle. Without one, idle
        // starts at once and the overlay fades in from transparent.
        if (_freeToNormalTransition.IsNotEmpty())
        {
            PlayTransitionAnim(_freeToNormalTransition, _idleAnimName);

            // When the main background is not disabled during free spins, idle is also set through
            // PlayAnim, which can apply the time scale and skin that PlayTransitionAnim skips.
            if (!_disableMainBG)
            {
                PlayAnim(_idleAnimName);
            }
        }
        else
        {
            PlayAnim(_idleAnimName, _idleTimeScale, true, _normalSpinSkinName);

            if (_fadeInOnFSStart != null)
            {
                _fadeInOnFSStart.gameObject.SetActive(true);
                _fadeInOnFSStart.color = Color.white;
                // From() turns the tween around, so the overlay fades from fully transparent up to
                // the white just set and is deactivated when the fade ends.
                _fadeInOnFSStart.DOFade(0f, 0.3f).From().OnComplete(() =>
                {
                    _fadeInOnFSStart.gameObject.SetActive(false);
                });
            }
        }

        // The free-spins background stays active for _transitionTime so it remains visible under
        // the transition before it is hidden.
        HelperMethods.CallAfterDelay(() =>
        {
            FCUtils.SafeSetStatus(_freeSpinsBg, false);
        }, _transitionTime);
    }

    [ContextMenu("Play Free Spins")]
    public void PlayFreeSpins()
    {
        PlayFreeSpins(0);
    }
    public void PlayFreeSpins(int spins)
    {
        FCUtils.SafeSetStatus(_freeSpinsBg, true);
        if (FCSoundClip.IsValid(_toFreeSpins))
        {
            AudioPlayer.instance.PlaySoundEffect(_toFreeSpins);
        }
        if (_normalToFreeTransition.IsNotEmpty())
        {
            PlayTransitionAnim(_normalToFreeTransition, _freeSpinsAnimName);
        }
        else
        {
            PlayAnim(_freeSpinsAnimName, _freeSpinsTimeScale, true, _freeSpinSkinName);

            if (_fadeInOnFSStart != null)
            {
                _fadeInOnFSStart.gameObject.SetActive(true);
                _fadeInOnFSStart.color = Color.white;
                // This fade runs forward, from opaque white to transparent, and the overlay object
                // is left active.
                _fadeInOnFSStart.DOFade(0f, 0.3f);
            }
        }

        // The normal background is switched off only when configured, after the same transition
        // delay.
        if (_disableMainBG)
        {
            HelperMethods.CallAfterDelay(() =>
            {
                FCUtils.SafeSetStatus(_normalBg, false);
            }, _transitionTime);
        }
    }

    public void PlayBonusInTransition(int bonusGameId = 0)
    {
        // Bonus id 0 selects the first animation and any other id selects the second.
        PlayAnim(bonusGameId == 0 ? _bonusInAnimName : _bonusInAnimName2, 1f, false);
    }
    public void PlayBonusOutTransition(int bonusGameId)
    {
        PlayAnim(bonusGameId == 0 ? _bonusOutAnimName : _bonusOutAnimName2, 1f, false);
    }

    //internal
    private void OnEndBigWin()
    {
        if (!_ignoreBigWinEnd)
        {
            PlayIdle();
        }
        _ignoreBigWinEnd = false;
    }
    private void PlayAnim(string animName, float timeScale = 1f, bool loop = true, string skinName = "")
    {
        if (animName.IsNotEmpty() && _animationLayer.state != null)
        {
            // The time scale and active state are applied before the skin or animation changes.
            _animationLayer.timeScale = timeScale;
            _animationLayer.gameObject.SetActive(true);

            if (_animationLayer != null && skinName.IsNotEmpty())
            {
                // Changing initialSkinName takes effect only through Reset, which rebuilds the
                // skeleton with that skin.
                _animationLayer.initialSkinName = skinName;
                _animationLayer.Reset();
            }

            //don't need to set it if it's the same
            if (animName != _animationLayer.AnimationName)
            {
                _animationLayer.state.SetAnimation(0, animName, loop);
            }
        }
        else if (_disableGameobjectForMissingAnim)
        {
            _animationLayer.gameObject.SetActive(false);
        }
    }
    private void PlayTransitionAnim(string animName, string nextAnim)
    {
        if (animName.IsNotEmpty())
        {
            _animationLayer.state.SetAnimation(0, animName, false);
        }
        if (nextAnim.IsNotEmpty())
        {
            // Queued on the same track with a delay of 0, so the looping next animation starts as
            // soon as the one-shot transition finishes.
            _animationLayer.state.AddAnimation(0, nextAnim, true, 0f);
        }
    }
}
