/*
 * Runs a full-screen screen where the player picks one of four options, stepping through Intro,
 * Selection, OnPick and then Outro or Outro2 through ChangeState, with the later steps started by
 * delayed coroutines. Apart from debug mode, OnSelect records the pick, moves to OnPick and
 * rewrites shared slot-machine state: symbol skins, the respin and bonus-credit symbol, win
 * voice-overs and the trigger view's selection. The Outro path animates the picked monkey and
 * destroys the object after 2 s, while Outro2 and SkipAnimation destroy it right away. OnDestroy
 * then restores the UI alpha, the UiManager state and the window block, and resumes auto-spin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RespinSymbolSelection : MonoBehaviour {
    private const string TAG = "";

    [HeaderAttribute("Animation Objects")]
    public IntroObjects _intro;
    public SelectionObjects _selection;
    public OnPickObjects _pick;
    public OutroObjects _outro;
    public OutroObjects _outro2;

    [HeaderAttribute("Other Objects")]
    public GameObject _bgBack;
    public GameObject _bgFront;
    public GameObject _skipButton;

    [HeaderAttribute("Sounds")]
    public FCSoundClip[] _heroSelectVoiceOvers;
    /// <summary>
    /// Applied to _panel in Awake only when Brain._widescreen is false.
    /// </summary>
    public Vector3 _tabletPanelScale = Vector3.one;
    /// <summary>
    /// Indexed by option; the picked entry's clips replace the big-win voice-overs and the respin
    /// hit sounds.
    /// </summary>
    public HeroWinVoiceOvers[] _winVoiceOversPerSymbol;
    public FCSoundClip _selectionSound, _selectionSoundFromBonus;
    /// <summary>
    /// Monkey i belongs to option i, and it also uses _animPrefix[i] and, if present,
    /// _monkeySelectVFX[i].
    /// </summary>
    public SkeletonAnimation[] _monkeys;
    public GameObject[] _monkeySelectVFX;
    public Transform _monkeysRoot;
    /// <summary>
    /// One prefix per monkey index, so it needs at least as many entries as _monkeys.
    /// </summary>
    public string[] _animPrefix;
    public Transform _panel;

    /// <summary>
    /// Once set, further OnSelect calls do nothing, so a pick takes effect only once per screen.
    /// </summary>
    private bool _selected;
    private int _selectedOption;
    private State _state;
    /// <summary>
    /// _fromClick changes only through SetSourceFromClick; _skipped chooses between the instant
    /// exit and the 0.5 s exit in OnDestroy.
    /// </summary>
    private bool _fromClick = false, _skipped = false;
    private AudioSource _selectSoundSource;
    private bool _debug = false;

    // States
    void Awake() {
        WindowManager.instance.AddWindowBlock("SMB hero select");

        if (UiManager.instance != null) {
            UiManager.instance._state = UiState.FullScreenWindow;
            UiManager.instance._lastState = UiState.SlotMachine;
        } else {
            // Without a UiManager the screen runs in debug mode: state changes are logged as
            // errors, OnSelect stops after the state change, and Start leaves the position alone.
            _debug = true;
        }

        StartCoroutine(ChangeStateDelayed(State.Intro, 0.1f));
        // The intro panel stays frozen until ChangeState(Intro), 0.1 s later, sets its timeScale
        // back to 1.
        _intro._panel.timeScale = 0.0f;
        if (!Brain._widescreen) {
            _panel.localScale = _tabletPanelScale;
        }
    }

    void Start() {
        if (!_debug) {
            // Outside debug mode the window is placed at its parent's origin.
            transform.localPosition = Vector3.zero;
        }
    }

    void OnDestroy() {
        float fadeTime = 0;
        // Skipped exits (SkipAnimation or Outro2) restore the UI with no fade and skip the trigger
        // view's second outro; every other exit fades over 0.5 s.
        if (!_skipped) {
            if (SuperMonkeyBonusTriggerView.instance != null && SuperMonkeyBonusTriggerView.instance.GetMonkeyController() != null) {
                SuperMonkeyBonusTriggerView.instance.GetMonkeyController().PlayBonusOutro2();
            }

            fadeTime = 0.5f;
        }

        if (LobbyTopBar.instance != null) {
            LobbyTopBar.instance.SetUIAlpha(1, fadeTime);
        }

        SlotMachine sm = SlotMachine.instance;
        if (sm != null) {
            if (_fromClick) {
                //FadeIn sm
                sm._uiManagerSlotMachine.SetUIAlpha(1, fadeTime);
            }

            // If auto-spin was running, count-up stops and TrySpinAgain is called 0.25 s later.
            if (sm._isAutoSpinning) {
                sm.StopCountUp();
                HelperMethods.CallAfterDelay(sm.TrySpinAgain, 0.25f);
            }
        }

        // Tweens the trigger view's root canvas alpha from 0 to 1 over fadeTime; with a fadeTime
        // of 0 it ends at 1 with no visible fade.
        DOTween.To(() => 0.0f, a => SuperMonkeyBonusTriggerView.instance._rootCanvasGroup.alpha = a, 1.0f, fadeTime);

        if (UiManager.instance != null) {
            UiManager.instance._state = UiState.SlotMachine;
            UiManager.instance._lastState = UiState.SlotMachine;
        }
        WindowManager.instance.RemoveWindowBlock("SMB hero select complete");
    }

    /// <summary>
    /// The full-screen state is reasserted every frame while this screen exists; OnDestroy sets it
    /// back to SlotMachine.
    /// </summary>
    void Update() {
        if (UiManager.instance != null) {
            UiManager.instance._state = UiState.FullScreenWindow;
            UiManager.instance._lastState = UiState.SlotMachine;
        }
    }

    public void HideBackground() {
        if (_bgBack != null) {
            _bgBack.SetActive(false);
        }

        if (_bgFront != null) {
            _bgFront.SetActive(false);
        }
    }

    // Call this before the selection to ensure no double intros
    public void SetSourceFromClick(bool fromClick) {
        // The flag is read when Intro starts (0.1 s after Awake), and again in OnSelect, OnPick
        // and OnDestroy.
        _fromClick = fromClick;
    }

    public void OnSelect(int option) {
        if (_state != State.Selection || _selected) {
            return; // Make sure we could even select. This ensures we don't call select twice just in case
        }

        // The skip button appears only after a pick is accepted.
        _skipButton.SetActive(true);
        _selected = true;
        _selectedOption = option;
        ChangeState(State.OnPick);

        // In debug mode only the visual state change happens, and the shared slot-machine state
        // below is left untouched.
        if (_debug) return;

        // Skins are set back to their defaults first, so the swap and the "r" suffix below start
        // from SetDefault's skins.
        SymbolAnimationSkinOverrides.instance.SetDefault();

        // Options 0 to 3 map to Mid7, Mid6, Mid5 and Mid4, and any other value stays Mid7. The
        // respin and bonus-credit mechanics are always given Mid7, whatever the pick.
        SymbolValue defaultMonkeySymbol = SymbolValue.Mid7;
        SymbolValue selectedSymbol = SymbolValue.Mid7;
        switch (option) {
            case 0:
                selectedSymbol = SymbolValue.Mid7;
                break;
            case 1:
                selectedSymbol = SymbolValue.Mid6;
                break;
            case 2:
                selectedSymbol = SymbolValue.Mid5;
                break;
            case 3:
                selectedSymbol = SymbolValue.Mid4;
                break;
        };

        FCSoundClip sound = _selectionSound;
        if (_fromClick) {
            sound = _selectionSoundFromBonus;
        }

        // The callback stores the AudioSource so SkipAnimation can fade this sound out; until the
        // callback runs the field is null.
        AudioPlayer.instance.PlaySoundEffect(sound, opCompleteCallback: (AudioSource source) => {
            _selectSoundSource = source;
        });

        //And our voice over
        AudioPlayer.instance.PlaySoundEffect(_heroSelectVoiceOvers[option]);

        SlotMachine sm = SlotMachine.instance;
        // Symbols dimmed by this view are reset here, and again in the skin loop further down.
        var darkenFlashyView = sm.GetMechanicsView<DarkSymbolsWhenNotInPaylines>();
        if (darkenFlashyView != null) {
            for (int r = 0; r < ReelManagerView.instance._NumReels; ++r) {
                ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(r);
                for (int i = 0, iLen = symbols.Length; i < iLen; ++i) {
                    ReelSymbol symbol = symbols[i];
                    darkenFlashyView.ResetSymbol(symbol);
                }
            }
        }

        CustomRespins cr = sm._model.GetCustomMechanics<CustomRespins>();
        if (cr != null) {
            cr.SetSymbol(defaultMonkeySymbol);
        }

        CustomBonusPoints cbp = sm._model.GetCustomMechanics<CustomBonusPoints>();
        if (cbp != null) {
            cbp._bonusCreditSymbols.Clear();
            cbp._bonusCreditSymbols.Add(defaultMonkeySymbol);
        }

        //Update sounds
        var bwSounds = sm.GetMechanicsView<GenericBigWinSounds>();
        if (bwSounds != null) {
            // Both the exclamation list and the big-win list point at the picked hero's clip
            // array.
            bwSounds._randomExclamations = bwSounds._bigWinVos = _winVoiceOversPerSymbol[option]._winVoiceOvers;
        }

        //Update sounds for 4-of-a-kind
        CustomRespinsView._respinHitSounds = _winVoiceOversPerSymbol[option]._winVoiceOvers;

        SuperMonkeyBonusTriggerView smbtv = SuperMonkeyBonusTriggerView.instance;
        if (smbtv != null) {
            smbtv.SetSelection(selectedSymbol);
        }

        ///Reset all the monkeys on the current reels
        for (int r = 0; r < ReelManagerView.instance._NumReels; ++r) {
            ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(r);
            for (int i = 0, iLen = symbols.Length; i < iLen; ++i) {
                ReelSymbol symbol = symbols[i];
                ReelSymbol2D symbol2d = symbol as ReelSymbol2D;
                if (symbol2d != null) {
                    SymbolAnimation anim = symbol2d._symbolAnimation;
                    if (anim != null) {
                        SymbolAnimationSkin skin = anim.GetComponent<SymbolAnimationSkin>();
                        if (skin != null) {
                            skin.SetDirty();
                        }

                        SMBCustomSymbolAnimationSkin _SMBSkin = anim.GetComponent<SMBCustomSymbolAnimationSkin>();
                        if (_SMBSkin != null) {
                            _SMBSkin.SetDirty();
                        }
                    }
                }

                if (darkenFlashyView != null) {
                    darkenFlashyView.ResetSymbol(symbol);
                }
            }
        }

        //And finally make the offscreen cameras dirty
        OffScreenCameras.instance.MarkDirty(a => a._source == OffScreenCameras.AnimationSource.Special);

        //Change the current wild, to the new one, so they can consider themselves fair... ya know... fair game!
        SwapSymbols(selectedSymbol, defaultMonkeySymbol);

        //Finally update the skin, to ensure we choose an r-variation
        SymbolAnimationSkinOverrides.SkinSettings prevS = SymbolAnimationSkinOverrides.instance.GetSkin(defaultMonkeySymbol);
        // Example for option 2: SwapSymbols gives Mid5 the skin of Mid7 and gives Mid7 the skin of
        // Mid5, then Mid7's skin (formerly Mid5's) is set again with "r" appended to its name,
        // keeping its symbol name. For option 0 nothing is swapped and Mid7's own skin gets the
        // suffix.
        string prevName = prevS._name;
        string prevSymbolName = prevS._symbolName;

        SymbolAnimationSkinOverrides.instance.SetSkin(defaultMonkeySymbol, prevName + "r", symbolName: prevSymbolName);

        FC.Debug.Log($"RespinSymbolSelection.OnSelect: idx={option}, symbol={selectedSymbol}");
        // The pick index and symbol are logged and uploaded as a debug tracking event.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.info) { sub6 = "RespinSymbolSelection.OnSelect", val = option, txt_val = selectedSymbol.ToString() }, true);
    }

    /// <summary>
    /// Swaps both the skin name and the symbol name between two symbols' overrides and leaves equal
    /// symbols alone. All four names are captured before either SetSkin call, so the second call
    /// writes sv1's old names.
    /// </summary>
    private void SwapSymbols(SymbolValue sv1, SymbolValue sv2) {
        if (sv1 != sv2) {
            SymbolAnimationSkinOverrides.SkinSettings sv1S = SymbolAnimationSkinOverrides.instance.GetSkin(sv1);
            SymbolAnimationSkinOverrides.SkinSettings sv2S = SymbolAnimationSkinOverrides.instance.GetSkin(sv2);
            string sv1SkinName = sv1S._name;
            string sv2SkinName = sv2S._name;
            string sv1RootName = sv1S._symbolName;
            string sv2RootName = sv2S._symbolName;
            SymbolAnimationSkinOverrides.instance.SetSkin(sv1, sv2SkinName, symbolName: sv2RootName);
            SymbolAnimationSkinOverrides.instance.SetSkin(sv2, sv1SkinName, symbolName: sv1RootName);
        }
    }

    //States
    private void ChangeState(State newState) {
        // _state is set before the switch, so when Intro calls ChangeState(Selection) in the same
        // call, Selection is the state that remains.
        _state = newState;

        if (_debug) {
            FC.Debug.LogError(newState);
        }

        switch (newState) {
            case State.Intro:
                _intro._panel.timeScale = 1.0f;
                if (FCSoundClip.IsValid(_intro._panelSound)) {
                    AudioPlayer.instance.PlaySoundEffect(_intro._panelSound);
                }


                SetStatus(_intro._objects, true);

                // When the screen came from a click, the intro goes straight to Selection in the
                // same call; otherwise Selection starts 1 s later.
                if (_fromClick) {
                    ChangeState(State.Selection);
                } else {// Otherwise delay it
                    StartCoroutine(ChangeStateDelayed(State.Selection, 1f));
                }
                break;
            case State.Selection:
                // The monkeys are activated only when Selection starts.
                foreach (SkeletonAnimation spineAnimation in _monkeys) {
                    spineAnimation.gameObject.SetActive(true);
                }

                SetStatus(_intro._objects, false);
                SetStatus(_selection._objects, true);
                break;
            case State.OnPick:
                SetStatus(_selection._objects, false);
                SetStatus(_pick._objects, true);

                // Only picks that did not come from a click, and for which ShouldShowIntro holds,
                // get the animated Outro after 0.3 s; every other pick goes to Outro2, which ends
                // the screen.
                if (!_fromClick && SlotMachine.instance.ShouldShowIntro()) {
                    StartCoroutine(ChangeStateDelayed(State.Outro, 0.3f));
                } else {
                    StartCoroutine(ChangeStateDelayed(State.Outro2, 0.0f));
                }

                // The picked monkey is re-parented to _monkeysRoot, keeping its world position,
                // and plays the picked animation; the other monkeys play the not-picked one. Names
                // are built by GetFullAnimName from the monkey's index.
                if (!_fromClick) {
                    for (var i = 0; i < _monkeys.Length; i++) {
                        SkeletonAnimation spineAnimation = _monkeys[i];

                        if (i == _selectedOption) {
                            spineAnimation.transform.SetParent(_monkeysRoot, true);
                            spineAnimation.state.ClearTracks();
                            string animName = "animation INTRO Get Picked2-final";
                            spineAnimation.state.AddAnimation(0, GetFullAnimName(animName, i), false, 0);
                        } else {
                            spineAnimation.state.ClearTracks();
                            string animName = "animation INTRO Not Get Picked-final";
                            spineAnimation.state.AddAnimation(0, GetFullAnimName(animName, i), false, 0);
                        }
                    }
                }


                break;
            case State.Outro:
                SetStatus(_pick._objects, false);

                SetStatus(_outro._objects, true);
                SetStatus(_outro._disableObj, false);

                // Only the picked monkey plays the falling animation, moves and shows its VFX
                // entry. _monkeySelectVFX may be shorter than _monkeys.
                for (var i = 0; i < _monkeys.Length; i++) {
                    SkeletonAnimation spineAnimation = _monkeys[i];
                    GameObject monkeyVFX = null;
                    if (i < _monkeySelectVFX.Length) {
                        monkeyVFX = _monkeySelectVFX[i];
                    }

                    if (i == _selectedOption) {
                        spineAnimation.state.ClearTracks();
                        string animName = "animation INTRO Get Picked2-falling";
                        spineAnimation.state.AddAnimation(0, GetFullAnimName(animName, i), true, 0);

                        //Fly stuff up or down
                        DOTween.Sequence()
                                .Append(spineAnimation.transform.DOLocalMoveY(-400, 0.2f).SetRelative())
                                .Append(spineAnimation.transform.DOLocalMoveY(200 + UnityEngine.Random.Range(0, 300), 0.7f).SetRelative())
                                .SetId("skippable");

                        // Picked monkey timing: down 400 over 0.2 s, then up by a random 200 to
                        // 499 over 0.7 s (the int Random.Range excludes 300), then from 1.0 s down
                        // 1000 over 0.5 s. All these tweens carry the "skippable" id for
                        // SkipAnimation.
                        spineAnimation.transform.DOLocalMoveY(-1000, 0.5f).SetDelay(1.0f).SetRelative().SetId("skippable");

                        if (monkeyVFX != null) {
                            monkeyVFX.SetActive(true);
                        }
                    } else {
                        if (monkeyVFX != null) {
                            monkeyVFX.SetActive(false);
                        }
                    }
                }

                // Destroys the object 2 s into Outro; SkipAnimation stops this coroutine and
                // destroys the object sooner.
                DelayedCall(2f, () => {
                    Destroy(gameObject);
                });

                SuperMonkeyBonusTriggerView triggerView = SuperMonkeyBonusTriggerView.instance;
                //Restore the monkeys currently on the reels
                if (triggerView._reelAnimator != null) {
                    // The reel animator stays off while the reels and the border rise from 500
                    // units below (relative From) over 0.5 s after a 1.7 s delay, ending at 2.2 s.
                    // OnComplete turns the animator back on, and it also runs when SkipAnimation
                    // completes the tween.
                    triggerView._reelAnimator._animator.enabled = false;
                    float time = 0.5f;
                    float delay = 1.7f;
                    triggerView._reelAnimator._reelsRoot.DOMoveY(-500, time).SetDelay(delay).From(true).SetId("skippable")
                            //Make sure the animator is back on, so the the banner works
                            .OnComplete(() => {
                                triggerView._reelAnimator._animator.enabled = true;
                            });
                    triggerView._reelAnimator._border.DOMoveY(-500, time).SetDelay(delay).From(true).SetId("skippable");
                }
                break;
            case State.Outro2:
                // Destroy takes effect at the end of the frame, so _skipped is already true when
                // OnDestroy runs and the exit is instant.
                Destroy(gameObject);
                _skipped = true;
                break;
        }
    }

    public void SkipAnimation() {
        // Stopping the coroutines cancels any pending state change and the delayed destroy. Kill
        // with complete set to true jumps every "skippable" tween to its end and runs its
        // callbacks.
        StopAllCoroutines();
        DOTween.Kill("skippable", true);
        _skipped = true;

        if (_selectSoundSource != null && _selectSoundSource.isPlaying) {
            AudioPlayer.instance.FadeAudioSource(_selectSoundSource, 0.2f, 0.0f);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Waits delay seconds, then calls ChangeState; SkipAnimation cancels it through
    /// StopAllCoroutines.
    /// </summary>
    private IEnumerator ChangeStateDelayed(State newState, float delay) {
        yield return new WaitForSeconds(delay);
        ChangeState(newState);
    }

    //Helper method for making delayed methods
    private void DelayedCall(float delay, Action cb) {
        StartCoroutine(DelayedCallCor(delay, cb));
    }

    private IEnumerator DelayedCallCor(float delay, Action cb) {
        yield return new WaitForSeconds(delay);

        if (cb != null) {
            cb();
        }
    }

    //Just a helper to help with all the setStatus object properties
    private void SetStatus(GameObject[] obj, bool val) {
        foreach (GameObject g in obj) {
            g.SetActive(val);
        }
    }

    /// <summary>
    /// Prepends the prefix for monkey index, so each monkey gets its own animation names.
    /// </summary>
    string GetFullAnimName(string baseName, int index) {
        return _animPrefix[index] + baseName;
    }

    enum State {
        Intro,
        Selection,
        OnPick,
        Outro,
        Outro2,
    }

    [Serializable]
    public class HeroWinVoiceOvers {
        public FCSoundClip[] _winVoiceOvers;
    }

    [Serializable]
    public class StateObjects {
        /// <summary>
        /// These objects are switched on when their state starts and off when the next state
        /// starts.
        /// </summary>
        public GameObject[] _objects;
    }

    [Serializable]
    public class IntroObjects : StateObjects {
        public SkeletonAnimation _panel;
        public SkeletonAnimation _leaves;
        public FCSoundClip _panelSound;
    }

    [Serializable]
    public class OutroObjects : StateObjects {
        /// <summary>
        /// These objects are turned off when Outro starts.
        /// </summary>
        public GameObject[] _disableObj;
    }

    [Serializable]
    public class SelectionObjects : StateObjects { }

    [Serializable]
    public class OnPickObjects : StateObjects { }
}
