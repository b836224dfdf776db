/*
 * Tracking event categories with lowercase names, valued in declared order from ftue at 0 to tile
 * at 23.
 */
using UnityEngine;

public enum TrackingEventCategory
{
    ftue,
    session,
    play,
    channel,
    purchase,
    spend,
    collect,
    debug, 
    settings,
    dialog,
    audio,
    voiceover,
    tournament,
    facebook,
    dynamic_tuning,
    ads,
    free,
    send,
    vip,
    attribution,
    feature,
    iap,
    update,
	tile,
}
