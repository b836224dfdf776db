using System.Collections;
using UnityEngine;

/// <summary>
/// A web request with a time-out and retries, run as a coroutine (yield return
/// StartCoroutine(www.Post(result, ...))). The result says what happened: error is set on a
/// failure or time-out, otherwise text holds the answer and www the finished request.
/// </summary>
public class FCWWW
{
    public class FCWWWResult
    {
        public WWW www;
        public string error;
        public string text;
    }

    const float DEFAULT_TIMEOUT = 30f;
    const float RETRY_WAIT = 1f;

    /// <summary>
    /// Sends form fields, or raw bytes, to url (neither: a plain GET). A request that takes more
    /// than timeout seconds is dropped as failed. A failed request is sent again until
    /// retryDuration seconds have passed since the first (0: one try only).
    /// </summary>
    public IEnumerator Post(FCWWWResult result, string url, WWWForm form, byte[] bytes = null, float timeout = DEFAULT_TIMEOUT, float retryDuration = 0f)
    {
        float start = Time.realtimeSinceStartup;
        while (true)
        {
            WWW www;
            if (bytes != null)
            {
                www = new WWW(url, bytes);
            }
            else if (form != null)
            {
                www = new WWW(url, form);
            }
            else
            {
                www = new WWW(url);
            }

            float sent = Time.realtimeSinceStartup;
            bool timedOut = false;
            while (!www.isDone)
            {
                if (timeout > 0f && Time.realtimeSinceStartup - sent > timeout)
                {
                    timedOut = true;
                    break;
                }
                yield return null;
            }

            result.www = www;
            if (timedOut)
            {
                result.error = "timeout after " + timeout + "s: " + url;
                result.text = null;
                www.Dispose();
            }
            else
            {
                result.error = string.IsNullOrEmpty(www.error) ? null : www.error;
                result.text = result.error == null ? www.text : null;
            }

            if (result.error == null || Time.realtimeSinceStartup - start + RETRY_WAIT > retryDuration)
            {
                yield break;
            }

            FC.Debug.Log("FCWWW: retrying " + url + " after error: " + result.error);
            yield return new WaitForSecondsRealtime(RETRY_WAIT);
        }
    }
}
