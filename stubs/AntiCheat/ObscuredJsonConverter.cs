// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): writes and reads the obscured numbers as plain JSON values.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public class ObscuredJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObscuredInt) || objectType == typeof(ObscuredLong) || objectType == typeof(ObscuredULong)
				|| objectType == typeof(ObscuredFloat) || objectType == typeof(ObscuredDouble);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is ObscuredInt) writer.WriteValue((int)(ObscuredInt)value);
			else if (value is ObscuredLong) writer.WriteValue((long)(ObscuredLong)value);
			else if (value is ObscuredULong) writer.WriteValue((ulong)(ObscuredULong)value);
			else if (value is ObscuredFloat) writer.WriteValue((float)(ObscuredFloat)value);
			else if (value is ObscuredDouble) writer.WriteValue((double)(ObscuredDouble)value);
			else writer.WriteNull();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
			if (reader.TokenType == JsonToken.Null)
				return objectType == type ? Activator.CreateInstance(type) : null;
			if (type == typeof(ObscuredInt)) return (ObscuredInt)serializer.Deserialize<int>(reader);
			if (type == typeof(ObscuredLong)) return (ObscuredLong)serializer.Deserialize<long>(reader);
			if (type == typeof(ObscuredULong)) return (ObscuredULong)serializer.Deserialize<ulong>(reader);
			if (type == typeof(ObscuredFloat)) return (ObscuredFloat)serializer.Deserialize<float>(reader);
			return (ObscuredDouble)serializer.Deserialize<double>(reader);
		}
	}
}
