/*
 * Empty Unity PropertyAttribute whose only role is to mark fields for a matching property drawer.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute() { }
}
