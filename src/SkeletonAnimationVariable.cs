/*
 * An asset that describes one skeleton animation request: track, animation name, looping, time
 * scale, start time and minimum play time. The constructor gives every field a reference that uses
 * an inline constant. Until a shared variable is assigned, a new asset reads as track 0, an empty
 * name, no loop, a time scale of 1, a start at 0 and no minimum play time.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class SkeletonAnimationVariable : ScriptableObject
{
    public IntReference _trackIndex;
    public StringReference _animationName;
    public BoolReference _loop;
    public FloatReference _timeScale;
    public FloatReference _startTime;
    public FloatReference _minimumPlayTime;

    public SkeletonAnimationVariable()
    {
        _trackIndex = new IntReference()
        {
            _useConstant = true,
            _constantValue = 0
        };
        _animationName = new StringReference()
        {
            _useConstant = true,
            _constantValue = string.Empty
        };
        _loop = new BoolReference()
        {
            _useConstant = true,
            _constantValue = false
        };
        _timeScale = new FloatReference()
        {
            _useConstant = true,
            _constantValue = 1f
        };
        _startTime = new FloatReference()
        {
            _useConstant = true,
            _constantValue = 0f
        };
        _minimumPlayTime = new FloatReference()
        {
            _useConstant = true,
            _constantValue = 0f
        };
    }
}
