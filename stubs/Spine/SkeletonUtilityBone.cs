// Stand-in for the Spine runtime (SkeletonUtilityBone): a transform following one bone of a parent skeleton.
using UnityEngine;

public class SkeletonUtilityBone : MonoBehaviour
{
	[System.NonSerialized] public bool valid;

	/// <summary>Looks the skeleton up again: valid when a SkeletonRenderer with a skeleton is above.</summary>
	public void Reset()
	{
		SkeletonRenderer renderer = GetComponentInParent<SkeletonRenderer>();
		valid = renderer != null && renderer.skeleton != null;
	}
}
