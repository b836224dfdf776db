/*
 * Widens the UI to at most the iPhone X aspect on screens wider than 16:9, and otherwise keeps a
 * 16:9 layout with letterboxes. After one frame, AwakeCor compares the screen's long-to-short side
 * ratio with 16:9. On a wider screen the component becomes the static instance and fixes the root
 * at 16:9 width. It then either caps width at once or waits for the game to load and switches
 * letterboxes per slot machine theme through UILobby and UiManager events. The static _capWidth
 * flag decides what IsSuperWidescreen and CurrentAr report.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FC;
using DG.Tweening;
using Debug = FC.Debug;

/*
This expands the canvas to allow (at most) a 16:9 layout regardless of the screen aspect.
Useful for super-widescreen devices such as iPhone X.

The effect is that a bit of the root layout disappears behind the widescreen's bezels, so make sure to
make that part of the root is disposable.
 */

public class LetterboxWidescreen : MonoBehaviour {
	public static bool IsEnabled { get { return _instance != null && _instance._allowSuperWidescreen; } }
	public static bool IsSuperWidescreen { get { return _instance != null && _instance._allowSuperWidescreen && !_capWidth; } }
	/// <summary>
	/// Super widescreen caps the ratio at SUPER_MAX_AR (about 2.165); otherwise it is clamped to
	/// 4:3..16:9, e.g. 2.0 gives 1.7778 and 1.2 gives 1.3333.
	/// </summary>
	public static float CurrentAr { get { return IsSuperWidescreen ? Mathf.Min(Brain._aspectRatio, SUPER_MAX_AR) : Mathf.Min(MAX_AR, Brain._aspectRatio < MIN_AR ? MIN_AR : Brain._aspectRatio); } }
	public bool _allowSuperWidescreen;
	public RectTransform _canvas;
	public RectTransform _root;
	public RectTransform _loadingRoot;
	private Canvas _canvasC;
	private CanvasGroup _canvasGroup;

	public event Action<bool> _onChangeState;
	public event Action<bool> _afterChangeState;
	public const float SUPER_MAX_AR = 2436.0f / 1125.0f;  // from Apple documentation: The width to height ratio of the iPhone X Super Retina HD display is 1125:2436.
	public const float MAX_AR = 16.0f / 9.0f;
	public const float MIN_AR = 4.0f / 3.0f;

    void Awake() {
		StartCoroutine(AwakeCor());
	}

	IEnumerator AwakeCor() {
        yield return null;
		// Long side over short side, so orientation does not matter: 2436x1125 gives 2.1653 and
		// arDiff about 0.388, which passes the 0.01 tolerance.
		float myAr = (float)Mathf.Max(Screen.width, Screen.height) / (float)Mathf.Min(Screen.width, Screen.height);
        float arDiff = myAr - MAX_AR;
        if (arDiff > 0.01f) {
            _instance = this;
            _canvasC = _canvas.GetComponent<Canvas>();
            _canvasGroup = _canvas.GetComponent<CanvasGroup>();
            // Width for 16:9 at the canvas height, e.g. height 1080 gives 1920.
            float maxWidth = Mathf.Round(MAX_AR * _canvas.sizeDelta.y);
			DontDestroyOnLoad(this);
            _root.sizeDelta = new Vector2(maxWidth, _canvas.sizeDelta.y);
            // Letterbox canvas stays hidden until SetLetterboxes or the capped branch below
            // enables it.
            _canvasC.enabled = false;
            Debug.LogWarning("LetterboxWidescreen: super widescreen device! maxWidth=" + maxWidth + " ar=" + myAr.ToString("N4") + " arDiff=" + arDiff.ToString("N2"));
            if (_allowSuperWidescreen) {
                StartCoroutine(WaitForLoaded());
            }
            else {
                // Without super widescreen support, width is capped for the whole session and
                // letterboxes show immediately at full opacity.
                _capWidth = true;
                _canvasC.enabled = true;
                _canvasGroup.alpha = 1.0f;
            }
		} else {
            Debug.LogWarning("LetterboxWidescreen: setting res to " + _canvas.sizeDelta.x + " x " + _canvas.sizeDelta.y);
            _loadingRoot.sizeDelta = _canvas.sizeDelta;
            // Removes only this component; _instance stays null, so IsEnabled and
            // IsSuperWidescreen report false.
            Destroy (this);
        }
    }


    IEnumerator WaitForLoaded() {
        // Polls once per frame until every dependency exists and loading is done, because the
        // event sources below are only reachable then.
        while (Brain.instance == null || !Brain._fullyLoaded || SlotMachine.instance == null || CameraLocator.instance == null) {
            yield return 1;
        }
        _canvasC.worldCamera = CameraLocator.instance._ui;
        UILobby.instance._onLoadSlotMachine += OnStartLoadSlotMachine;
        UiManager.instance._onFadeSlotMachineLoadingScreen += OnLoadSlotMachine;
        UiManager.instance._onShowBackToLobbyLoadingScreen += OnLeaveSlotMachine;
    }

    /// <summary>
    /// Themes that support super widescreen leave width uncapped. Other themes set the cap and
    /// notify listeners now, but the canvas appears only later in OnLoadSlotMachine.
    /// </summary>
    void OnStartLoadSlotMachine(SlotMachineLobbyConfig theme) {
        if (theme._supportsSuperWidescreen) {
            _capWidth = false;
            return;
        }

        _capWidth = true;
        if (_onChangeState != null) _onChangeState(true);
        if (_afterChangeState != null) StartCoroutine(AfterChangeState(true));
    }

    void OnLeaveSlotMachine() {
        // Turns letterboxes off instantly without callbacks when returning to the lobby.
        SetLetterboxes(false, 0, true);
    }

    void OnLoadSlotMachine(float fadeTime) {
        // Applies only when OnStartLoadSlotMachine capped width; its callbacks already ran, so
        // none are repeated.
        if (!_capWidth) return;
        SetLetterboxes(true, fadeTime, false);
    }

    public void SetLetterboxes(bool state, float fadeTime = 0, bool runCb = true) {
        _capWidth = state;
        _canvasC.enabled = state;
        // Alpha resets to 0 in both states; only the true state fades back to 1 over fadeTime, and
        // false disables the canvas anyway.
        _canvasGroup.alpha = 0.0f;
        if (state) _canvasGroup.DOFade(1.0f, fadeTime);
        if (runCb && _onChangeState != null) _onChangeState(state);
        if (runCb && _afterChangeState != null) StartCoroutine(AfterChangeState(state));
    }

    IEnumerator AfterChangeState(bool state) {
        // Delays _afterChangeState to the end of the frame, after _onChangeState listeners have
        // reacted.
        yield return new WaitForEndOfFrame();
        _afterChangeState(state);
    }

	/// <summary>
	/// Shared static state read by IsSuperWidescreen and CurrentAr.
	/// </summary>
	public static bool _capWidth = false;
    public static LetterboxWidescreen _instance;
}
