/*
 * Queues a list of Spine animations to play back to back on track 0 each time the object is
 * enabled, and can optionally loop the last one. SkipToFinal lets callers jump straight to that
 * last animation.
 */
using UnityEngine;

public class ConsecutiveSpineAnimations : MonoBehaviour
{
    public SkeletonAnimation _anim;
    public bool _loopFinal;
    public string[] _animationNames;

    private void OnEnable()
    {
        _anim.Reset();

        if (_anim.state != null)
        {
            for ( int i = 0, count = _animationNames.Length; i < count; ++i )
            {
                // Only the final entry can loop. For example, with three names and _loopFinal
                // true, the first two play once and the third repeats.
                bool loop = _loopFinal && i == count - 1;
                _anim.state.AddAnimation(0, _animationNames[i], loop, 0);
            }
        }
    }

    public void SkipToFinal()
    {
        if ( _anim.state != null )
        {
            string name = _animationNames[_animationNames.Length - 1];
            // If the final animation is already current, nothing changes. Otherwise the tracks are
            // cleared so the entries still queued do not play after the final one is set.
            if ( _anim.state.GetCurrent( 0 ).Animation.Name != name )
            {
                _anim.state.ClearTracks();
                _anim.state.SetAnimation( 0, name, _loopFinal );
            }
        }
    }
}
