/*
 * Receives an Adjust attribution result and reports it to two analytics destinations: the game's
 * TrackingEngine as an attribution_changed event, and DeltaDNA as a custom game event named
 * "adjustAttribution". Awake stores the component in a static field so other code can reach the
 * live instance.
 */
using UnityEngine;
using DeltaDNA;

public class FCAttribution : MonoBehaviour
{
    /// <summary>
    /// Overwritten on every Awake, so if several instances exist, the one that woke last is the one
    /// kept here.
    /// </summary>
    public static FCAttribution instance = null;

    void Awake()
    {
        instance = this;
    }
        
    public void AdjustAttributionCallback(com.adjust.sdk.AdjustAttribution attribute)
	{
		ZENLANIX.Debug.LogFormat( "FCAttribution.AdjustAttributionCallback: {0}, {1}, {2}, {3}, {4}", 
			attribute.adid, 
			attribute.trackerName, 
			attribute.network, 
			attribute.campaign, 
			attribute.clickLabel );

        // The advertising and Android IDs come from AdjustExtension rather than the attribution
        // object, and the adid is carried in txt_val.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.attribution, TrackingEventType.attribution_changed)
		{
			TrackerName = attribute.trackerName,
			TrackerToken = attribute.trackerToken,
			Network = attribute.network,
			Campaign = attribute.campaign,
			AdGroup = attribute.adgroup,
			Creative = attribute.creative,
			AdjustDeviceId = AdjustExtension.AdvertisingId,
			AndroidId = AdjustExtension.AndroidId,
			ClickLabel = attribute.clickLabel,
			txt_val= attribute.adid
        }, true);

		// Report attribution to DNA as gameEvent（custome event "adjustAttribution"）
        var dgEve = new DeltaDNA.GameEvent("adjustAttribution");
        // DeltaDNA gets a smaller set of fields than the tracking event above, with no device
        // identifiers or adid.
        dgEve.AddParam("trackerName", attribute.trackerName);
		dgEve.AddParam("trackerToken", attribute.trackerToken);
        dgEve.AddParam("network", attribute.network);
        dgEve.AddParam("campaign", attribute.campaign);
        dgEve.AddParam("adgroup", attribute.adgroup);
        dgEve.AddParam("creative", attribute.creative);
        dgEve.AddParam("clickLabel", attribute.clickLabel);
        DDNA.Instance.RecordEvent(dgEve);
    }
}
