/*
 * Forwards animation commands to every SkeletonAnimation in a list, each command taking at most
 * one argument, as UnityEvent calls allow. A plain name plays on track 0, a variable carries its
 * own track, start time, loop flag and time scale, and a sequence plays its variables one after
 * another.
 */
using System.Collections;
using UnityEngine;

public class SkeletonAnimationPlayer : MonoBehaviour {
    [Tooltip("This override used when calling PlayAnimation(string), since UnityEvents can only pass 1 parameter."), SerializeField]
    private bool _loopOverride;

    [SerializeField] private SkeletonAnimation[] _skeletonAnimations;

    public void PlayAnimation(string animationName) {
        for (int i = 0, iLen = _skeletonAnimations.Length; i < iLen; ++i) {
            _skeletonAnimations[i].state.SetAnimation(0, animationName, _loopOverride);
        }
    }

    public void PlayAnimation(SkeletonAnimationVariable animation) {
        for (int i = 0, iLen = _skeletonAnimations.Length; i < iLen; ++i) {
            var sa = _skeletonAnimations[i];
            // Each skeleton is reset first, then the new track entry is moved to _startTime, so
            // every skeleton starts from the same point.
            sa.Reset();
            sa.state.SetAnimation(animation._trackIndex, animation._animationName, animation._loop);
            sa.state.GetCurrent(animation._trackIndex).Time = animation._startTime;
            sa.timeScale = animation._timeScale;
        }
    }

    public void PlayAnimation(SkeletonAnimationSequenceVariable animations) {
        // The coroutine runs on Brain.instance, so deactivating this object does not stop the
        // sequence.
        Brain.instance.StartCoroutine(PlayAnimationSequenceCor(animations));
    }

    public void PlayAnimationLooping(string animationName) {
        for (int i = 0, iLen = _skeletonAnimations.Length; i < iLen; ++i) {
            _skeletonAnimations[i].state.SetAnimation(0, animationName, true);
        }
    }

    public void ResetAnimation() {
        for (int i = 0, iLen = _skeletonAnimations.Length; i < iLen; ++i) {
            _skeletonAnimations[i].Reset();
        }
    }

    public void SetTimeScale(float scale) {
        for (int i = 0, iLen = _skeletonAnimations.Length; i < iLen; ++i) {
            _skeletonAnimations[i].timeScale = scale;
        }
    }

    private IEnumerator PlayAnimationSequenceCor(SkeletonAnimationSequenceVariable animations) {
        for (int s = 0, sLen = animations._skeletonAnimations.Length; s < sLen; ++s) {
            PlayAnimation(animations._skeletonAnimations[s]);
            // Each step waits its _minimumPlayTime before the next step replaces it; for example,
            // times of 0.5 and 1 start step two at 0.5 s, and the wait ends at 1.5 s.
            yield return new WaitForSeconds(animations._skeletonAnimations[s]._minimumPlayTime);
        }
    }
}
