/// <summary>
/// Signature for bone-update events, passing the SkeletonRenderer involved.
/// </summary>
public delegate void UpdateBonesDelegate(SkeletonRenderer skeletonRenderer);
