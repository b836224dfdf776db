// Stand-in for Odin Serializer (Sirenix.Serialization.OdinSerializeAttribute): editor serialisation marker, no effect at run time.
using System;

namespace Sirenix.Serialization
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class OdinSerializeAttribute : Attribute
	{
	}
}
