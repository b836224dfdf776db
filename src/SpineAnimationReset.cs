/*
 * Resets the listed Spine skeletons and utility bones when the object is enabled and/or disabled,
 * as the two flags select.
 */
using UnityEngine;

public class SpineAnimationReset : MonoBehaviour {
    public SkeletonAnimation[] _spineAnimations;
    public SkeletonUtilityBone[] _bones;

    public bool _onDisable;
    public bool _onEnable;

    private void OnDisable() {
        if (_onDisable) {
            Reset();
        }
    }

    private void OnEnable() {
        if (_onEnable) {
            Reset();
        }
    }

    /// <summary>
    /// Null skeleton entries are skipped, and _bones may be null or empty. The Unity editor also
    /// calls a method named Reset when the component is added or reset.
    /// </summary>
    private void Reset() {
        for (int i = 0, iLen = _spineAnimations.Length; i < iLen; ++i) {
            if (_spineAnimations[i] != null) {
                _spineAnimations[i].Reset();
            }
        }

        if (_bones != null && _bones.Length > 0) {
            for (int i = 0, iLen = _bones.Length; i < iLen; ++i) {
                _bones[i].Reset();
            }
        }
    }
}
