// Stand-in for the game's server: the saves it keeps, in a folder that outlives a run when a setting names one, and the server clock's hour offset.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace GameServer
{
	public sealed partial class Server
	{
		private sealed class StoredSaves
		{
			public Dictionary<string, StoredSave> Saves;
			public Dictionary<string, string> GuidByDevice;
			public Dictionary<string, string> GuidBySnId;
		}

		private const string SavesFile = "saves.json";

		private string _savesFolder;
		private double _hourOffset;

		/// <summary>
		/// The folder the saves are kept in (null: in memory only, for this run); setting it reads
		/// the saves a run before kept there, so a second start finds them.
		/// </summary>
		public string SavesFolder
		{
			get { return _savesFolder; }
			set
			{
				_savesFolder = value;
				string file = value == null ? null : Path.Combine(value, SavesFile);
				if (file == null || !File.Exists(file))
					return;
				StoredSaves stored = JsonConvert.DeserializeObject<StoredSaves>(File.ReadAllText(file));
				lock (_lock)
				{
					Copy(stored.Saves, _saves);
					Copy(stored.GuidByDevice, _guidByDevice);
					Copy(stored.GuidBySnId, _guidBySnId);
				}
			}
		}

		private static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
		{
			foreach (KeyValuePair<string, T> pair in from)
				to[pair.Key] = pair.Value;
		}

		private void StoreSaves()
		{
			if (_savesFolder == null)
				return;
			Directory.CreateDirectory(_savesFolder);
			StoredSaves stored = new StoredSaves { Saves = _saves, GuidByDevice = _guidByDevice, GuidBySnId = _guidBySnId };
			File.WriteAllText(Path.Combine(_savesFolder, SavesFile), JsonConvert.SerializeObject(stored));
		}

		/// <summary>
		/// The server clock's offset in hours (its time and gifts): "hours" adds to it, "reset" clears it; the answer is
		/// the running total.
		/// </summary>
		private string HourOffset(NameValueCollection query)
		{
			if (query["reset"] != null)
				_hourOffset = 0d;
			else
				_hourOffset += Double(query["hours"]);
			return _hourOffset.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
