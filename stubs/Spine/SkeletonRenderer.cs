// Stand-in for the Spine runtime (SkeletonRenderer): the component holding a skeleton, its skin and mask settings; nothing is drawn.
using Spine;
using Spine.Unity;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;
	public string initialSkinName;
	public bool useMaskMaterial;

	/// <summary>
	/// The mask component the materials take their mask id from (a component of the game, set on
	/// the object); typed dynamic so that it hands back whatever was set.
	/// </summary>
	public dynamic maskProvider;

	[System.NonSerialized] public Skeleton skeleton;

	public virtual void Awake()
	{
		Reset();
	}

	/// <summary>Builds a fresh skeleton wearing initialSkinName.</summary>
	public virtual void Reset()
	{
		skeleton = new Skeleton();
		if (!string.IsNullOrEmpty(initialSkinName))
			skeleton.SetSkin(initialSkinName);
	}

	/// <summary>Passes the mask provider's id to the mask materials; nothing is drawn, so there is nothing to pass it to.</summary>
	public void SetMaskId()
	{
	}
}
