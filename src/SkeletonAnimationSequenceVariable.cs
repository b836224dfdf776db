/*
 * An asset that lists SkeletonAnimationVariable steps; the list starts as an empty array rather
 * than null.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class SkeletonAnimationSequenceVariable : ScriptableObject
{
    public SkeletonAnimationVariable[] _skeletonAnimations = new SkeletonAnimationVariable[0];
}
