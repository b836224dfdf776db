/*
 * Fades out and removes a reveal overlay. FadeAnimation hides the animation object, runs every
 * fade tween and the optional text fade with one shared duration, waits that long, then destroys
 * its own GameObject.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class RevealOverlayAnimation : MonoBehaviour {
    public GameObject _animation;
    public TextBoxProxy _text;
    public DOTweenAnimation[] _fadeObjects;
    public float _fadeDuration = 0.5f;

    public void FadeAnimation() {
        StartCoroutine(FadeAndDestroyOverlay());
    }

    IEnumerator FadeAndDestroyOverlay() {
        _animation.SetActive(false);

        for(int i = 0; i < _fadeObjects.Length; i++){
            _fadeObjects[i].duration = _fadeDuration;
            _fadeObjects[i].DOPlay();
        }
            
        if(_text != null)
            _text.DOFade(0f, _fadeDuration);

        yield return new WaitForSeconds(_fadeDuration);
        Destroy(gameObject);
    }
}
