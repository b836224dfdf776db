/*
 * Component-wise helpers for Unity's Vector2 and Vector3. They cover per-axis multiplication,
 * conversion between 2D and 3D (dropping or supplying z), tests for any zero or infinite
 * component, copies with one axis replaced, and Map, which applies a function to the vector
 * inline.
 */
using System;
using UnityEngine;

public static class VectorExtensions
{
	public static Vector2 Multiply(this Vector2 v1, Vector2 v2)
	{
		// Multiplication is per axis, not a dot or cross product: (2,3) with (4,5) gives (8,15).
		return new Vector2(v1.x * v2.x, v1.y * v2.y);
	}
	public static Vector3 Multiply(this Vector3 v1, Vector3 v2)
	{
		return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
	}

	public static Vector3 ToVector3(this Vector2 v, float z = 0f)
	{
		return new Vector3(v.x, v.y, z);
	}
	public static Vector2 ToVector2(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static bool HasZero(this Vector2 v)
	{
		// The comparison is exact, so a tiny value such as 1e-7 counts as nonzero.
		return v.x == 0f || v.y == 0f;
	}
	public static bool HasZero(this Vector3 v)
	{
		return v.x == 0f || v.y == 0f || v.z == 0f;
	}

	public static bool HasInf(this Vector2 v)
	{
		// NaN is not infinity, so NaN components give false here.
		return float.IsInfinity(v.x) || float.IsInfinity(v.y);
	}
	public static bool HasInf(this Vector3 v)
	{
		return float.IsInfinity(v.x) || float.IsInfinity(v.y) || float.IsInfinity(v.z);
	}

	public static Vector3 SetX(this Vector3 v, float x)
	{
		return new Vector3(x, v.y, v.z);
	}
	public static Vector3 SetY(this Vector3 v, float y)
	{
		return new Vector3(v.x, y, v.z);
	}
	public static Vector3 SetZ(this Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}
	public static Vector3 Map(this Vector3 v, Func<Vector3, Vector3> f)
	{
		return f(v);
	}
	public static Vector2 SetX(this Vector2 v, float x)
	{
		return new Vector2(x, v.y);
	}
	public static Vector2 SetY(this Vector2 v, float y)
	{
		return new Vector2(v.x, y);
	}
	public static Vector2 Map(this Vector2 v, Func<Vector2, Vector2> f)
	{
		return f(v);
	}
}
