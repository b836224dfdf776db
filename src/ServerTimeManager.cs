using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The server's clock, kept as an offset from the device clock. The offset is asked from the game
/// server when the manager is made and whenever a caller asks for a refresh; until the first answer
/// the device clock stands in and _hasServerTime stays false.
/// </summary>
public class ServerTimeManager
{
	public const float RETRY_SECONDS = 10f;

	/// <summary>
	/// Answers with the server's current UTC time in whole seconds since 1970-01-01, as text.
	/// </summary>
	public static string SERVER_TIME_URL { get { return RemoteSaves.SAVE_HOST + "/time"; } }

	public static ServerTimeManager instance;

	public bool _hasServerTime;

	private TimeSpan _offset = TimeSpan.Zero;
	private bool _fetching;
	private event Action _onSetServerTime;

	public ServerTimeManager()
	{
		instance = this;
		FetchServerTime();
	}

	/// <param name="logIfNotSet">Logs a warning when the server time is not known yet, for
	/// callers that stamp the time into saved data.</param>
	public DateTime GetServerTimeUtcNow(bool logIfNotSet = false)
	{
		if (logIfNotSet && !_hasServerTime)
		{
			FC.Debug.LogWarning("ServerTimeManager: server time not set yet, using the device clock.");
		}
		return DateTime.UtcNow + _offset;
	}

	public DateTime GetServerTimeLocal(bool logIfNotSet = false)
	{
		return GetServerTimeUtcNow(logIfNotSet).ToLocalTime();
	}

	public void SetServerTime(DateTime serverUtcNow)
	{
		_offset = serverUtcNow - DateTime.UtcNow;
		_hasServerTime = true;
		if (_onSetServerTime != null)
		{
			_onSetServerTime();
		}
	}

	/// <summary>
	/// The callback runs every time the server time is set; refetch asks the server again now.
	/// </summary>
	public void AddOnSetServerTimeCb(Action cb, bool refetch)
	{
		_onSetServerTime -= cb;
		_onSetServerTime += cb;
		if (refetch)
		{
			FetchServerTime();
		}
	}

	private void FetchServerTime()
	{
		if (_fetching || Brain.instance == null)
		{
			return;
		}
		_fetching = true;
		Brain.instance.StartCoroutine(FetchServerTimeCor());
	}

	private IEnumerator FetchServerTimeCor()
	{
		while (true)
		{
			WWW request = new WWW(SERVER_TIME_URL);
			yield return request;

			long seconds;
			if (string.IsNullOrEmpty(request.error) && long.TryParse(request.text, out seconds))
			{
				_fetching = false;
				SetServerTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds));
				yield break;
			}

			FC.Debug.Log("ServerTimeManager: could not get the server time: " + (request.error ?? request.text));
			yield return new WaitForSeconds(RETRY_SECONDS);
		}
	}
}
