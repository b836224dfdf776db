/*
 * An asset-based event that keeps a list of GameEventListener objects, each added at most once.
 * Raise calls OnEventRaised on every registered listener.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObject/GameEvent", fileName = "GameEvent")]
public class GameEvent : ScriptableObject
{
    private readonly List<GameEventListener> _eventListeners =
        new List<GameEventListener>();

    public void Raise()
    {
        // The loop runs from the end, so a listener that unregisters itself inside its callback
        // removes only a slot that has already been visited, and no listener is skipped.
        for(int i = _eventListeners.Count -1; i >= 0; i--)
            _eventListeners[i].OnEventRaised();
    }

    public void RegisterListener(GameEventListener listener)
    {
        if (!_eventListeners.Contains(listener))
            _eventListeners.Add(listener);
    }

    public void UnregisterListener(GameEventListener listener)
    {
        if (_eventListeners.Contains(listener))
            _eventListeners.Remove(listener);
    }
}
