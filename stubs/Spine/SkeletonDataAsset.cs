// Stand-in for the Spine runtime (Spine.Unity.SkeletonDataAsset): the asset a SkeletonRenderer takes its skeleton from; no art is shipped.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
	}
}
