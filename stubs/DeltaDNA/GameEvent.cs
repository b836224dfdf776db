// Stand-in for the deltaDNA SDK (DeltaDNA.GameEvent): a named event and its parameters.
using System.Collections.Generic;
using System.Text;

namespace DeltaDNA
{
	public class GameEvent
	{
		private readonly string _name;
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public GameEvent(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}

		public IDictionary<string, object> Parameters
		{
			get { return _parameters; }
		}

		/// <summary>Sets the parameter (a later value for the same key replaces the earlier one).</summary>
		public GameEvent AddParam(string key, object value)
		{
			_parameters[key] = value;
			return this;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(_name);
			foreach (KeyValuePair<string, object> pair in _parameters)
				sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
			return sb.ToString();
		}
	}
}
