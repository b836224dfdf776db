/*
 * Wraps the UTNotifications manager for push and local notifications. Init subscribes the
 * manager's callbacks and waits for persisted data before asking for push registration, which is
 * skipped while the lobby tutorial is pending and for underage players. The registration callback
 * stores the token, passes it to RemoteSaves and sends one-time tracking. Received and clicked
 * notifications are parsed for "coinReward" and "notifType" and tracked; only a click grants coins
 * and shows a reward dialog. The static _init flag, set once the manager reports it is
 * initialized, gates clearing, while local notifications are scheduled with a "local" type payload
 * so clicks on them are told apart from pushes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;
using FC;

public static class DeviceNotifs
{
    /// <summary>
    /// Static and never reset, so each of these flags lets its tracking event go out at most once
    /// per process run.
    /// </summary>
    static bool _sentSuccessTrackingEvent;
    static bool _sentFailTrackingEvent;

    public static string _pushToken;

    public static Manager _utManager;

    /// <summary>
    /// Calling this twice would subscribe every handler twice; push registration is deferred until
    /// DataPersister reports loaded data.
    /// </summary>
    public static void Init()
    {
        _utManager = Manager.Instance;

        _utManager.OnSendRegistrationId += (Manager.OnSendRegistrationIdHandler)OnSendRegistrationId;
        _utManager.OnInitialized += (Manager.OnInitializedHandler)OnInitialized;
        _utManager.OnNotificationsReceived += (Manager.OnNotificationsReceivedHandler)OnNotificationsReceived;
        _utManager.OnNotificationClicked += (Manager.OnNotificationClickedHandler)OnNotificationClicked;
        
        DataPersister.instance.AddOnDataLoadedCallback(OnPersistedDataLoaded);
    }

    private static void OnPersistedDataLoaded(PersistedData pd)
    {
        // Unsubscribes itself first so this path attempts registration at most once, even if data
        // loads again.
        DataPersister.instance.RemoveOnDataLoadedCallback(OnPersistedDataLoaded);

        if (!FtueLobbyTutorial.WillShowTutorial())
        {
            RegisterForPushNotifications();
        }
    }

    private static void OnInitialized()
    {
        FC.Debug.Log("DeviceNotifs.OnInitialized: UTNotifications initialized");
        // Until this fires, ClearNotificationsAndBadge returns without doing anything.
        _init = true;
    }

    // dont define register for notifs in the Android manifest, Unity will pop a dialog and ask users on resume
    public static void RegisterForPushNotifications()
    {
        if (DataPersister.instance._data.IsUnderAge())
        {
            FC.Debug.Log("DeviceNotifs.RegisterForPush: no. underage");
            return;
        }

        // The manager is only initialized here, after the age check.
        _utManager.Initialize(true, 0, true);
        _utManager.SetPushNotificationsEnabled(true);

        FC.Debug.Log("DeviceNotifs.RegisterForPush: enabled= " + _utManager.PushNotificationsEnabled());
    }

    private static void OnNotificationClicked(ReceivedNotification notification)
    {
        ClearNotificationsAndBadge();

        // A static class cannot host coroutines, so the work runs on Brain.instance.
        Brain.instance.StartCoroutine(OnNotificationClickedCor(notification));
    }

    static System.Collections.IEnumerator OnNotificationClickedCor(ReceivedNotification notification)
    {
        // Defaults hold when userData or a key is missing; a coinReward that fails to parse is
        // logged and leaves 0, since TryParse outputs 0 on failure.
        double parsedCoinReward = 0;
        string parsedNotifType = "push";
        if (notification.userData != null)
        {
            string tmp;
            if (notification.userData.TryGetValue("coinReward", out tmp) && !double.TryParse(tmp, out parsedCoinReward))
            {
                FC.Debug.LogError("error parings coinReward: " + tmp);
            }

            if (notification.userData.TryGetValue("notifType", out tmp))
            {
                parsedNotifType = tmp;
            }
        }

        // Waits for tuning data before applying the level multiplier: a coinReward of "500" with a
        // multiplier of 2 grants 1000 credits.
        while (TuningDataManager._data == null)
        {
            yield return null;
        }

        if (parsedCoinReward > 0)
        {
            // incentive multiplier
            parsedCoinReward *= LevelTuningManager.GetIncentNotifMultiplierForLevel();

            Brain.instance._credits.AddCredits(parsedCoinReward, false, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
        }

        PrintNotifLog("OnNotificationClicked", notification, parsedCoinReward);
        // coin_source truncates to a whole number: 1500.7 is reported as 1500.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.notification,
            txt_val = notification.title + "\n" + notification.text,
            sub5 = parsedNotifType,
            sub6 = TrackingEventSub6.click.ToString(),
            coin_source = (ulong)parsedCoinReward,
            val = notification.id,
            cnt = 1
        });

        // Credits are already added above; only the dialog waits until no window blocks the
        // screen.
        while (WindowManager.instance.IsBlocked())
        {
            yield return null;
        }

        if (parsedCoinReward > 0)
        {
            UiManager.instance.ShowRewardDialog("Notification Gift", parsedCoinReward, true);
        }
    }

    /// <summary>
    /// Uses the same parsing as a click, but grants nothing and is tracked as a receive.
    /// </summary>
    private static void OnNotificationsReceived(IList<ReceivedNotification> received)
    {
        foreach (var notification in received)
        {
            double parsedCoinReward = 0;
            string parsedNotifType = "push";
            if (notification.userData != null)
            {
                string tmp;
                if (notification.userData.TryGetValue("coinReward", out tmp) && !double.TryParse(tmp, out parsedCoinReward))
                {
                    FC.Debug.LogError("error parings coinReward: " + tmp);
                }

                if (notification.userData.TryGetValue("notifType", out tmp))
                {
                    parsedNotifType = tmp;
                }
            }

            PrintNotifLog("OnNotificationsReceived",notification, parsedCoinReward);
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
            {
                sub1 = TrackingEventSub1.notification,
                txt_val = notification.title + "\n" + notification.text,
                sub5 = parsedNotifType,
                sub6 = TrackingEventSub6.receive.ToString(),
                val = notification.id,
                cnt = 1
            });
        }
    }

    static void PrintNotifLog(string source, ReceivedNotification notification, double parsedCoinReward)
    {
        FC.Debug.LogFormat("DeviceNotifs.{3}: title({0}) message({1}) coinReward({2})", notification.title, notification.text, parsedCoinReward, source);
        if (notification.userData != null)
        {
            foreach (var kvp in notification.userData)
            {
                FC.Debug.Log(kvp.Key + ": " + kvp.Value);
            }
        }
        else
        {
            FC.Debug.Log("null userData");
        }
    }

    /// <summary>
    /// Any id that IsNotEmpty rejects is treated as a failed registration.
    /// </summary>
    private static void OnSendRegistrationId(string providerName, string registrationId)
    {
        if (registrationId.IsNotEmpty())
        {
            RegisteredForPushSuccess(registrationId);
        }
        else
        {
            RegisteredForPushFail(registrationId);
        }
    }

    /// <summary>
    /// The token is stored and passed to RemoteSaves on every call; the tracking event, user data
    /// upload and objective run only on the first success. The event is sent only when the token
    /// differs from the persisted one, whose old value goes in sub5.
    /// </summary>
    static void RegisteredForPushSuccess(string token)
    {
        _pushToken = token;
        string lastToken = DataPersister.instance._data.pushNotifToken;

        RemoteSaves.instance.RegisterPushToken(token);

        if (!_sentSuccessTrackingEvent)
        {
            _sentSuccessTrackingEvent = true;
            FC.Debug.LogFormat("DeviceNotifs: RegisteredForPushSuccess! token({0})", token);

            if (lastToken != token)
            {
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
                {
                    sub1 = TrackingEventSub1.notification_register,
                    sub5 = lastToken,
                    sub6 = TrackingEventSub6.success.ToString(),
                    txt_val = token
                });
            }

            RemoteSaves.instance.UploadUserTrackingData();

            if (Tracking.IsObjectiveComplete(TrackingObjective.AcceptedPushNotifs) == false)
            {
                Tracking.CompleteObjective(TrackingObjective.AcceptedPushNotifs);
                Tracking.TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.acceptedPushNotif);
            }
        }
    }

    public static void RegisteredForPushFail(string error)
    {
        FC.Debug.Log("RegisterForPushFail: " + error);
        if (!_sentFailTrackingEvent)
        {
            _sentFailTrackingEvent = true;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
            {
                sub1 = TrackingEventSub1.notification_register,
                sub6 = TrackingEventSub6.fail.ToString()
            });
        }
    }

    /// <summary>
    /// Skipped until the manager has reported initialization, so calls made earlier are silently
    /// lost.
    /// </summary>
    public static void ClearNotificationsAndBadge()
    {
        if (!_init)
        {
            return;
        }

        FC.Debug.Log("DeviceNotifs.ClearNotificationsAndBadge");
        
        _utManager.SetBadge(-1);
        _utManager.CancelAllNotifications();
    }

    public class NotifInfo
    {
        public int notifId;

        public string title;

        public string message;

        public double coinReward;

        public NotifInfo()
        {
        }
        
        /// <summary>
        /// Splits on '~' dropping empty pieces: "Hi~Come back" gives title "Hi" and message "Come
        /// back"; extra pieces are ignored. With one piece the whole original string becomes the
        /// message, so "~Come back" keeps its tilde and the title stays null.
        /// </summary>
        public NotifInfo(int id, string tuningMessage)
        {
            notifId = id;

            string[] array = tuningMessage.Split(new char[]
            {
                '~'
            }, StringSplitOptions.RemoveEmptyEntries);

            if (array.Length > 1)
            {
                title = array[0];
                message = array[1];
            }
            else
            {
                message = tuningMessage;
            }
        }

        public string GetLogString()
        {
            return string.Format("title({0}) message({1}) coinReward({2})", title, message, coinReward);
        }
    }

    static bool _init = false;

    #region Local notifs

    /// <summary>
    /// Negative delays are rejected after logging; zero is allowed. useNotifSound picks between two
    /// named sounds, and the "local" notifType becomes the click tracking's sub5.
    /// </summary>
    public static void ScheduleLocalNotification(int secondsUntilNotif, NotifInfo notifInfo, bool useNotifSound)
    {
        FC.Debug.Log(string.Format("DeviceNotifs.ScheduleLocalNotification: secondsUntilNotif({0}) timeUntilNotif({1}) time({2}) notif - {3}", secondsUntilNotif, new TimeSpan(0, 0, secondsUntilNotif), System.DateTime.Now.AddSeconds(secondsUntilNotif), notifInfo.GetLogString()));

        if (secondsUntilNotif < 0)
        {
            FC.Debug.LogError("DeviceNotifs.ScheduleLocalNotification: invalid notif time, aborting");
            return;
        }

        Dictionary<string, string> payload = new Dictionary<string, string>();
        payload.Add("notifType", "local");
        _utManager.ScheduleNotification(secondsUntilNotif, notifInfo.title, notifInfo.message, notifInfo.notifId, payload, useNotifSound ? "cymerio" : "silent", 1);
    }

    public static void OnResumeFromPause()
    {
        // Clearing is delayed rather than immediate; the clear is dropped if _init is still false
        // when it runs.
        HelperMethods.CallAfterDelay(ClearNotificationsAndBadge, 10);
    }

    #endregion
}
