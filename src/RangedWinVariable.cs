/*
 * An asset that groups the tuning for one win tier: range, count-up time, animation timings and
 * two sound clips, each inline or shared.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class RangedWinVariable : ScriptableObject
{
    public FloatReference _range;
    public FloatReference _countUpTime;
    public FloatArrayReference _animationTimings;
    public FCSoundClipReference _clip;
    public FCSoundClipReference _hitClip;
}
