// Stand-in for JsonFx (JsonFx.Json): the Newtonsoft.Json settings that make it read and write JSON the way JsonFx does.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	internal static class JsonFxSettings
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new JsonFxContractResolver(),
			Converters = new List<JsonConverter> { new StringEnumConverter(), new UntypedValueConverter() },
			Formatting = Formatting.None,
			DateParseHandling = DateParseHandling.None,
		};

		/// <summary>
		/// Members as JsonFx picks them: public instance properties that can be read and written
		/// (indexers left out), then public instance fields; JsonIgnore leaves a member out and
		/// JsonName renames it.
		/// </summary>
		private class JsonFxContractResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
						members.Add(property);
				}
				foreach (FieldInfo field in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
					members.Add(field);
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Ignored = member.IsDefined(typeof(JsonIgnoreAttribute), true);
				JsonNameAttribute name = (JsonNameAttribute)Attribute.GetCustomAttribute(member, typeof(JsonNameAttribute), true);
				if (name != null && !string.IsNullOrEmpty(name.Name))
					property.PropertyName = name.Name;
				if (member is PropertyInfo)
				{
					property.Readable = true;
					property.Writable = true;
				}
				return property;
			}
		}

		/// <summary>
		/// Values read into a member typed object come out as JsonFx gives them: objects as
		/// Dictionary&lt;string, object&gt;, arrays as object[], whole numbers as int (long when
		/// too big), other numbers as double.
		/// </summary>
		private class UntypedValueConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return ToPlain(JToken.ReadFrom(reader));
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		internal static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
						dict[property.Name] = ToPlain(property.Value);
					return dict;
				case JTokenType.Array:
					JArray array = (JArray)token;
					object[] items = new object[array.Count];
					for (int i = 0; i < items.Length; i++)
						items[i] = ToPlain(array[i]);
					return items;
				case JTokenType.Integer:
					object number = ((JValue)token).Value;
					if (number is long && (long)number >= int.MinValue && (long)number <= int.MaxValue)
						return (int)(long)number;
					return number;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
