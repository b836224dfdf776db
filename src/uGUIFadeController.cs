/*
 * Fades a full-screen Image on UiManager's black-screen event. It checks every 0.2 s until
 * UiManager exists, then subscribes. Fade-out enables the image and tweens its color with HOTween;
 * fade-in tweens to transparent, then disables it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Holoville.HOTween;

public class uGUIFadeController : MonoBehaviour
{
    public Image _fadeView;
    public Color _fadeInColor = new Color(0f, 0f, 0f, 0f);
    public Color _fadeOutColor = new Color(0f, 0f, 0f, 3f);
    public float _fadeInDuration = 0.3f;
    public float _fadeOutDuration = 0.65f;

    void Awake()
    {
        if (_fadeView == null)
            FC.Debug.LogError("[uGUIFadeController] Fade view must not be null");

        StartCoroutine(SubscribeUIManagerEvts());
    }

    IEnumerator SubscribeUIManagerEvts()
    {
        while (UiManager.instance == null)
            yield return new WaitForSeconds(0.2f);
        UiManager.instance._onBlackScreenChanged += OnFadeChanged;
        yield return 0;
    }

    protected void OnFadeChanged(bool isFadedOut)
    {
        if (isFadedOut)
        {
            _fadeView.enabled = true;
            HOTween.To(_fadeView, _fadeOutDuration, new TweenParms().Prop("color", _fadeOutColor));
        }
        else if (this.gameObject.activeInHierarchy)
        {
            // Fading in needs a coroutine, which only runs on an active object.
            StartCoroutine(FadeIn());
        }
        else
        {
            // Inactive objects cannot run the coroutine, so the clear color is set directly.
            _fadeView.color = _fadeInColor;
            _fadeView.enabled = false;
        }
    }

    IEnumerator FadeIn()
    {
        // Waits for the tween to finish before disabling the image.
        yield return StartCoroutine(HOTween.To(_fadeView, _fadeInDuration, new TweenParms().Prop("color", _fadeInColor)).WaitForCompletion());
        _fadeView.enabled = false;
        yield return 0;
    }
}
