/*
 * Replays map Spine animations at random intervals. Each instance adds itself to a static list on
 * Awake. An instance with _controlAll set runs a shared static countdown. When the countdown
 * expires, it picks a random registered part whose x lies between -200 and 1000 and calls its
 * Play. Play restarts or starts track 0 on each child skeleton and returns the longest duration,
 * which bounds the next wait.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatedMapPart : MonoBehaviour
{
    public Transform t { get; private set; }

    public bool _controlAll;
    public bool _isSmallAnimation;

    SkeletonAnimation[] _anim;

    /// <summary>
    /// _startAnim[i] holds the name captured on Awake for _anim[i], and Play relies on both staying
    /// index-aligned.
    /// </summary>
    List<string> _startAnim = new List<string>();
    static float _timeSinceLastPlay;
    static List<AnimatedMapPart> _allAnimatedParts = new List<AnimatedMapPart>();

    void Awake()
    {
        t = transform;
        _allAnimatedParts.Add( this );
        _anim = GetComponentsInChildren<SkeletonAnimation>();
        foreach( SkeletonAnimation anim in _anim )
        {
            string name = anim.AnimationName;
            _startAnim.Add( name );
        }
    }

    void Update()
    {
        if( _controlAll )
        {
            _timeSinceLastPlay -= Time.deltaTime;

            bool smallAnimation = false;
            float delay = 0.0f;

            if( _timeSinceLastPlay <= 0.0f )
            {
                // try up to 30 times to find a visible part
                int i = 0;
                // Destroyed entries are removed without counting an attempt, so only live parts
                // outside the x window use up the 30 tries.
                while( i < 30 )
                {
                    int randIdx = Random.Range( 0, _allAnimatedParts.Count );
                    if( _allAnimatedParts[randIdx] == null )
                    {
                        _allAnimatedParts.RemoveAt( randIdx );
                        continue;
                    }

                    if( _allAnimatedParts[randIdx].t.position.x > -200.0f &&
                        _allAnimatedParts[randIdx].t.position.x < 1000.0f )
                    {
                        delay = _allAnimatedParts[randIdx].Play();
                        break;
                    }
                    i++;
                }

                // set a random delay until the next play
                float timeTillNextPlay = 0;
                if( smallAnimation )
                {
                    timeTillNextPlay = Random.Range( 2, 3 );
                }
                else
                {
                    // Unity's integer Random.Range excludes the upper bound, so this yields 2 to 6
                    // seconds.
                    timeTillNextPlay = Random.Range( 2, 7 );
                }
                // The wait is never shorter than the played animation plus half a second; e.g. a 4
                // s animation and a roll of 3 give 4.5 s.
                _timeSinceLastPlay = Mathf.Max( delay + 0.5f, timeTillNextPlay );
            }
        }
    }

    public float Play()
    {
        float longestAnimTime = 0.0f;
        for( int i = 0; i < _anim.Length; i++ )
        {
            SkeletonAnimation sk = _anim[i];
            if( sk != null && sk.state != null )
            {
                Spine.TrackEntry track = sk.state.GetCurrent( 0 );

                if( track != null )
                {
                    track.Time = 0.0f;
                    longestAnimTime = Mathf.Max( longestAnimTime, track.animation.duration );
                }
                else
                {
                    if( !string.IsNullOrEmpty( _startAnim[i] ) )
                    {
                        Spine.TrackEntry t = sk.state.AddAnimation( 0, _startAnim[i], false, 0 );
                        longestAnimTime = Mathf.Max( longestAnimTime, t.animation.duration );
                    }
                }
            }
        }
        return longestAnimTime;
    }
}
