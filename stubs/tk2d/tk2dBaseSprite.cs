// Stand-in for 2D Toolkit (tk2dBaseSprite): the sprite base keeping colour and scale; no sprite art, so its mesh is empty.
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft, LowerCenter, LowerRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		UpperLeft, UpperCenter, UpperRight,
	}

	[SerializeField] protected Color _color = Color.white;
	[SerializeField] protected Vector3 _scale = Vector3.one;

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	/// <summary>The local bounds of the sprite's mesh, scaled; the blank placeholder sprite has no size.</summary>
	public virtual Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, Vector3.zero);
	}
}
