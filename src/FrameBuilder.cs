/*
 * Removes its own component as soon as Unity wakes it, and leaves the GameObject in place.
 */
using System;
using UnityEngine;

public class FrameBuilder : MonoBehaviour
{
    private void Awake()
    {
		UnityEngine.Object.Destroy(this);
	}
}
