// Stand-in for JsonFx (JsonFx.Json.JsonWriter): writes objects as compact JSON, handing the work on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		public static string Serialize(object data)
		{
			return JsonConvert.SerializeObject(data, JsonFxSettings.Settings);
		}
	}
}
