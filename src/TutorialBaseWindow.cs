/*
 * Runs a step-by-step tutorial inside a window, using a dimming alpha layer, a reveal hole that
 * can mirror a real button, and a scaling dialogue box. TutorialStep wraps the enter and exit
 * actions of one step. Subclasses fill _steps in CreateSteps, and OnBeforeShow caches the original
 * sizes and colours, then enters step 0. NextStep ignores calls until the current step has been
 * shown long enough. ProceedToNextStepCor then exits the step, waits, clears the reveal button's
 * listeners, and enters the next step or closes the window after the last one. Each entered step
 * uploads a tracking event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStep
{
    public RectTransform _areaToReveal;
    public Action _onTutorialStepEnter;
    public Action _onTutorialStepExit;

    /// <summary>
    /// Added to _delayBetweenSteps for the wait after this step exits.
    /// </summary>
    public float _extraExitDelay;
    public string _stepDescription;

    public TutorialStep() { }

    public TutorialStep(Action enter, Action exit, float extraExitDelay = 0, string description = "")
    {
        _onTutorialStepEnter = enter;
        _onTutorialStepExit = exit;
        _extraExitDelay = extraExitDelay;
        _stepDescription = description;
    }

    public void EnterStep()
    {
        // A missing action only logs a warning and returns, so the window still advances and still
        // tracks the step.
        if (_onTutorialStepEnter == null)
        {
            ZENLANIX.Debug.LogWarning("TutorialStep:EnterStep - no action defined for _onTutorialStepEnter");
            return;
        }
        _onTutorialStepEnter();
    }

    public void ExitStep()
    {
        if (_onTutorialStepExit == null)
        {
            ZENLANIX.Debug.LogWarning("TutorialStep:ExitStep - no action defined for _onTutorialStepExit");
            return;
        }

        _onTutorialStepExit();
    }
}

public class TutorialBaseWindow : WindowV2
{
    public TrackingEventSub1 _trackingEventSub1;
    public Image _alphaImage;
    public RectTransform _revealArea;
    public float _revealScaleTime;
    public TutorialDialogue _tutorialDialogue;
    public float _delayBetweenSteps;
    public GameObject _devSkipButton;

    private float _stepStartTime;
    public float _minStepShowTime = 0.5f;
    public float _extraStartupTime = 0.35f;

    /// <summary>
    ///  If you want a popup, you can simply show and hide the tutorial dialogue
    ///  However, if you want the popup to cover the underlying ui a tutorial step represents, 
    ///  use a different prefab for the step.
    /// </summary>
    [Serializable]
    public class TutorialDialogue
    {
        public RectTransform _rootRt;
        public TextBoxProxy _text;
        public bool _useAnchoredPos;
    }

    protected List<TutorialStep> _steps;
    protected int _currentStep;
    protected Color _origAlphaColor;
    protected Button _revealAreaButton;
    protected Vector2 _origDialogueSizeDelta;

    protected override void OnBeforeShow()
    {
        base.OnBeforeShow();

		if(_devSkipButton != null)
		{
            _devSkipButton.SetActive(false);
		}

        // These originals are restored later: the dialogue size by each ShowDialogueBox call, and
        // the alpha colour by SetAlphaOpacity and ShowAlphaLayer.
        _origDialogueSizeDelta = _tutorialDialogue._rootRt.sizeDelta;
        _revealAreaButton = _revealArea.GetComponentInChildren<Button>();
        _origAlphaColor = _alphaImage.color;

        CreateSteps();
        if(_steps.Count > 0)
        {
            EnterStep(0);
        }
    }

    /// <summary>
    /// Reveals the area inside the hole by scaling up the devied RectTransform as well as
    /// the text box.
    /// </summary>
    /// <param name="area">RectTransform to replace the current cut out area</param>
    /// <param name="addedRevealSizeDelta">Sometimes we use the hole for different purposes, so make
    /// it bigger if we need to</param>
    protected virtual void RevealArea(RectTransform area, Vector2 addedRevealSizeDelta = new Vector2(), bool tween = true)
    {
        // The hole takes the area's world position and its rect size plus the extra padding; a
        // 200x80 rect with (20, 20) added gets a sizeDelta of 220x100.
        RevealArea(area.position,
                   new Vector2(area.rect.width + addedRevealSizeDelta.x, area.rect.height + addedRevealSizeDelta.y),
                   tween);
    }

    protected virtual void RevealArea(Vector3 pos, Vector2 sizeDelta, bool tween = true)
    {
        // Scale is reset to zero first, so every reveal grows from nothing even when the previous
        // hole was still visible.
        _revealArea.localScale = Vector3.zero;
        _revealArea.position = pos;
        _revealArea.sizeDelta = sizeDelta;

        if (tween)
        {
            _revealArea.DOScale(Vector3.one, _revealScaleTime);
        }
        else
        {
            _revealArea.localScale = Vector3.one;
        }
    }

    protected virtual void RevealButton(Button buttonToMirror, Vector2 addedRevealSizeDelta = new Vector2(), bool overrideOnClick = false, 
                                        Action newListener = null, bool tween = true)
    {
        RevealArea(buttonToMirror.GetComponent<RectTransform>(), addedRevealSizeDelta, tween);

        if (overrideOnClick)
        {
            // Listeners added here stay until ProceedToNextStepCor removes them all when leaving
            // the step.
            _revealAreaButton.onClick.AddListener(() =>
            {
                newListener();
            });
        }
        else
        {
            // Without an override, clicking the hole forwards the click to the mirrored button's
            // own onClick.
            _revealAreaButton.onClick.AddListener(buttonToMirror.onClick.Invoke);
        }
    }

    protected virtual void HideRevealArea(bool immediate = false)
    {
        if (immediate)
        {
            // Killing the tween on the target first keeps a running scale tween from overwriting
            // the zero scale set next.
            DOTween.Kill(_revealArea);
            _revealArea.localScale = Vector3.zero;
        }
        else
        {
            _revealArea.DOScale(Vector3.zero, _revealScaleTime);
        }
    }

    protected virtual void ShowDialogueBox(Vector3 boxPos, string text, bool resize = false, Vector2 newSizeDelta = new Vector2(), 
                                           bool tween = true)
    {
        _tutorialDialogue._rootRt.localScale = Vector3.zero;
        // Resetting to the cached size stops a resize from an earlier step from carrying into this
        // one.
        _tutorialDialogue._rootRt.sizeDelta = _origDialogueSizeDelta;

        if (_tutorialDialogue._useAnchoredPos)
        {
            _tutorialDialogue._rootRt.anchoredPosition = boxPos;
        }
        else
        {
            _tutorialDialogue._rootRt.position = boxPos;
        }

        _tutorialDialogue._text.text = text;

        if (resize)
        {
            _tutorialDialogue._rootRt.sizeDelta = newSizeDelta;
        }

        ShowDialogueBox(tween);
    }

    protected void ShowDialogueBox(bool tween = true)
    {
        if (tween)
        {
            _tutorialDialogue._rootRt.DOScale(Vector3.one, _revealScaleTime);
        }
        else
        {
            _tutorialDialogue._rootRt.localScale = Vector3.one;
        }
    }

    protected virtual void HideDialogueBox(bool immediate = false)
    {
        if (immediate)
        {
            DOTween.Kill(_tutorialDialogue._rootRt);
            _tutorialDialogue._rootRt.localScale = Vector3.zero;
        }
        else
        {
            _tutorialDialogue._rootRt.DOScale(Vector3.zero, _revealScaleTime);
        }
    }

    protected virtual IEnumerator ProceedToNextStepCor()
    {
        // The reveal button stays non-interactable from the exit until _revealScaleTime plus
        // _minStepShowTime after the next step is entered, so clicks cannot skip steps
        // mid-transition.
        _revealAreaButton.interactable = false;

        //anim out
        TutorialStep step = _steps[_currentStep];
        step.ExitStep();

        yield return new WaitForSeconds(_delayBetweenSteps + step._extraExitDelay);

        _currentStep++;

        // Listeners from the finished step's RevealButton call are dropped before the next step
        // adds its own.
        _revealAreaButton.onClick.RemoveAllListeners();

        if (_currentStep < _steps.Count)
        {
            //move to next
            EnterStep(_currentStep);

            float totalTime = _revealScaleTime + _minStepShowTime;
            HelperMethods.CallAfterDelay(() =>
            {
                _revealAreaButton.interactable = true;
            }, totalTime, false);
        }
        else
        {
            ZENLANIX.Debug.Log("TutorialBaseWindow:ProceedToNextStepCor - Final tutorial step complete. Closing Tutorial Window.");
            //close the tutorial window
            CloseButton();
        }
    }

    protected virtual void CreateSteps()
    {
        _steps = new List<TutorialStep>();
    }

    protected void EnterStep(int index)
    {
        // Recorded for the minimum-show-time check in NextStep.
        _stepStartTime = Time.time;
        _steps[index].EnterStep();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue, TrackingEventType.show)
        {
            sub1 = _trackingEventSub1,
            action = _steps[index]._stepDescription,
            val = index
        }, true);
    }

    public void HideRevealAndDialogue(bool immediate = false)
    {
        HideRevealArea(immediate);
        HideDialogueBox(immediate);
    }

    public void SetAlphaOpacity(float alpha)
    {
        // Only the alpha is replaced; the original colour channels are kept.
        Color color = _origAlphaColor;
        color.a = alpha;
        _alphaImage.color = color;
    }

    public void HideAlphaLayer()
    {
        _alphaImage.DOFade(0, _revealScaleTime);
    }

    public void ShowAlphaLayer()
    {
        _alphaImage.DOFade(_origAlphaColor.a, _revealScaleTime);
    }

    public void NextStep()
    {
        // Calls before this time are ignored, not queued. With _delayBetweenSteps at 1 and step 0
        // entered at t = 10, the default 0.5 s show time and 0.35 s startup time push the earliest
        // accepted call to t = 11.85.
        float delayTime = _stepStartTime + _minStepShowTime + _delayBetweenSteps;
        if (_currentStep == 0)
        {
            delayTime += _extraStartupTime;
        }

        if (delayTime <= Time.time)
        {
            StartCoroutine(ProceedToNextStepCor());
        }
    }

    public virtual void DebugSkip()
    {
        // Runs only the current step's exit action, then hides the window without entering any
        // later step.
        _steps[_currentStep].ExitStep();
        TryHide(false);
    }
}
