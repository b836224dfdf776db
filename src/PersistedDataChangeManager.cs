/*
 * Collects persisted-data changes into change sets, queues them and sends them one at a time to a
 * remote verification endpoint. The persisted data's numChanges advances only when the server
 * confirms the expected change id. OnDataLoaded resets the queue, restores any sets stashed by
 * Restore, seeds _nextChangeId and starts a timer coroutine. CommitAndVerifyChanges closes the
 * open set and zeroes _processQueueTime, so the timer launches ProcessQueueCor. That coroutine
 * merges small trailing sets into the head, verifies it, retries or advances on failure, and
 * restarts itself after success, while Serialize and Restore carry unverified sets across
 * sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENLANIX;
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeManager : MonoBehaviour
{
    /// <summary>
    /// Caps how many changes one merged set may hold during queue processing. It equals
    /// PersistedDataChangeSet.MAX_CHANGES_PER_CHANGE_SET and also sizes the queue and the
    /// success-callback loop.
    /// </summary>
    private const int CHANGE_QUEUE_MAX_SIZE = 50;
    private const float QUEUE_TIMER = 5f;
    /// <summary>
    /// Delay in seconds before the timer tries processing again after idle, blocked or completed
    /// runs; it is also passed to the verification POST.
    /// </summary>
    private const float QUEUE_TIMER_LONG = 60f;
    /// <summary>
    /// Runs once, on first use of the type, creating a GameObject that carries this component;
    /// Awake then publishes it through instance.
    /// </summary>
    static PersistedDataChangeManager()
    {
        var go = new GameObject("Persisted Data Change Manager");
        go.AddComponent<PersistedDataChangeManager>();
    }

    public static PersistedDataChangeManager instance;
    /// <summary>
    /// Static so GenerateRng can seed from it; OnDataLoaded sets it from the queued head set or
    /// from pd.numChanges.
    /// </summary>
    private static ulong _nextChangeId;

    /// <summary>
    /// Sets awaiting verification in order; the head is the one sent, and it leaves the queue only
    /// when confirmed or skipped by an advance.
    /// </summary>
    private FCArrayQueue<PersistedDataChangeSet> _changeQueue = new FCArrayQueue<PersistedDataChangeSet>(CHANGE_QUEUE_MAX_SIZE);

    /// <summary>
    /// Compared with Time.time by ProcessQueueTimerCor. A value of 0 requests processing on the
    /// next check, and the starting 99 holds processing off until OnDataLoaded or a commit sets it.
    /// </summary>
    private float                        _processQueueTime = 99f;
    private PersistedDataChangeSet       _currentChange;
    /// <summary>
    /// Sets handed to Restore, held until the next OnDataLoaded loads them into the freshly reset
    /// queue.
    /// </summary>
    private PersistedDataChangeSet[]     _fromDisk;
    /// <summary>
    /// Non-null while a set is in flight; the timer coroutine idles as long as it is set, which
    /// keeps verification to one set at a time.
    /// </summary>
    private PersistedDataChangeSet       _currentChangeBeingVerified;
    /// <summary>
    /// Serialized PD attached to the next sent set while the change count is at its start; cleared
    /// after a confirmed verification.
    /// </summary>
    private string                       _snapshotPd;
    private List<PersistedDataChangeInfoBase> _preloadedChanges;
    /// <summary>
    /// Re-added through AddChange on every OnDataLoaded until a commit clears the list.
    /// </summary>
    private List<PersistedDataChangeInfoBase> _specialChanges;

    private event Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> _onVerificationSuccess;
    
    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        TuningDataManager.instance.AddOnGotTuningDataCallback((td) => { AfterLoaded(); });
    }

    public void OnDataLoaded(PersistedData pd)
    {
        ZENLANIX.Debug.Log("PersistedDataChangeManager.OnDataLoaded: cleaning queue");
        // The queue is reset before restoring, so a reload drops sets from the previous state
        // instead of mixing them with the restored ones.
        _changeQueue.Reset(CHANGE_QUEUE_MAX_SIZE);
        _currentChange = null;
        _currentChangeBeingVerified = null;
        _preloadedChanges = null;

        if (_fromDisk != null)
        {
            _changeQueue.Restore(_fromDisk);
            _fromDisk = null;
        }

        // Numbering continues from the last id the head set covers: a restored head spanning 10-11
        // gives 11, a head with _maxChangeId 0 and _minChangeId 10 gives 10, and an empty queue
        // falls back to pd.numChanges.
        var peekedChange = _changeQueue.Peek();
        if (peekedChange != null)
        {
            _nextChangeId = Math.Max(peekedChange._maxChangeId, peekedChange._minChangeId);
        }
        else
        {
            _nextChangeId = pd.numChanges;
        }
        
        ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.OnDataLoaded: setting _nextChangeId to {0}, pd.numChanges = {1}",
            _nextChangeId, pd.numChanges);

        // At change id 0 or 1 with a known guid, a hashed snapshot of the whole PD is kept and
        // later attached to the outgoing set.
        if (_nextChangeId <= 1 && pd.guid.IsNotEmpty())
        {
            pd.SetHash();
            ZENLANIX.Debug.Log("PersistedDataChangeManager.OnDataLoaded: _nextChangeId is <= 1, so serializing our PD to send with 1st change.");
            _snapshotPd = JsonWriter.Serialize(pd);
        }
        else
        {
            _snapshotPd = null;
        }

        if (_specialChanges != null)
        {
            _specialChanges.Map(x =>
            {
                AddChange(x);
            });
        }
        
        // Processing after a load is deferred by QUEUE_TIMER_LONG before the timer coroutine is
        // started again.
        _processQueueTime = Time.time + QUEUE_TIMER_LONG;
        StopCoroutine(ProcessQueueCor());
        StopCoroutine(ProcessQueueTimerCor());
        StartCoroutine(ProcessQueueTimerCor());
    }

    public static void GenerateRng()
    {
        Brain.instance._secureRnd = GenerateSecureRNG(_nextChangeId, TuningDataManager._data.rng);
    }

    public static UnityRandom GenerateSecureRNG(ulong nextChangeId, int tuningDataRandom)
    {
        // The seed string joins the two values in decimal; for example tuningDataRandom 7 and
        // nextChangeId 12 give "712", which is then hashed with SimpleHash.
        var change        = string.Format("{0}{1}", tuningDataRandom.ToString(), nextChangeId.ToString());
        var changeHash    = SimpleHash.GetHashCode(change.GetBytes());
        // Subtracting int.MaxValue and then 1 offsets the cast hash by 2^31; in C#'s default
        // unchecked context this wraps around the int range instead of throwing.
        var safeChangeRng = (int)changeHash - int.MaxValue - 1;
        ZENLANIX.Debug.LogFormat("generating new random with seed from value({0}), hash({1}), nextChangeId({2}), tuningDataRandom({3}): {4}",
            change, changeHash.ToString(), nextChangeId.ToString(), tuningDataRandom.ToString(), safeChangeRng.ToString());

        var d = new UnityRandom(safeChangeRng);
        return d;
    }
    
    /// <summary>
    /// Runs when tuning data arrives. It does nothing until ReadyForChanges holds, then replays
    /// changes collected earlier and commits them.
    /// </summary>
    public void AfterLoaded()
    {
        if (ReadyForChanges)
        {
            if (_preloadedChanges != null)
            {
                var numChanges = _preloadedChanges.Count;

                ZENLANIX.Debug.Log("PersistedDataChangeManager.AfterLoaded: found preloaded changes.");
                
                if (numChanges > 0)
                {
                    for (int i = 0; i < numChanges; i++)
                    {
                        AddChange(_preloadedChanges[i]);
                    }
                }

                _preloadedChanges = null;
            }

            CommitAndVerifyChanges();
        }
    }

    public bool ReadyForChanges
    {
        get
        {
            // True only when the game is fully loaded, the PD has a guid, and tuning data has been
            // downloaded.
            return Brain.FullyLoaded &&
                   DataPersister.instance._data.guid.IsNotEmpty() &&
                   TuningDataManager.instance != null &&
                   TuningDataManager.instance._tuningDataDownloaded;
        }
    }

    /// <summary>
    /// The list is created lazily and duplicates are kept, so the same change added twice is
    /// replayed twice.
    /// </summary>
    public void AddSpecialChange(PersistedDataChangeInfoBase change)
    {
        if (_specialChanges == null)
        {
            _specialChanges = new List<PersistedDataChangeInfoBase>();
        }

        ZENLANIX.Debug.Log("PersistedDataChangeManager.AddSpecialChange: adding special change of type " + change.GetType());
        _specialChanges.Add(change);
    }

    public void AddChange(PersistedDataChangeInfoBase change)
    {
        // Makes sure the secure RNG exists before a change is handled, seeding it from the current
        // _nextChangeId.
        if (Brain.instance._secureRnd == null)
        {
            GenerateRng();
        }
    }

    public void CommitAndVerifyChanges()
    {
        // A missing or empty set is not queued, so repeated calls add nothing.
        if (_currentChange == null ||
            _currentChange._numChanges == 0)
        {
            return;
        }

        // EndChanges appends the checksum of the current PD; it must come last because AddChange
        // keeps the final slot free for it.
        _currentChange.EndChanges(Brain.instance);
        _changeQueue.Enqueue(_currentChange);
        
        ZENLANIX.Debug.Log("PersistedDataChangeManager.CommitAndVerifyChanges: added change group to queue for verification: " + _currentChange.ToString());
        _currentChange = null;
        // Clearing the special changes stops OnDataLoaded from re-adding ones already committed. A
        // zero _processQueueTime makes the timer start processing on its next pass.
        _specialChanges = null;
        _processQueueTime = 0;
    }

    public void SubscribeToVerificationSuccess(Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> action)
    {
        // Removing before adding keeps a delegate from being subscribed twice, so it runs once per
        // change.
        _onVerificationSuccess -= action;
        _onVerificationSuccess += action;
    }

    private void OOS()
    {
    }
    
    private void OOS(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response)
    {
    }

    void FireOOSLog(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response)
    {
    }
    
    /// <summary>
    /// Polls once per frame and waits while a set is in flight; otherwise it starts ProcessQueueCor
    /// once Time.time reaches _processQueueTime. On its non-retry paths, ProcessQueueCor sets
    /// _currentChangeBeingVerified or pushes _processQueueTime ahead before its first yield, so the
    /// next frame does not launch a second run.
    /// </summary>
    IEnumerator ProcessQueueTimerCor()
    {
        while (true)
        {
            if (_currentChangeBeingVerified != null)
            {
                yield return null;
                continue;
            }
            
            yield return null;
            
            if (Time.time >= _processQueueTime)
            {
                StartCoroutine(ProcessQueueCor());    
            }
        }
    }
    
    /// <summary>
    /// With retry, the coroutine waits a random 1-3 seconds and resends the head set; with advance,
    /// it drops the head set first. Each failure branch below restarts this coroutine with one of
    /// those flags and ends the current run.
    /// </summary>
    IEnumerator ProcessQueueCor(bool retry = false, bool advance = false)
    {
        // While the API is locked, the requested flag is still applied to the queue, and
        // processing then waits QUEUE_TIMER_LONG.
        if (RemoteSaves.instance._ApiLocked)
        {
            if (advance && _changeQueue.Count > 0)
                _changeQueue.Dequeue();
            if (retry || advance)
                _currentChangeBeingVerified = null;
            _processQueueTime = Time.time + QUEUE_TIMER_LONG;
            yield break;
        }
        
        if (retry)
        {
            _currentChangeBeingVerified = null;
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        }
        else if (advance)
        {
            if (_changeQueue.Count > 0)
                _changeQueue.Dequeue();
            
            _currentChangeBeingVerified = null;
        }

        if (_currentChangeBeingVerified != null)
        {
            _processQueueTime = Time.time + QUEUE_TIMER_LONG;
            yield break;
        }
        
        // With nothing queued, an open set that has changes is committed and becomes the head;
        // otherwise the run ends.
        if (_changeQueue.Count == 0)
        {
            if (_currentChange != null &&
                _currentChange._numChanges > 0)
            {
                CommitAndVerifyChanges();
                _processQueueTime = Time.time + QUEUE_TIMER_LONG;
            }
            else
            {
                _processQueueTime = Time.time + QUEUE_TIMER_LONG;
                yield break;
            }
        }
        
        // The head stays in the queue while in flight, so a restart with retry resends the same
        // set.
        _currentChangeBeingVerified = _changeQueue.Peek();

        ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: _currentChangeBeingVerified is set, _minChangeId({0}) _maxChangeId({1})",
            _currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);
        
        // note: this is for the scenario where a player doesn't process many spins over an hour.
        // this will bundle the last few changes together into 1 change.
        // we created a subset of changes to send to the server as this can eventually lead to scenarios
        // where you have so many changes that you bump into our lambda request limitations
        while (_currentChangeBeingVerified._numChanges < CHANGE_QUEUE_MAX_SIZE &&
               _changeQueue.Count >= 2)
        {
            var secondChangeInQueue = _changeQueue.PeekN(1);

            if (secondChangeInQueue == null)
            {
                break;
            }

            // Merging stops before the combined count would reach CHANGE_QUEUE_MAX_SIZE: a head of
            // 20 plus a second set of 25 merge into 45, and a following set of 10 is left because
            // 55 is not below 50.
            if (_currentChangeBeingVerified._numChanges + secondChangeInQueue._numChanges >= CHANGE_QUEUE_MAX_SIZE)
            {
                break;
            }

            // MoveChanges copies the second set's changes into the head and extends the head's id
            // range. Dequeue2 is called only when the move succeeds, and a refused move ends
            // merging.
            if (secondChangeInQueue.MoveChanges(_currentChangeBeingVerified))
            {
                _changeQueue.Dequeue2();
            }
            else
            {
                break;
            }
        }
        
        ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: processing! queueSize({0}) thisChangeCount({1}) thisChangeId({2})",
            _changeQueue.Count, _currentChangeBeingVerified._numChanges, _currentChangeBeingVerified._minChangeId);

        // The head's first id must equal the PD's numChanges. A lower id was already applied and
        // is skipped by advancing, while a higher one means the PD is behind and goes to OOS.
        if (_currentChangeBeingVerified._minChangeId < DataPersister.instance._data.numChanges)
        {
            ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD already has more changes than this change. moving on. pdNumChanges({0}) thisChange({1})",
                DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);

            StartCoroutine(ProcessQueueCor(false, true));
            yield break;
        }
        
        if (_currentChangeBeingVerified._minChangeId > DataPersister.instance._data.numChanges)
        {
            ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD is behind on the changes. OOS!. pdNumChanges({0}) thisChange({1})",
                DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);

            OOS();

            yield break;
        }

        if (!string.IsNullOrEmpty(this._snapshotPd))
        {
            _currentChangeBeingVerified._pdSnapshot = _snapshotPd;
        }

        _currentChangeBeingVerified._guid = DataPersister.instance._data.guid;
        _currentChangeBeingVerified._deviceId = HelperMethods.DeviceId;
        // A new random rid is set for every send and later checked through
        // response.ValidateMessage, so each retry carries a different rid.
        _currentChangeBeingVerified.rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        var bytes = _currentChangeBeingVerified.GetEncryptedMessageBytes();

        var www = new FCWWW();
        var post = new FCWWW.FCWWWResult();
        yield return StartCoroutine(www.Post(post, RemoteSaves.PD_VERIFY_URL, null, bytes, 10f, QUEUE_TIMER_LONG));

        // Transport errors, empty bodies, unparsable JSON, a reload during the request and failed
        // validation all retry the same head set.
        if (!string.IsNullOrEmpty(post.error))
        {
            ZENLANIX.Debug.Log("PersistedDataChangeManager.ProcessQueue: error in WWW response. retrying. error: " + post.error);
            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }

        if (string.IsNullOrEmpty(post.www.text))
        {
            ZENLANIX.Debug.Log("PersistedDataChangeManager.ProcessQueue: response text is null. retrying.");
            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }

        var response = HelperMethods.ParseJson<PersistedDataVerifyResponse>(post.www.text);
        if (response == null)
        {
            ZENLANIX.Debug.Log("PersistedDataChangeManager.ProcessQueue: couldn't parse response. retrying. response: " + post.www.text);
            
            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }

        // the pd was reloaded from elsewhere and our current change got nulled out
        if (_currentChangeBeingVerified == null)
        {
            ZENLANIX.Debug.Log("PersistedDataChangeManager.ProcessQueue: _currentChangeBeingVerified is null, looks like data was reloaded.");
            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }

        if (!response.ValidateMessage(_currentChangeBeingVerified.rid))
        {
            ZENLANIX.Debug.Log("PersistedDataChangeManager.ProcessQueue: failed response validation. retrying. expectedRid(" + _currentChangeBeingVerified.rid + ") response: " + post.www.text);
            
            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }

        // The expected id is the last id the set covers: a head 10 merged with 11 has _maxChangeId
        // 11, while an unmerged head keeps _maxChangeId 0 and uses _minChangeId.
        var currentChangeMaxId = Math.Max(_currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);

        // A reply for a different id skips the head by advancing instead of retrying.
        if (response._changeId != currentChangeMaxId)
        {
            ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: response change id is not what we were expecting. moving on. responseChangeId({0}) currentChangeId({1}) pdChangeId({2})",
                response._changeId, currentChangeMaxId, DataPersister.instance._data.numChanges);
            
            StartCoroutine(ProcessQueueCor(false, true));
            yield break;
        }
        
        // Results -3 and -5 retry, and -5 is also the _result default set by the response
        // constructor.
        if (response._result == -3)
        {
            ZENLANIX.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got RETRY result. retrying. responseChangeId({0}) error({1})",
                response._changeId, response._clientError);

            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }
        
        if (response._result == -5)
        {
            ZENLANIX.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNSET result. retrying. responseChangeId({0}) error({1})",
                response._changeId, response._clientError);

            StartCoroutine(ProcessQueueCor(true));
            yield break;
        }
        
        // Results -4 and other nonzero codes leave _currentChangeBeingVerified set, so the timer
        // stays idle after OOS is called.
        if (response._result == -4)
        {
            ZENLANIX.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got OOS result. OOS. responseChangeId({0}) error({1})",
                response._changeId, response._clientError);

            OOS(_currentChangeBeingVerified, response);
            yield break;
        }
        
        if (response._result == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR_INT)
        {
            ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: got DEVICEID_GUID_MISMATCH_ERROR_INT result. responseChangeId({0}) error({1})",
                response._changeId, response._clientError);

            ZENLANIX.Debug.LogError("todo: DEVICEID_GUID_MISMATCH_ERROR_INT but we dont handle it here! please fix!");
            RemoteSaves.instance.ShowDeviceGuidConflictScreen();
            yield break;
        }
        
        if (response._result != 0)
        {
            ZENLANIX.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNKNOWN result. OOS. responseChangeId({0}) error({1}) response({2})",
                response._changeId, response._clientError, response._result);

            OOS(_currentChangeBeingVerified, response);
            yield break;
        }

        FireOOSLog(_currentChangeBeingVerified, response);

        if (_onVerificationSuccess != null)
        {
            // Both set constructors allocate 50 slots in _rawChanges, and unused slots are null,
            // so only recorded changes reach subscribers.
            for (int i = 0; i < CHANGE_QUEUE_MAX_SIZE; i++)
            {
                var change = _currentChangeBeingVerified._rawChanges[i];

                if (change != null)
                {
                    _onVerificationSuccess.Invoke(change, response);
                }                
            }
        }

        ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: numChanges({0}), response._changeId({1}), setting numChanges to {2}",
            DataPersister.instance._data.numChanges, response._changeId, response._changeId + 1);
        
        // The PD now expects the id after the confirmed one: confirming 10-11 sets numChanges to
        // 12, which matches the next set's first id. The snapshot was sent, so it is dropped.
        DataPersister.instance._data.numChanges = response._changeId + 1;
        _snapshotPd = null;

        _currentChangeBeingVerified = null;
        _processQueueTime = Time.time + QUEUE_TIMER_LONG;

        var peekedChange = _changeQueue.Peek();
        var peekedChangeMaxId = Math.Max(peekedChange._minChangeId, peekedChange._maxChangeId);
        
        // The head is dequeued only if it is the set just confirmed.
        if (_changeQueue.Count > 0 &&
            peekedChangeMaxId == response._changeId)
        {
            _changeQueue.Dequeue();
        }
        
        ZENLANIX.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: done! Everything is OK! queue({0})",
            _changeQueue.ToString());

        // Restarting at once sends the next queued set without waiting for the timer.
        StartCoroutine(ProcessQueueCor());
    }

    public string Serialize()
    {
        // The open set is committed first so it is saved too; an empty queue yields null.
        CommitAndVerifyChanges();
        
        if (_changeQueue.Count == 0)
        {
            return null;
        }

        var ser = _changeQueue.Serialize();
        return ser;
    }

    public void Restore(PersistedDataChangeSet[] changes)
    {
        // Only stashes the sets; they enter the queue at the next OnDataLoaded, after its reset.
        _fromDisk = changes;
    }
}
