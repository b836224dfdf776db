// Stand-in for Odin Inspector (Sirenix.OdinInspector.ReadOnlyAttribute): inspector-only marker, no effect at run time.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class ReadOnlyAttribute : Attribute
	{
	}
}
