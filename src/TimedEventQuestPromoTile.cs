/*
 * Runs the promo tile for a timed quest event. On Init, it creates the event manager if none
 * exists, checks stored event data against the event version and records the end date. On click,
 * it logs a tracking event and, unless assets are already downloading or the tile is locked, loads
 * the event's asset bundles and opens the enter promo when they arrive.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimedEventQuestPromoTile : UiEventTile {
    [SerializeField] private bool _useDummyEndDate;

    public override void Init(PromoInfo info, UITileNew tile) {
        base.Init(info, tile);
        if (TimedEventQuestsManager.instance == null) {
            // The manager is added onto the quest manager's object so that the calls below have an
            // instance.
            QuestManager.instance.gameObject.AddComponent<TimedEventQuestsManager>();
        }
        TimedEventQuestsManager.instance.CheckEventPersistedData(eventName, info._eventVersion);
        TimedEventQuestsManager.instance.SetEventEndDate(eventName, _info._endDateUTC);
    }

    public override void OnClick(UITileNew tile) {
        base.OnClick(tile);
        if (_info == null) {
            ZENLANIX.Debug.LogError("TimedEventQuestPromoTile.OnClick _info is null");
            // Without _info there is no end date from the promo, so with this flag set a date
            // fourteen days from the local time is used instead.
            if (_useDummyEndDate) {
                TimedEventQuestsManager.instance.SetEventEndDate(eventName, System.DateTime.Now.AddDays(14));
            }
        } else {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tile, TrackingEventType.timed_quest){sub3 = _info._tileUrl, interaction = "click"});
        }
        if (TimedEventQuestsManager.instance == null || TimedEventQuestsManager.instance.DownloadingEventAssetBundles || IsLocked()) {
            return;
        }

        TimedEventQuestsManager.instance.LoadEventAssetBundles(tile,
            eventName,
            EventDownloadError,
            EventDownloadComplete);
    }

    void EventDownloadError(DownloadRequest download) {
        ZENLANIX.Debug.LogError("TimedEventQuest: Download error!");
    }

    void EventDownloadComplete() {
        // The promo opens only if the UI is in its normal parent state and no other window is
        // showing; otherwise completion does nothing.
        if (UiManager.instance._parentState == ParentStates.Normal && !WindowManager.instance.IsShowingWindow()) {
            TimedEventQuestsManager.instance.ShowEnterPromo(eventName);
        }
    }
}
