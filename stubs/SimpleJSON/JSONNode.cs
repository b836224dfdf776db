// Stand-in for SimpleJSON (JSONNode, JSONArray): a parsed JSON tree read through indexers, handing the parsing on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public class JSONNode
	{
		protected readonly JToken _token;

		internal JSONNode(JToken token)
		{
			_token = token;
		}

		internal static JSONNode Wrap(JToken token)
		{
			if (token == null)
				return null;
			if (token.Type == JTokenType.Array)
				return new JSONArray((JArray)token);
			return new JSONNode(token);
		}

		/// <summary>Returns null when the text is empty or not JSON.</summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrEmpty(aJSON))
				return null;
			try
			{
				return Wrap(JToken.Parse(aJSON));
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		/// <summary>The member with this key of an object node, or null.</summary>
		public JSONNode this[string aKey]
		{
			get
			{
				JObject obj = _token as JObject;
				return obj == null ? null : Wrap(obj[aKey]);
			}
		}

		/// <summary>The item at this index of an array node, or null.</summary>
		public JSONNode this[int aIndex]
		{
			get
			{
				JArray array = _token as JArray;
				return array == null || aIndex < 0 || aIndex >= array.Count ? null : Wrap(array[aIndex]);
			}
		}

		/// <summary>The number of members of an object or items of an array; 0 for a plain value.</summary>
		public int Count
		{
			get { return _token is JContainer ? ((JContainer)_token).Count : 0; }
		}

		/// <summary>A plain value as text; objects and arrays give an empty string.</summary>
		public string Value
		{
			get
			{
				JValue value = _token as JValue;
				return value == null || value.Value == null ? "" : value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		public override string ToString()
		{
			return _token.ToString(Newtonsoft.Json.Formatting.None);
		}
	}

	public class JSONArray : JSONNode
	{
		internal JSONArray(JArray array) : base(array)
		{
		}
	}
}
