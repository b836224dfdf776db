using System;
using UnityEngine;

/// <summary>
/// An effect shown on a reel during one block of its spin, for _duration seconds (0 means until
/// the reel stops).
/// </summary>
[Serializable]
public class ReelSpinVFXConfiguration
{
	public GameObject _prefab;
	public float _duration;
}
