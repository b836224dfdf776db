using System;
using DG.Tweening;
using Facebook.MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


/// <summary>
/// Settings for the speed of the movement of the lobby tiles
/// </summary>
[Serializable]
public class LobbyMovementSettings
{
    public float _normalDecelerationRate = 0.05f;    //Normal deceleration rate
    /// <summary>
    /// Used below _thresholdSpeedForDecelerationRateChange, so slow scrolls coast much longer.
    /// </summary>
    public float _decelerationRateWhenMovingSlow = 0.0001f;//Deceleration rate when the movement speed of tiles is slow
    public float _thresholdSpeedForDecelerationRateChange = 80;        //Threshold speed for deceleration rate value change
    /// <summary>
    /// A click above 300 counts as high speed and below 10 as low speed, so keep the high threshold
    /// above the low one.
    /// </summary>
    public float _thresholdForHighSpeedClicks = 300;        //The threshold to treat clicks as a high speed click
    public float _thresholdForLowSpeedClicks = 10;        //The threshold to treat clicks as a low speed click. 
}
