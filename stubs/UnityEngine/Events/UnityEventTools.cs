// Stand-in for Unity's editor (UnityEditor.Events): adds a persistent call to an event, as a saved prefab holds it.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call);
        }
    }
}
