using FC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_IOS
using UnityEngine.iOS;
#endif

[System.Serializable]
public class BrainForPausing : MonoBehaviour
{
    private bool _loaded;
    public DateTime _backgroundedTime;

    // this is the data used for total session length, it gets totaled when the game is paused.
    public DateTime _sessionStartTime;
    public double _sessionTime;

    public static BrainForPausing instance = null;

    private event Action _backFromPauseEvent;

    private void Start()
    {
        _sessionStartTime = System.DateTime.UtcNow;
        _sessionTime = 0;

        Application.runInBackground = false;
    }

    private void Awake()
    {
        instance = this;

        DeviceNotifs.Init();
    }

    IEnumerator DelayedStart()
    {
        yield return new WaitForEndOfFrame();

        _loaded = true;
    }

    public enum MachineFeature
    {
        None,
        Spin,
        FreeSpin,
        Bonus
    }

    int _frames;
    float _fpsStopTime;
    float _fpsStartTime;
    const float _fpsRecordingDuration = 60f;

    public bool _forcePerfDialog;

    void SendFpsTracking()
    {
        if (_currentFpsMachine != null && _recording)
        {
            float duration = Time.unscaledTime - _fpsStartTime;

            if (duration >= 10)      // if we let the last one go for a tiny fraction of a second, we get an error in FPS due to float precision issues
            {
                float fps = _frames / duration;

                FC.Debug.Log("SendFpsTracking: " + _currentFpsMachine + ", " + _currentFpsFeature + " = " + fps.ToString("N2") + " fps. duration=" + duration.ToString("N0") + ", SD=" + Brain._slowDevice);

                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.client_perf)
                {
                    sub1 = TrackingEventSub1.frame_rate,
                    sub3 = UiManager.instance._state.ToString(),     // this is strictly for testing since controls don't display in viewer
                    sub4 = _currentFpsMachine,
                    sub5 = _currentFpsFeature.ToString(),
                    sub6 = Brain._slowDevice ? "SD" : "HD",
                    val = fps,
                    cnt = 1
                });

                // if we are in game and playing (bonuses/slot/freeSpins)
                if ((_forcePerfDialog || fps <= 24) && duration >= 50 && UiManager.instance.InSlotMachine && PersistedDataLog.GetLog().sdNotice < 1 && PlayerPrefs.GetInt("sd",0) <= 0)
                {
                    FC.Debug.Log("SendFpsTracking: trying to show perf dialog");
                    StartCoroutine(ShowPerfPrompt(fps));
                }
                else
                {
                    FC.Debug.Log("SendFpsTracking: not showing perf dialog. shows=" + PersistedDataLog.GetLog().sdNotice + ", sd=" + PlayerPrefs.GetInt("sd", 0));
                }
            }
        }
        
        _recording = false;

        _frames = 0;
    }

    IEnumerator ShowPerfPrompt(float fps)
    {
        yield return 1;
        while (WindowManager.instance.IsBlocked())
        {
            yield return 1;
        }

        PersistedDataLog.GetLog().sdNotice++;

        UiManager.instance.ShowGenericDialog("Improving Game Speed", "Does the game feel slow?\nDisabling HD graphics may speed things up.\nYou can change this later in the Options menu.", (b) =>
        {
            FC.Debug.Log("PerfPrompt: response=" + b);
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug, TrackingEventType.show)
            {
                sub1 = TrackingEventSub1.dialog,
                sub3 = "HD gfx dialog",
                sub4 = _currentFpsMachine,
                sub5 = _currentFpsFeature.ToString(),
                val = b ? 1 : 0,
                val2 = fps,
                cnt = 1
            });
            if (b)
            {
                PlayerPrefs.SetInt("sd", 1);
                PlayerPrefs.Save();
                Brain.SetDevicePerfState(true, true, true);
            }
        }, "Yes - Disable HD", "No Change");
    }

    public void EndFpsTracking()
    {
        SendFpsTracking();

        _currentFpsMachine = null;
    }

    public void StartFpsTracking(string machine, MachineFeature feature, float startDelay = 0)
    {
        if (_currentFpsMachine != null)
        {
            FC.Debug.LogWarning("StartFpsTracking: didn't end previous tracking! " + _currentFpsMachine + ", " + _currentFpsFeature);
            EndFpsTracking();
        }

        FC.Debug.Log("StartFpsTracking: " + machine + ", " + feature);
        _currentFpsMachine = machine;
        _currentFpsFeature = feature;

        StartCoroutine(StartFpsTimer(startDelay));
    }

    void Update()
    {
        // don't track fps during loading
        if (!Brain._fullyLoaded && TuningDataManager._data != null)
            return;

        if (_recording)
        {
            _frames++;
            if (Time.unscaledTime >= _fpsStopTime)
            {
                if (_currentFpsFeature == MachineFeature.None || _currentFpsFeature == MachineFeature.Spin)
                {
                    SendFpsTracking();
                    StartCoroutine(StartFpsTimer(0));
                }
            }
        }
    }

    #region Add / Remove / Invoke BackFromPause Callbacks

    // Adds a callback to be executed when returning from pause
    public void AddBackFromPauseCallback(Action callback)
    {
        _backFromPauseEvent -= callback;
        _backFromPauseEvent += callback;
    }

    // Removes a callback to be executed when returning from pause
    public void RemoveBackFromPauseCallback(Action callback)
    {
        _backFromPauseEvent -= callback;
    }

    // Gets called from OnApplicationPause.
    public void BackFromPause()
    {
        if (_backFromPauseEvent != null)
            _backFromPauseEvent();
    }

    #endregion

    IEnumerator StartFpsTimer(float startDelay)
    {
        while (!Brain._fullyLoaded)
            yield return 1;

        if (startDelay > 0)
            yield return new WaitForSeconds(startDelay);

        _recording = true;
        _fpsStartTime = Time.unscaledTime;
        _fpsStopTime = Time.unscaledTime + _fpsRecordingDuration;
    }

    public void FinishFpsTimer(float delay)
    {
        _fpsStartTime = Time.unscaledTime + delay - _fpsRecordingDuration;
        _fpsStopTime = Time.unscaledTime + delay;
    }

    bool _recording;

    private const int MINIMUM_DELAY_FOR_NOTIFICATION = 1800;

    public static bool _appIsQuitting;
    string _currentFpsMachine;
    MachineFeature _currentFpsFeature;
    string _pausedFpsMachine;
    MachineFeature _pausedFpsFeature;

    void OnApplicationPause(bool paused)
    {
        FC.Debug.Log("Brain.OnApplicationPause: " + paused + ", dt=" + DateTime.UtcNow);

		if (DataPersister.instance != null)
		{
			if (paused)
			{
				DataPersister.instance.DeleteCrashFile();
			}
			else if (!paused && Brain._fullyLoaded)
			{
				DataPersister.instance.TouchCrashFile();
			}
		}

        if (!Application.isPlaying)
            return;

        if (!Brain.FullyLoaded)
            return;

        if (!_loaded)
            return;

        if (instance == null)                   // if this brain is getting deleted, skip this.
            return;
        
        if (paused)
        {
            if (TournamentDataManager.instance.TournamentActive(true))
                TournamentDataManager.instance.PostTournamentScore();

            DataPersister.instance.SaveData(true,false,true);

            if (_currentFpsMachine.IsNotEmpty())
            {
                _pausedFpsMachine = _currentFpsMachine;
                _pausedFpsFeature = _currentFpsFeature;
                instance.EndFpsTracking();
            }

            _backgroundedTime = System.DateTime.UtcNow;
            _sessionTime += _backgroundedTime.Subtract(_sessionStartTime).TotalMinutes;
            _sessionStartTime = _backgroundedTime;
            
            if (SlotMachine.instance != null)
            {
                SlotMachine.instance.OnPause();
                
                if (SlotMachine.instance._spinTracking != null)
                {
                    SlotMachine.instance._spinTracking.OnPause();
                }
            }

            TrackingEventManager.SendNow();
        }
        else
        {
            // resume IAP, IAP controller pause flag is set when a ios dialog pops up, like for iap gift rating, or push notif clicked
            IapManager.instance.OnResumePause();

            if (_pausedFpsMachine.IsNotEmpty())
            {
                instance.StartFpsTracking(_pausedFpsMachine, _pausedFpsFeature, 5);
            }

            DeviceNotifs.OnResumeFromPause();

            DateTime resumeDateTime = System.DateTime.UtcNow;
            double minutesPassed = resumeDateTime.Subtract(_backgroundedTime).TotalMinutes;
            
            // if its been 30 minutes, upload session tracking event
            if (minutesPassed >= 30)
            {
                PersistedDataChangeInfoSetAppVersion.Commit(DataPersister.instance._data);
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.session)
                {
                    sub1 = TrackingEventSub1.session_complete,
                    val = (float)_sessionTime, 
                    cnt = 1      
                });
                _sessionTime = 0;

                Tracking.TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.gameSession);
                PromoManager.ResetSaveTimer();
            }
            SocialNetworkFacebook.OnResumeFromPause();

            if (minutesPassed >= 10)
            {
                RemoteSaves.instance._nextGiftCheckTime = 0;
            }

            _sessionStartTime = resumeDateTime;

            RemoteSaves.instance.CheckConnection();

            StopCoroutine("ResumeMusic");
            StartCoroutine("ResumeMusic");

            BackFromPause();

            DataPersister.instance.SaveData(true, false, true);
        }
    }

    IEnumerator ResumeMusic()
    {
        // we need to wait to resume music after several things have reloaded:
        // - GM's resume
        // - windows show
        yield return 1;
        yield return 1;
        yield return 1;
        yield return new WaitForSeconds(1);
        MusicController.instance.ResumeMusic();
    }


//----------------------------------------------------------------
// Application Quit: 
//      Post tournament score if still in one and save data.
//----------------------------------------------------------------
    void OnApplicationQuit()
    {
        _appIsQuitting = true;

        if (!_loaded)
            return;

        if (!Brain._fullyLoaded)
            return;


        if (TournamentDataManager.instance != null && TournamentDataManager.instance.TournamentActive(true))
            TournamentDataManager.instance.PostTournamentScore();

        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.SaveData();
        }

        if (DataPersister.instance != null)
        {
            DataPersister.instance.SaveData(true, false, true);
			DataPersister.instance.DeleteCrashFile();
        }

        // we do this so we track the session when they quit game.. still will track if they dont go past 30 minutes for some reaso..

        _sessionTime += DateTime.UtcNow.Subtract(_sessionStartTime).TotalMinutes;

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.session)
        {
            sub1 = TrackingEventSub1.session_complete,
            val = (float)_sessionTime,
            cnt = 1
        });

        Tracking.TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.gameSession);

        TrackingEventManager.SendNow();
    }

    #region Local notifs

    private int _lastNotifFrame;

    public static bool _testNotifs;

    void CreateNotifShuffleBags(TuningData data)
    {
        _notifsHourly = new URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo>(data.localNotifs.Length, Brain.instance._rnd._rand);
        for (int n = 0; n < data.localNotifs.Length; n++)
        {
            _notifsHourly.Add(new DeviceNotifs.NotifInfo(100 + n, data.localNotifs[n].Base64DecodeUtf8()));
        }

        _notifsChests = new URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo>(data.localBonusChestNotifs.Length, Brain.instance._rnd._rand);
        for (int n = 0; n < data.localBonusChestNotifs.Length; n++)
        {
            _notifsChests.Add(new DeviceNotifs.NotifInfo(200 + n, data.localBonusChestNotifs[n].Base64DecodeUtf8()));
        }

        _notifsSupplyRun = new URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo>(data.localSupplyRunNotifs.Length, Brain.instance._rnd._rand);
        for (int n = 0; n < data.localSupplyRunNotifs.Length; n++)
        {
            _notifsSupplyRun.Add(new DeviceNotifs.NotifInfo(300 + n, data.localSupplyRunNotifs[n].Base64DecodeUtf8()));
        }
    }

    URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo> _notifsHourly;
    URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo> _notifsChests;
    URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo> _notifsSupplyRun;

    // this can be called multiple times per frame. only want to schedule the notifs once.
    public void CreateLocalNotifications()
    {
        if (TuningDataManager.instance == null || TuningDataManager._data == null || !(TuningDataManager.instance._tuningDataDownloaded))
        {
            return;
        }

        if (Time.frameCount == _lastNotifFrame)
            return;

        _lastNotifFrame = Time.frameCount;

        // always clear all notifications when we schedule new ones, if user launched from notif, clear.
        DeviceNotifs.ClearNotificationsAndBadge();

        DateTime serverTime = ServerTimeManager.instance.GetServerTimeLocal();

        // hourly notif - random each collect
        DateTime nextCollectTime = HourlyStepBonus.GetNextCollectTime();
        HandleLocalNotif(_notifsHourly, nextCollectTime, serverTime);
        
        // now with hero collect - chest and supply run notifs

        HeroCollectPersistedData heroCollectData = HeroCollectDataCollector.instance._pdObject;
        if (heroCollectData != null)
        {
            DateTime serverTimeUtc = ServerTimeManager.instance.GetServerTimeUtcNow();
            
            // chest
            if (!heroCollectData._freeChestModel.IsFreeChestAvailable())
            {
                HandleLocalNotif(_notifsChests, heroCollectData._freeChestModel._timeNextAvailable, serverTimeUtc);
            }

            for (int i = 0; i < heroCollectData._supplyRunModels.Count; ++i)
            {
                if (heroCollectData._supplyRunModels[i]._data._activeSupplyRun)
                {
                    HandleLocalNotif(_notifsSupplyRun, heroCollectData._supplyRunModels[i]._data._timeRunEnd, serverTimeUtc);
                }
            }
        }
    }

    private void HandleLocalNotif(URandom.ShuffleBagCollection<DeviceNotifs.NotifInfo> notifBag, DateTime collectTime, DateTime currentTime)
    {
        if (notifBag != null && notifBag.Size > 0 && collectTime > currentTime)
        {
            DeviceNotifs.NotifInfo notifInfo = notifBag.Next();
            
            TimeSpan timeUntilNotif = collectTime - currentTime;
            int secondsUntilNotif = (int)timeUntilNotif.TotalSeconds;

            if (_testNotifs)
            {
                secondsUntilNotif = UnityEngine.Random.Range(15, 60);
            }

            DateTime notifTime = System.DateTime.Now.AddSeconds(secondsUntilNotif);
            DeviceNotifs.ScheduleLocalNotification(secondsUntilNotif, notifInfo, IsDaytimeHours(notifTime));
        }
    }

    private DateTime GetValidCollectTime(DateTime time)
    {
        if (!IsDaytimeHours(time))
        {
            time = time.AddHours(4.0f);
            time = time.Date.AddHours(10);

            FC.Debug.Log("GetValidCollectTime: new time for notif: " + time);
        }

        return time;
    }

    // between 10 pm (22) and 10 am (10)
    public bool IsDaytimeHours(DateTime time)
    {
        return time.Hour > 22 || time.Hour < 10;
    }

    public void ToggleNotifications(bool status)
    {
    }

    #endregion

    internal void AfterLoaded()
    {
        this.StartCoroutine(DelayedStart());

        TuningDataManager.instance.AddOnGotTuningDataCallback(this.GotTuningData);
    }

    private void GotTuningData(TuningData tuningData)
    {
        if (TuningDataManager.instance._tuningDataDownloaded)
        {
            this.CreateNotifShuffleBags(tuningData);

            this.CreateLocalNotifications();
        }
    }
}

public class BrainPrefab : MonoBehaviour
{
    public PlatformResolutionPlatform _platformResolution;
}
