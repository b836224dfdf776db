// Stand-in for the Facebook SDK (Facebook.Unity results and AccessToken): the answers FB hands to its callbacks.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
	}

	/// <summary>
	/// Every login here reports cancelled, with no error and no token, while the SDK reports what
	/// actually happened at login.
	/// </summary>
	internal class LoginResult : ILoginResult
	{
		public string Error { get { return null; } }
		public string RawResult { get { return "{\"cancelled\":true}"; } }
		public bool Cancelled { get { return true; } }
		public AccessToken AccessToken { get { return null; } }
	}

	internal class GraphResult : IGraphResult
	{
		private readonly string _error;

		public GraphResult(string error)
		{
			_error = error;
		}

		public string Error { get { return _error; } }
		public string RawResult { get { return "{\"error\":{\"message\":\"" + _error.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}}"; } }
		public bool Cancelled { get { return false; } }
	}

	internal class AppLinkResult : IAppLinkResult
	{
		public string Error { get { return null; } }
		public string RawResult { get { return ""; } }
		public bool Cancelled { get { return false; } }
		public string Url { get { return ""; } }
	}
}
