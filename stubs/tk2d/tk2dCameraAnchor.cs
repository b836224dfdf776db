// Stand-in for 2D Toolkit (tk2dCameraAnchor): keeps the camera an object is anchored to.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] private Camera _anchorCamera;

	public Camera AnchorCamera
	{
		get { return _anchorCamera; }
		set { _anchorCamera = value; }
	}
}
