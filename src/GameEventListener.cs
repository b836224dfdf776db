/*
 * Subscribes to a GameEvent while enabled and unsubscribes when disabled; when the event calls
 * OnEventRaised, it invokes the UnityEvent response set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventListener : MonoBehaviour
{
	[Tooltip("Event to register with.")]
	public GameEvent _event;

	[Tooltip("Response to invoke when Event is raised.")]
	public UnityEvent _response;

	private void OnEnable()
	{
		_event.RegisterListener(this);
	}

	private void OnDisable()
	{
		_event.UnregisterListener(this);
	}

	public void OnEventRaised()
	{
		_response.Invoke();
	}
}
