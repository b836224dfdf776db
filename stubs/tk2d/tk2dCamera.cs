// Stand-in for 2D Toolkit (tk2dCamera): a camera with a native resolution, fitting the screen by height; its Unity camera shows the screen extents, one world unit a native pixel.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;

	/// <summary>The native screen, origin at the lower left, in world units.</summary>
	public Rect NativeScreenExtents
	{
		get { return new Rect(0f, 0f, nativeResolutionWidth, nativeResolutionHeight); }
	}

	/// <summary>
	/// The physical screen in world units: scaled so that its height fits the native height, and
	/// centred on the native screen, so a wider screen reaches past both native sides.
	/// </summary>
	public Rect ScreenExtents
	{
		get
		{
			float scale = Screen.height > 0 ? (float)nativeResolutionHeight / Screen.height : 1f;
			float width = Screen.width * scale;
			return new Rect((nativeResolutionWidth - width) * 0.5f, 0f, width, nativeResolutionHeight);
		}
	}

	void Awake()
	{
		Fit();
	}

	void LateUpdate()
	{
		Fit();
	}

	/// <summary>
	/// Makes the Unity camera orthographic over the screen extents, as tk2d's projection does, so
	/// that its screen and world conversions agree with the native layout.
	/// </summary>
	void Fit()
	{
		Camera unityCamera = GetComponent<Camera>();
		if (unityCamera == null)
			return;
		Rect extents = ScreenExtents;
		unityCamera.orthographic = true;
		unityCamera.orthographicSize = nativeResolutionHeight * 0.5f;
		transform.position = new Vector3(extents.center.x, extents.center.y, transform.position.z);
	}
}
