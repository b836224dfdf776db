// Stand-in for JsonFx (JsonFx.Json.JsonNameAttribute): the name a field or property has in the JSON.
using System;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum | AttributeTargets.Class, AllowMultiple = false)]
	public sealed class JsonNameAttribute : Attribute
	{
		private readonly string _name;

		public JsonNameAttribute(string jsonName)
		{
			_name = jsonName;
		}

		public string Name
		{
			get { return _name; }
		}
	}
}
