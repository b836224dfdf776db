// Stand-in for the game's server: the theme and promo packages and the pictures it hosts, shipped under Assets/Server (packages/..., promos-2/..., images/...).
using System.IO;

namespace GameServer
{
	public sealed partial class Server
	{
		/// <summary>A package the server hosts (its file under the Server folder, by its request path), or null.</summary>
		private string Package(string path)
		{
			string file = Hosted(path);
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		/// <summary>A picture the server hosts (images/..., blank art), or null.</summary>
		private byte[] Image(string path)
		{
			string file = Hosted(path);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		private string Hosted(string path)
		{
			return Path.Combine(Path.GetDirectoryName(_dataFolder), "Server", path.TrimStart('/'));
		}
	}
}
