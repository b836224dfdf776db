/*
 * Resets the skeleton and queues the looping idle animation on every enable; Hide plays the hide
 * animation once and deactivates the object when a Complete event fires.
 */
using UnityEngine;

public class SpineShowHideAnimHelper : MonoBehaviour {
    public SkeletonAnimation _anim;
    public string _idleAnimName;
    public string _hideAnimName;

    private void OnEnable() {
        _anim.Reset();
        var state = _anim.state;
        if (state != null) {
            state.AddAnimation(0, _idleAnimName, true, 0);
        }
    }

    public void Hide() {
        _anim.state.SetAnimation(0, _hideAnimName, false);
        _anim.state.Complete += delegate { gameObject.SetActive(false); };
    }
}
