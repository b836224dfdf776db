using UnityEngine;

/// <summary>
/// The cameras of a 3D bonus scene: below, middle and above the 2D layers, plus the orthographic
/// camera the 3D board is seen through.
/// </summary>
public class Camera3DController : MonoBehaviour
{
	public static Camera3DController instance;

	public Camera _3DSceneBelow;
	public Camera _3DSceneMid;
	public Camera _3DSceneAbove;
	public Camera _3DSceneOrthographic;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
