// Stand-in for the Facebook SDK (Facebook.Unity.FB): initializes, but nobody is logged in: a login answers cancelled and every Graph call answers with an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public static class FB
	{
		private static bool _isInitialized;

		public static bool IsInitialized
		{
			get { return _isInitialized; }
		}

		/// <summary>Never logged in: there is no Facebook account behind the stand-in.</summary>
		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			_isInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		/// <summary>The login dialog is answered as closed by the user: a cancelled result with no access token.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
				callback(new LoginResult());
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>Graph calls need a logged-in user, so the callback gets an error result.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null)
				callback(new GraphResult("Graph API call '" + query + "' refused: not logged in to Facebook"));
		}

		/// <summary>Nothing to report the activation to.</summary>
		public static void ActivateApp()
		{
		}

		/// <summary>The app was not opened from a link: the result has no URL and no raw data.</summary>
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			if (callback != null)
				callback(new AppLinkResult());
		}
	}
}
