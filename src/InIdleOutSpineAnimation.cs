/*
 * Plays a three-phase Spine sequence on every listed skeleton. After one frame, each phase clears
 * the skeleton's tracks, queues its named In, Idle or Out animation on track 0, then waits that
 * phase's configured seconds before the next. Idle loops while In and Out play once, and entries
 * without a skeleton are skipped. With _autoDestruct the GameObject is destroyed after Out's wait.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InIdleOutSpineAnimation : MonoBehaviour
{
    [SerializeField]
    private float _inTime;

    [SerializeField]
    private float _idleTime;

    [SerializeField]
    private float _outTime;  

    [SerializeField]
    private bool _autoDestruct;

    [SerializeField]
    private List<SpineAnimationSetup> _animations = new List<SpineAnimationSetup>();  
    
    private IEnumerator Start()
    {
        yield return null;
        yield return StartCoroutine(In(_inTime));
        yield return StartCoroutine(Idle(_idleTime));
        yield return StartCoroutine(Out(_outTime));

        if (_autoDestruct)
        {
            Destroy(this.gameObject);
        }
    }

    private IEnumerator In(float animTime)
    {
        for(int i=0,iC=_animations.Count;i<iC;i++)
        {
            var a = _animations[i];
            if (a._animation != null)
            {
                // Clearing first drops whatever the previous phase left playing, so the queued
                // animation starts at once instead of after it.
                a._animation.state.ClearTracks();
                a._animation.state.AddAnimation(0, a._in, false, 0f);
            }
        }
        yield return new WaitForSeconds(animTime);
    }

    private IEnumerator Idle(float animTime)
    {
        for(int i=0,iC=_animations.Count;i<iC;i++)
        {
            var a = _animations[i];
            if (a._animation != null)
            {
                a._animation.state.ClearTracks();
                // The idle animation loops until the Out phase clears the track.
                a._animation.state.AddAnimation(0, a._idle, true, 0f);
            }
        }        
        yield return new WaitForSeconds(animTime);
    }

    private IEnumerator Out(float animTime)
    {
        for(int i=0,iC=_animations.Count;i<iC;i++)
        {
            var a = _animations[i];
            if (a._animation != null)
            {
                a._animation.state.ClearTracks();
                a._animation.state.AddAnimation(0, a._out, false, 0f);
            }
        }        
        yield return new WaitForSeconds(animTime);
    }

    /// <summary>
    /// Serializable so each skeleton and its three animation names can be set in the inspector.
    /// </summary>
    [Serializable]
    public class SpineAnimationSetup
    {
        public SkeletonAnimation _animation;
        public string _in;
        public string _idle;
        public string _out;
    }
}
