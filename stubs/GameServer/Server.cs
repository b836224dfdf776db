// Stand-in for the game's server: answers the game's requests on 127.0.0.1 at a free port, keeps the saves it is sent and serves the tuning the project ships (it accepts each set of save changes sent to /verify without replaying it on the save), speaking the game's protocol through the game's own message classes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using JsonFx.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server : IDisposable
	{
		private sealed class StoredSave
		{
			public string Guid;
			public string DeviceId;
			public string Checksum;
			public string Json;
			public int Version;
		}

		/// <summary>Spins dealt per request: more than the game keeps in reserve before asking again.</summary>
		private const int SpinsPerRequest = 200;

		private readonly string _dataFolder;
		private readonly string _deviceId;
		private readonly object _lock = new object();
		private readonly Dictionary<string, StoredSave> _saves = new Dictionary<string, StoredSave>();
		private readonly Dictionary<string, string> _guidByDevice = new Dictionary<string, string>();
		private readonly Dictionary<string, string> _guidBySnId = new Dictionary<string, string>();
		private HttpListener _listener;
		private Thread _thread;

		/// <summary>
		/// dataFolder holds the data the project ships for the server (tuning.json, the plainest
		/// tuning). deviceId is the device the server stands in for: a save names no device, so
		/// its reply names this one unless the save carries a "deviceId" of its own.
		/// </summary>
		public Server(string dataFolder, string deviceId)
		{
			_dataFolder = dataFolder;
			_deviceId = deviceId;
		}

		public int Port { get; private set; }

		/// <summary>The server's address without a trailing slash, e.g. http://127.0.0.1:50123.</summary>
		public string Url
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		/// <summary>Starts listening on 127.0.0.1 at a free port.</summary>
		public void Start()
		{
			if (_listener != null)
				return;
			Spins.Attach();
			for (int attempt = 0; ; attempt++)
			{
				int port = FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (attempt >= 10)
						throw;
					continue;
				}
				_listener = listener;
				Port = port;
				break;
			}
			HttpListener started = _listener;
			_thread = new Thread(() => Listen(started)) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
		}

		public void Stop()
		{
			HttpListener listener = _listener;
			_listener = null;
			if (listener == null)
				return;
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>The save last stored for a guid (its JSON), or null.</summary>
		public string GetSaveJson(string guid)
		{
			lock (_lock)
			{
				StoredSave save;
				return guid != null && _saves.TryGetValue(guid, out save) ? save.Json : null;
			}
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private void Listen(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					// a request that the server's own stop cut off is not a failure
					if (listener.IsListening)
						Console.Error.WriteLine("GameServer: " + context.Request.Url.AbsolutePath + " failed: " + e);
					try
					{
						Reply(context, 500, e.Message);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string path = NormalizePath(request.Url.AbsolutePath);
			NameValueCollection query = request.QueryString;
			NameValueCollection form = IsForm(request) ? HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)) : new NameValueCollection();

			byte[] image = path.StartsWith("/images/") ? Image(path) : null;
			if (image != null)
			{
				Reply(context, 200, image);
				return;
			}
			string answer;
			lock (_lock)
			{
				answer = Answer(path, body, form, query);
			}
			if (answer == null)
				Reply(context, 404, "not found: " + path);
			else
				Reply(context, 200, answer);
		}

		/// <summary>The request path, lower case, with repeated and trailing slashes removed.</summary>
		private static string NormalizePath(string absolutePath)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in absolutePath)
			{
				if (c == '/' && sb.Length > 0 && sb[sb.Length - 1] == '/')
					continue;
				sb.Append(char.ToLowerInvariant(c));
			}
			string path = sb.ToString().TrimEnd('/');
			return path.Length == 0 ? "/" : path;
		}

		private static bool IsForm(HttpListenerRequest request)
		{
			return request.ContentType != null && request.ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
		}

		private static void Reply(HttpListenerContext context, int status, string text)
		{
			Reply(context, status, Encoding.UTF8.GetBytes(text ?? ""));
		}

		private static void Reply(HttpListenerContext context, int status, byte[] bytes)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>The answer to a request, or null for a path the server does not know.</summary>
		private string Answer(string path, byte[] body, NameValueCollection form, NameValueCollection query)
		{
			if (path.StartsWith("/versions/"))
				return ServerDataText("versions/" + Path.GetFileNameWithoutExtension(path));
			if (path.StartsWith("/packages/") || path.StartsWith("/promos-2/"))
				return Package(path);
			if (path.StartsWith("/leaderboard/"))
				return Leaderboard(path.Substring("/leaderboard".Length), form, query);
			switch (path)
			{
				case "/time":
					return ((long)(DateTime.UtcNow.AddHours(_hourOffset) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
				case "/saves/put2":
					return Save(body);
				case "/saves/addsnid":
					return RegisterSocialNetworkId(form);
				case "/gifts/claimgift":
					return ClaimGift(form);
				case "/devicenotification/register":
					return GuidReply(form["guid"], false, form["deviceId"], form["snId"], 0);
				case "/winnotification/winnotifs":
					return GuidReply(form["guid"], false, form["deviceId"], "[]", 0);
				case "/link-api/claim":
					return GuidReply(string.Empty, false, form["deviceId"], "This link is not known.", 0);
				case "/friend/invitecount":
					return FriendCount(form);
				case "/rv/a2":
				case "/rv/asub2":
					return ReceiptVerification(form);
				case "/verify":
					return Verify(body);
				case "/logs/postlog2":
				case "/tuning/registerguid":
				case "/tuning/changevariant":
				case "/friend/savefriendinvites":
				case "/utd/user":
				case "/utd/events":
					return "0";
				case "/personalpromo/adddatehouroffset":
					return HourOffset(query);
			}
			return null;
		}

		/// <summary>
		/// A save (put2): 1 byte app version, the 12-character checksum of the JSON, the flags
		/// (tuning, promos, piggy bank, first save, tournaments, gifts), the theme-spins block (a
		/// flag, then its length and id when set), the quests flag, then the save JSON. The save is
		/// kept under its guid (a new guid for a save without one) and the reply carries what the
		/// flags asked for, encrypted as the game reads it (checksum + JSON).
		/// </summary>
		private string Save(byte[] body)
		{
			if (body.Length < 22)
				return "-3";
			string checksum = Encoding.UTF8.GetString(body, 1, ValidatingMessage.CONST_CHECKSUM_LENGTH);
			int idx = 13;
			bool wantTuning = body[idx++] != 0;
			bool wantPromos = body[idx++] != 0;
			bool wantPiggyBank = body[idx++] != 0;
			bool firstSave = body[idx++] != 0;
			bool wantTournaments = body[idx++] != 0;
			bool wantGifts = body[idx++] != 0;
			string spinsTheme = null;
			if (body[idx++] != 0)
			{
				spinsTheme = Encoding.ASCII.GetString(body, idx + 1, body[idx]);
				idx += 1 + body[idx];
			}
			bool wantQuests = body[idx++] != 0;
			int end = body.Length;
			while (end > idx && body[end - 1] == 0)
				end--;
			if (end <= idx)
				return "-3";
			string json = Encoding.UTF8.GetString(body, idx, end - idx);

			JObject save;
			try
			{
				save = JObject.Parse(json);
			}
			catch (Exception)
			{
				return "-3";
			}
			string deviceId = (string)save["deviceId"] ?? _deviceId;
			string guid = (string)save["guid"];
			int version = save["versionNumber"] != null ? (int)save["versionNumber"] : 0;

			SaveResponse response = new SaveResponse();
			response.deviceId = deviceId;

			if (checksum != json.GetValidatingMessageHash())
			{
				response.saveVersion = -1;
				return Encrypt(response);
			}

			string knownGuid;
			if (string.IsNullOrEmpty(guid) && firstSave && _guidByDevice.TryGetValue(deviceId, out knownGuid) && _saves.ContainsKey(knownGuid))
			{
				StoredSave existing = _saves[knownGuid];
				response.saveVersion = existing.Version;
				response.gr = NewGuidResponse(knownGuid, true, deviceId, existing.Checksum + existing.Json, 0);
			}
			else
			{
				if (string.IsNullOrEmpty(guid))
				{
					guid = System.Guid.NewGuid().ToString("N");
					response.gr = NewGuidResponse(guid, false, deviceId, null, 0);
				}
				StoredSave stored;
				if (_saves.TryGetValue(guid, out stored) && version + 1 < stored.Version)
				{
					response.saveVersion = -2;
					if (firstSave)
						response.gr = NewGuidResponse(guid, true, deviceId, stored.Checksum + stored.Json, 0);
				}
				else
				{
					stored = new StoredSave { Guid = guid, DeviceId = deviceId, Checksum = checksum, Json = json, Version = version + 1 };
					_saves[guid] = stored;
					_guidByDevice[deviceId] = guid;
					response.saveVersion = stored.Version;
					StoreSaves();
				}
			}

			if (wantTuning)
				response.t = Tuning();
			if (wantPromos)
				response.p = Promos();
			if (wantPiggyBank)
				response.b = PiggyBank(save);
			if (wantTournaments)
				response.tl = TournamentList(guid, 0);
			if (wantGifts)
				response.gi = GiftList(guid);
			if (wantQuests)
				response.ql = ShippedText("quests");
			if (spinsTheme != null)
			{
				// dealt on the game's frame loop: the other requests go on meanwhile
				Monitor.Exit(_lock);
				try
				{
					response.s = Spins.Deal(spinsTheme, SpinsPerRequest);
				}
				finally
				{
					Monitor.Enter(_lock);
				}
			}
			return Encrypt(response);
		}

		/// <summary>A reply as DecryptMessageV2 reads it: the JSON's checksum, then the JSON, encrypted.</summary>
		private static string Encrypt(SaveResponse response)
		{
			string json = JsonWriter.Serialize(response);
			return SimpleEncryption.Encrypt(json.GetValidatingMessageHash() + json);
		}

		private TuningData Tuning()
		{
			string json = ShippedText("tuning");
			return json == null ? null : JsonReader.Deserialize<TuningData>(json);
		}

		/// <summary>A data file the project ships for the server (name.json or name.txt), or null.</summary>
		private string ShippedText(string name)
		{
			foreach (string extension in new[] { ".json", ".txt" })
			{
				string file = Path.Combine(_dataFolder, name + extension);
				if (File.Exists(file))
					return File.ReadAllText(file);
			}
			return null;
		}

		/// <summary>
		/// A data file of the server's own (promos, tournaments, gifts...), shipped in the Server
		/// folder beside the game's Resources (name.json or name.txt), or null.
		/// </summary>
		private string ServerDataText(string name)
		{
			foreach (string extension in new[] { ".json", ".txt" })
			{
				string file = Path.Combine(Path.GetDirectoryName(_dataFolder), "Server", name + extension);
				if (File.Exists(file))
					return File.ReadAllText(file);
			}
			return null;
		}

		private static GuidResponse NewGuidResponse(string guid, bool hasData, string deviceId, string pdJson, int rid)
		{
			GuidResponse response = new GuidResponse();
			response.guid = guid;
			response.hasData = hasData;
			response.deviceId = deviceId;
			response.pdJson = pdJson;
			response.date = DateTime.UtcNow;
			response.rid = rid;
			response.SetHash();
			return response;
		}

		private static string GuidReply(string guid, bool hasData, string deviceId, string pdJson, int rid)
		{
			return JsonWriter.Serialize(NewGuidResponse(guid ?? string.Empty, hasData, deviceId, pdJson, rid));
		}

		/// <summary>
		/// Joins a social network id to the player's guid; an id already joined to another guid
		/// gives that guid back with its save.
		/// </summary>
		private string RegisterSocialNetworkId(NameValueCollection form)
		{
			string snId = form["snId"];
			string guid = form["guid"];
			string deviceId = form["deviceId"];
			string known;
			if (!string.IsNullOrEmpty(snId) && _guidBySnId.TryGetValue(snId, out known) && known != guid && _saves.ContainsKey(known))
			{
				StoredSave existing = _saves[known];
				return GuidReply(known, true, deviceId, existing.Checksum + existing.Json, 0);
			}
			if (!string.IsNullOrEmpty(snId))
				_guidBySnId[snId] = guid;
			StoreSaves();
			return GuidReply(guid, false, deviceId, null, 0);
		}

		private static string FriendCount(NameValueCollection form)
		{
			FriendCount count = new FriendCount();
			count.cnt = 0;
			count.deviceId = form["deviceId"];
			count.SetHash();
			return JsonWriter.Serialize(count);
		}

		/// <summary>A billing stand-in verifies no receipt: every one is answered not valid.</summary>
		private static string ReceiptVerification(NameValueCollection form)
		{
			ReceiptVerificationResponse response = new ReceiptVerificationResponse();
			response.guid = form["guid"];
			response.deviceId = form["deviceId"];
			response.receiptId = form["giftGuid"];
			response.valid = false;
			response.rid = Int(form["rid"]);
			response.SetHash();
			return JsonWriter.Serialize(response);
		}

		/// <summary>Accepts a set of save changes unchecked: the reply confirms the last change id it was sent.</summary>
		private string Verify(byte[] body)
		{
			PersistedDataChangeSet changes = EncryptedMessage.DecryptMessage<PersistedDataChangeSet>(Encoding.UTF8.GetString(body));
			if (changes == null)
				return string.Empty;
			PersistedDataVerifyResponse response = new PersistedDataVerifyResponse();
			response._guid = changes._guid;
			response._deviceId = changes._deviceId;
			response._changeId = Math.Max(changes._minChangeId, changes._maxChangeId);
			response._result = 0;
			response.rid = changes.rid;
			response.SetHash();
			return JsonWriter.Serialize(response);
		}

		private static int Int(string value)
		{
			int result;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		private static double Double(string value)
		{
			double result;
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0d;
		}
	}
}
