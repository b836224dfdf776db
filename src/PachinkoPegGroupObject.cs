/*
 * Base for peg-group items; it caches its own Transform in _t during Awake.
 */
using UnityEngine;

public class PachinkoPegGroupObject : MonoBehaviour
{
	public Transform _t;

	/// <summary>
	/// Subclasses that override Awake must call the base, or _t stays unset.
	/// </summary>
	public virtual void Awake() {
		_t = transform;
	}
}
