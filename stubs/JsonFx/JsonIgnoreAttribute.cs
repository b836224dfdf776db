// Stand-in for JsonFx (JsonFx.Json.JsonIgnoreAttribute): the marked field or property is left out of the JSON.
using System;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}
}
