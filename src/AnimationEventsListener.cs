/*
 * Passes a string event name to whoever subscribed to OnEventReceived. RegisterEvent does nothing
 * when there are no subscribers.
 */
using System;
using UnityEngine;

public class AnimationEventsListener: MonoBehaviour
{
    public Action<string> OnEventReceived;
    
    public void RegisterEvent(string name)
    {
        if (OnEventReceived != null)
        {
            OnEventReceived.Invoke(name);
        }
    }
}
