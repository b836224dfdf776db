/*
 * On enable and/or disable, as the flags select, resets each listed skeleton and sets
 * _animNameToSet on track 0, looping as that skeleton's own loop setting says; null entries are
 * skipped.
 */
using UnityEngine;

public class SpineAnimationSet : MonoBehaviour {
    public SkeletonAnimation[] _spineAnimations;
    public string _animNameToSet;
    public bool _onEnable;
    public bool _onDisable;

    private void OnEnable() {
        if (_onEnable) {
            SetAnims();
        }
    }

    private void OnDisable() {
        if (_onDisable) {
            SetAnims();
        }
    }

    private void SetAnims() {
        foreach (SkeletonAnimation spineAnimation in _spineAnimations) {
            if (spineAnimation != null) {
                spineAnimation.Reset();
                spineAnimation.state.SetAnimation(0, _animNameToSet, spineAnimation.loop);
            }
        }
    }
}
