using UnityEngine;

/// <summary>
/// The respins UI of the machine; _jackpotRoot is where jackpot banners are placed.
/// </summary>
public class RespinsUi : MonoBehaviour
{
	public static Transform _jackpotRoot;

	public Transform _jackpotRootTransform;

	void Awake()
	{
		_jackpotRoot = _jackpotRootTransform != null ? _jackpotRootTransform : transform;
	}

	void OnDestroy()
	{
		if (_jackpotRoot == (_jackpotRootTransform != null ? _jackpotRootTransform : transform))
		{
			_jackpotRoot = null;
		}
	}
}
