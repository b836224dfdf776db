/*
 * Invokes a serialized UnityEvent after a delay. Callers can do this through RaiseEvent, or it can
 * happen automatically from exactly one lifecycle hook chosen in the inspector. Awake and Start
 * fire at most once per object. OnEnable fires again every time the object is re-enabled, and each
 * of those raises starts its own delayed invocation. Each raise runs as a coroutine on this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DelayedUnityEvent : MonoBehaviour
{
    /// <summary>
    /// Selects the hook that triggers the automatic raise. Unity calls these in the order Awake,
    /// OnEnable, Start.
    /// </summary>
    public enum AutoRaiseLocation
    {
        Awake,
        Start,
        OnEnable
    }

    [SerializeField]
    private bool _autoRaise;

    [SerializeField]
    private AutoRaiseLocation _autoRaiseLocation;

    [SerializeField]
    private float _autoRaiseDelay;

    [SerializeField]
    private UnityEvent _event;

    private void Awake()
    {
        if (_autoRaise && _autoRaiseLocation == AutoRaiseLocation.Awake)
        {
            RaiseEvent(_autoRaiseDelay);
        }
    }

    private void Start()
    {
        if (_autoRaise && _autoRaiseLocation == AutoRaiseLocation.Start)
        {
            RaiseEvent(_autoRaiseDelay);
        }
    }

    private void OnEnable()
    {
        if (_autoRaise && _autoRaiseLocation == AutoRaiseLocation.OnEnable)
        {
            RaiseEvent(_autoRaiseDelay);
        }
    }

    public void RaiseEvent(float delay)
    {
        StartCoroutine(RaiseEventRoutine(delay));
    }

    /// <summary>
    /// If the GameObject is deactivated while this is waiting, Unity stops the coroutine and the
    /// event is not invoked.
    /// </summary>
    private IEnumerator RaiseEventRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (_event != null)
        {
            _event.Invoke();
        }
    }
}
