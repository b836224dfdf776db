/*
 * Drives the respin assist panel. It greys out or lights up the panel as the bet crosses the
 * mechanic's _respinAssistBetThreshold, can raise the bet to that threshold, and flies a trail to
 * each respin assist symbol that the mechanics view reports. Awake fetches the mechanic and
 * subscribes to bet and free spins events, which OnDestroy removes. Start hooks the view's
 * symbol-added event and sets the canvas sort order. The button stays non-interactable from free
 * spins start until the free spins summary. _active and _firstLoad make UpdateUi act only on
 * threshold crossings and keep the first bet update silent.
 */
using DG.Tweening;
using Spine;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CustomInstaPayRespinsAssistUI : MonoBehaviour
{
    public Image _background;
    public Button _enableAssistButton;
    public TextBoxProxy _text;
    public Color _greyColor;
    public Image _enabledSprite;
    public Image _disabledSprite;
    public Transform _trailAnim;
    public FCSoundClip _respinAssistSymbolLandSound;
    public GameObject _respinAssistVfx;
    public float _respinAssistVfxTime;
    public FCSoundClip _activationSound;
    public FCSoundClip _deActivationSound;
    public SkeletonAnimation _activationAnimation;
    public string _activationAnimName;
    public string _deactivationAnimName;
    public float _animTime;
    public float _curvePower;
    public Transform _vfxSpawnPos;
    /// <summary>
    /// Start copies this into the canvas sortingOrder and turns overrideSorting on.
    /// </summary>
    public int _sortingLayer = -1;

    private CustomInstaPayRespins _mechanic;
    /// <summary>
    /// Starts true. A first bet below the threshold therefore switches to the grey state, while a
    /// first bet at or above it leaves the panel as it was laid out in the scene.
    /// </summary>
    private bool _active;
    /// <summary>
    /// True until the first OnBetUpdated call finishes, so the state applied on load plays no sound
    /// or animation.
    /// </summary>
    private bool _firstLoad;
    private void Awake()
    {
        _mechanic = SlotMachine.instance._model.GetCustomMechanics<CustomInstaPayRespins>();
        if(_mechanic == null)
        {
            FC.Debug.LogError("CustomInstaPayRespinsAssistUI.Awake: Missing CustomInstaPayRespins mechanic.");
        }
        _firstLoad = true;
        _active = true;
        if(_enableAssistButton == null)
        {
            // Falls back to a Button on the background image when none is assigned in the
            // inspector.
            _enableAssistButton = _background.GetComponent<Button>();
        }

        SlotMachine.instance.OnBetAmountChange += OnBetUpdated;
        SlotMachine.instance.OnStartFreeSpins += OnFreespinStart;
        SlotMachine.instance.OnAfterFreeSpinsSummary += AfterFreespinSummary;
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnBetAmountChange -= OnBetUpdated;
        SlotMachine.instance.OnStartFreeSpins -= OnFreespinStart;
        SlotMachine.instance.OnAfterFreeSpinsSummary -= AfterFreespinSummary;
    }

    void OnFreespinStart(int spins)
    {
        EnableRespinAssistUI(false);
    }

    void AfterFreespinSummary(double i)
    {
        EnableRespinAssistUI(true);
    }

    void EnableRespinAssistUI(bool enable)
    {
        _enableAssistButton.interactable = enable;
    }

    void OnBetUpdated(double betAmount)
    {
        UpdateUi(betAmount);
        // Cleared after UpdateUi, so only the very first bet update is silent.
        _firstLoad = false;
    }

    private void UpdateUi(double betAmount)
    {
        // Acts only on a crossing. With a threshold of 5, moving from bet 2 to bet 10 lights the
        // panel, while moving from 10 to 20 changes nothing because _active is already true.
        if(betAmount >= _mechanic._respinAssistBetThreshold && (!_active))
        {
            if(_background != null)
            {
                _background.color = Color.white;
            }

            _text.color = Color.white;
            _text.text = "RESPIN ASSIST ON";

            FCUtils.SafeSetStatus(_disabledSprite, false);
            FCUtils.SafeSetStatus(_enabledSprite, true);
            _active = true;

            if (_firstLoad == false)
            {
                AudioPlayer.instance.PlaySoundEffect(_activationSound, importance: AudioPlayer.SoundGroup.Important);
                // If the activation skeleton is still visible from an earlier toggle, the sound
                // plays but the animation is not restarted.
                if (!_activationAnimation.gameObject.activeSelf)
                {
                    _activationAnimation.gameObject.SetActive(true);
                    _activationAnimation.Reset();
                    _activationAnimation.state.SetAnimation(0, _activationAnimName, false);
                    // Hides the skeleton again when the one-shot animation on track 0 completes.
                    _activationAnimation.state.Complete += delegate (Spine.AnimationState state, int index, int count) {
                        _activationAnimation.gameObject.SetActive(false);
                    };
                }
            }
        }
        else if (betAmount < _mechanic._respinAssistBetThreshold && _active)
        {
            if (_background != null)
            {
                _background.color = _greyColor;
            }

            _text.color = _greyColor;
            _text.text = "RESPIN ASSIST OFF";
            FCUtils.SafeSetStatus(_disabledSprite, true);
            FCUtils.SafeSetStatus(_enabledSprite, false);
            _active = false;

            if(_firstLoad == false)
            {
                // Uses the activation sound when no deactivation sound is set.
                AudioPlayer.instance.PlaySoundEffect((_deActivationSound != null ? _deActivationSound : _activationSound), importance: AudioPlayer.SoundGroup.Important);
                if (!_activationAnimation.gameObject.activeSelf)
                {
                    _activationAnimation.gameObject.SetActive(true);
                    _activationAnimation.Reset();
                    _activationAnimation.state.SetAnimation(0, _deactivationAnimName, false);
                    _activationAnimation.state.Complete += delegate (Spine.AnimationState state, int index, int count) {
                        _activationAnimation.gameObject.SetActive(false);
                    };
                }

            }
        }

    }

    private void Start()
    {
        CustomInstaPayRespinsView mechanic = SlotMachine.instance.GetMechanicsView<CustomInstaPayRespinsView>();
        mechanic.OnRespinAssistSymbolAdded += OnRespinAssistSymbolAdded;
        // The skeleton stays hidden until a toggle after the first bet update shows it.
        _activationAnimation.gameObject.SetActive(false);

        Canvas canvas = GetComponent<Canvas>();
        // Overriding sorting lets this canvas take its own order from _sortingLayer.
        canvas.overrideSorting = true;
        canvas.sortingOrder = _sortingLayer;
    }

    private float OnRespinAssistSymbolAdded(Vector3 newSymbol)
    {
        StartCoroutine(OnRespinAssistSymbolAddedCor(newSymbol));
        // Returns the length of the whole sequence, the vfx wait plus the trail flight, for
        // example 0.3 + 0.5 = 0.8 seconds. The coroutine runs on its own after this returns.
        return _animTime + _respinAssistVfxTime;
    }

    private IEnumerator OnRespinAssistSymbolAddedCor(Vector3 newSymbol)
    {
        if(_respinAssistVfx != null)
        {
            Transform vfx = FCUtils.InstantiateAsChild(_respinAssistVfx.transform, _vfxSpawnPos);
            // The trail starts only after the vfx time has elapsed.
            yield return new WaitForSeconds(_respinAssistVfxTime);
        }
        Transform anim = FCUtils.InstantiateAsChild(_trailAnim, _vfxSpawnPos);
        // Curves the trail from the spawn point to the symbol position. On arrival it plays the
        // landing sound and destroys the trail object.
        HelperMethods.DOCurvedMove2D(anim, newSymbol, _curvePower, _animTime)
            .OnComplete(() =>
            {
                AudioPlayer.instance.PlaySoundEffect(_respinAssistSymbolLandSound, importance: AudioPlayer.SoundGroup.Important);
                Destroy(anim.gameObject);
            });
    }

    public void ShowInfoScreen()
    {
        // When the button-click cache call returns true, no window is requested now; the method
        // passes itself to that call.
        if (UiManager.instance.CacheSlotMachineButtonClick(ShowInfoScreen))
        {
            return;
        }
        // Requests the theme's tutorial window with BusyBehaviour.Queue.
        WindowManager.instance.TryShowWindow(new WindowRequest(SlotMachine.instance._themeConfig._tutorialWindow.gameObject, "machineTutorial"), BusyBehaviour.Queue);
    }

    public void IncreaseBetAmount()
    {
        // Does nothing once the last bet already meets the threshold. Otherwise it jumps to the
        // bet index that the model returns for the threshold amount.
        if (SlotMachine.instance._model._lastBetAmount < _mechanic._respinAssistBetThreshold)
        {
            int index = SlotMachine.instance._model.GetBetAmountIndexForBet(_mechanic._respinAssistBetThreshold);
            SlotMachine.instance.SetBetIndex(index);            
        }
    }
}
