/*
 * Spine animation contract exposing the skeleton, three bone-update events and a LateUpdate entry
 * point.
 */
using Spine;
public interface ISkeletonAnimation
{
    Skeleton Skeleton { get; }
    event UpdateBonesDelegate UpdateLocal;
    event UpdateBonesDelegate UpdateWorld;
    event UpdateBonesDelegate UpdateComplete;

    void LateUpdate();
}
