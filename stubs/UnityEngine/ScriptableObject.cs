// Stand-in for Unity's engine (UnityEngine): ScriptableObject, a data object that lives outside scenes.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)EngineLoop.CreateScriptInstance(type);
            EngineLoop.ScriptableCreated(so);
            return so;
        }
    }
}
