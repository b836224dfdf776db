using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the game's own tracking events and sends them to the game server in batches: once a
/// batch is full, every minute once the game has fully loaded, and at once with SendNow (when the
/// app goes to the background). A batch that fails to send is kept for the next try; beyond
/// MAX_QUEUED events the oldest are dropped.
/// </summary>
public static class TrackingEventManager
{
    const int BATCH_SIZE = 25;
    const int MAX_QUEUED = 500;
    const float SEND_INTERVAL = 60f;

    static readonly List<TrackingEvent> _queue = new List<TrackingEvent>();
    static bool _loaded;
    static bool _sending;

    public static void UploadUserEvent(TrackingEvent e)
    {
        if (e == null)
        {
            return;
        }
        _queue.Add(e);
        if (_queue.Count > MAX_QUEUED)
        {
            _queue.RemoveRange(0, _queue.Count - MAX_QUEUED);
        }
        if (_loaded && _queue.Count >= BATCH_SIZE)
        {
            SendNow();
        }
    }

    /// <summary>
    /// Starts sending: what was queued during loading goes out now, then every minute.
    /// </summary>
    public static void OnFullyLoaded()
    {
        if (_loaded)
        {
            return;
        }
        _loaded = true;
        if (Brain.instance != null)
        {
            Brain.instance.StartCoroutine(SendLoop());
        }
        SendNow();
    }

    public static void SendNow()
    {
        if (_sending || _queue.Count == 0 || Brain.instance == null || DataPersister.instance == null || DataPersister.instance._data == null)
        {
            return;
        }
        List<TrackingEvent> batch = new List<TrackingEvent>(_queue);
        _queue.Clear();
        Brain.instance.StartCoroutine(SendCor(batch));
    }

    static IEnumerator SendLoop()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(SEND_INTERVAL);
            SendNow();
        }
    }

    static IEnumerator SendCor(List<TrackingEvent> batch)
    {
        _sending = true;
        PostData pd = new PostData();
        pd.json = JsonFx.Json.JsonWriter.Serialize(batch.ToArray());

        FCWWW www = new FCWWW();
        FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
        yield return Brain.instance.StartCoroutine(www.Post(post, RemoteSaves.USER_TRACKING_DATA_URL + "/events", pd.HashMessageAndGetForm(), null, 20f));

        if (!string.IsNullOrEmpty(post.error))
        {
            FC.Debug.Log("TrackingEventManager: sending " + batch.Count + " events failed: " + post.error);
            // Kept in front of newer events for the next send.
            _queue.InsertRange(0, batch);
            if (_queue.Count > MAX_QUEUED)
            {
                _queue.RemoveRange(0, _queue.Count - MAX_QUEUED);
            }
        }
        _sending = false;
    }
}
