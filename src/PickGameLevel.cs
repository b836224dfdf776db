/*
 * Drives one level of a pick game. It hands every pick item the select callback and skin prefix,
 * plays the Spine background intro and outro plus a door animation and sound, and switches all
 * picks on or off. It also fades away the touch-to-start overlay and reveals the prizes behind
 * items left unpicked. Callers set the order of these steps, and the reveal coroutine reads its
 * delays from MultiStagePickGameView._instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PickGameLevel : MonoBehaviour
{
    public Image _background;
    public List<PickItem> _pickItems = new List<PickItem>();
    public GameObject _touchToStart;
    public List<DOTweenAnimation> _ttsFadeAnimations;
    public float _ttsFadeDuration = 0.01f;

    public SkeletonAnimation _bgAnimation;
    public string _introAnimName = string.Empty;
    public string _outroAnimName = string.Empty;
    public SkeletonAnimation _doorAnimation;
    public FCSoundClip _doorSfx;
    public string _doorOpenAnimationName = string.Empty;
    public string _animSkinName;

    public void InitLevel(Action selectCallback) {
        for (int i = 0; i < _pickItems.Count; i++)
            _pickItems[i].Init(selectCallback, _animSkinName);
    }

    public void PlayIntroAnimation() {
        if (_bgAnimation != null) {
            // AddAnimation queues the intro behind whatever track 0 is already playing instead of
            // cutting it off.
            _bgAnimation.state.AddAnimation(0, _introAnimName, false, 0);
        }
    }

    public void PlayOutroAnimation() {
        if (_bgAnimation != null) {
            _bgAnimation.state.AddAnimation(0, _outroAnimName, false, 0);
        }

        if (_doorAnimation != null)
        {
            // SetAnimation replaces the door's current track 0 animation at once, and the sound
            // plays only when a door exists.
            _doorAnimation.state.SetAnimation(0, _doorOpenAnimationName, false);
            
            if (FCSoundClip.IsValid(_doorSfx))
                AudioPlayer.instance.PlaySoundEffect(_doorSfx);
        }
    }

    public void EnablePicks(bool enable) {
        for (int i = 0; i < _pickItems.Count; i++)
            _pickItems[i].EnablePick(enable);
    }

    public void TouchToStartPressed() {
        if (_touchToStart != null)
            StartCoroutine(DisableTouchToStart());
    }

    /// <summary>
    /// Prizes are used in order, one per unpicked item, so the list needs at least as many entries
    /// as there are unpicked items. Collected reveals pause after each item; otherwise a single
    /// pause follows all reveals.
    /// </summary>
    public IEnumerator ShowUnPickedItems(bool collected, List<MultiStagePickGame.PickInfo> prizes) {
        int prizeIndex = 0;

        if(prizes.IsNullOrEmpty())
            ZENLANIX.Debug.LogError("Unpicked Prize List Does Not Exist");

        // Every pick is locked first so no tap lands during the reveal.
        for (int i = 0; i < _pickItems.Count; i++)
            _pickItems[i].EnablePick(false);

        for (int i = 0; i < _pickItems.Count; i++)
        {
            if (_pickItems[i] == null)
                ZENLANIX.Debug.LogError($"Pick item {i} is null");

            if (_pickItems[i]._picked == false)
            {
                _pickItems[i].ShowUnpickedPrize(collected, prizes[prizeIndex]);
                prizeIndex += 1;

                if (collected)
                    yield return new WaitForSeconds(MultiStagePickGameView._instance._collectAllRevealDelay);
            }
        }

        if (!collected)
            yield return new WaitForSeconds(MultiStagePickGameView._instance._nonWinRevealDelay);
    }

    IEnumerator DisableTouchToStart()
    {
        // Turning off raycasts first lets taps fall through while the overlay is still fading out.
        _touchToStart.GetComponent<Image>().raycastTarget = false;

        for (int i = 0; i < _ttsFadeAnimations.Count; i++)
        {
            _ttsFadeAnimations[i].duration = _ttsFadeDuration;
            _ttsFadeAnimations[i].DOPlay();
        }

        // The wait matches the tween duration, so the object is deactivated once the fade ends.
        yield return new WaitForSeconds(_ttsFadeDuration);
        _touchToStart.SetActive(false);
    }

    public void PlayPrizeIncreaseVfx(){
        for(int i = 0; i < _pickItems.Count; i++){
            _pickItems[i].ShowPrizeIncreasedVfx();
        }
    }
}
