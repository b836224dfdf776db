/*
 * Registry of shared subsystems keyed by Type, holding one object per key. Register adds an object
 * only when its key is free and raises onSubsystemRegister. Unregister removes it and raises
 * onSubsystemUnregister. Get logs an error on a miss and returns null. GetOrFind falls back to a
 * scene search for Unity objects and registers what it finds. ClearRaw resets the registry and
 * drops all event subscribers without raising unregister events.
 */
using System;
using System.Collections.Generic;

public static class Core {
    static Dictionary<Type, object> _subsystems = new Dictionary<Type, object>();

    public static event Action<Type> onSubsystemRegister;
    public static event Action<Type> onSubsystemUnregister;

    /// <summary>
    /// The dictionary is replaced rather than cleared, so a reference taken earlier from subsystems
    /// keeps the old contents.
    /// </summary>
    public static void ClearRaw() {
        _subsystems              = new Dictionary<Type, object>();
        onSubsystemRegister   = null;
        onSubsystemUnregister = null;
    }

    public static Dictionary<Type, object> subsystems {
        get{ return _subsystems; }
    }

    /// <summary>
    /// The key is the type argument T, not the runtime type: Register&lt;Base&gt;(derived) is found
    /// by Get&lt;Base&gt; but not by Get&lt;Derived&gt;. A key that is already taken is never
    /// replaced; strict only decides whether that case is logged as an error.
    /// </summary>
    public static void Register<T>(T subsystem, bool strict = true) {
        var existing = GetInternal<T>();
        if (existing == null) {
            _subsystems.Add(typeof(T), subsystem);
            if (onSubsystemRegister != null) {
                onSubsystemRegister(typeof(T));
            }
            FC.Debug.Log( "subsystem: " + typeof(T) );
        } else if( strict ) {
            FC.Debug.LogError("Subsystem already registered: " + typeof(T));
        }
    }

	public static void Register(Type type, object subsystem, bool strict) {
        var existing = GetInternal(type);
        if (existing == null) {
            _subsystems.Add(type, subsystem);
            if (onSubsystemRegister != null) {
                onSubsystemRegister(type);
            }
            FC.Debug.Log( "subsystem: " + type);
        } else if( strict ) {
            FC.Debug.LogError("Subsystem already registered: " + type);
        }
    }

    /// <summary>
    /// Removes the entry only when the stored object is the same reference. Otherwise it logs a
    /// mismatch and leaves the entry in place.
    /// </summary>
    public static void Unregister<T>(T subsystem) where T: class {
        var existing = GetInternal<T>();
        if (existing != null) {
            if (existing == subsystem) {
                _subsystems.Remove(typeof(T));
                if (onSubsystemUnregister != null) {
                    onSubsystemUnregister(typeof(T));
                }
                FC.Debug.Log( "subsystem unregister: " + typeof(T) );
            }
            else {
                FC.Debug.LogError("Type and reference mismatch");
            }
        } else {
            FC.Debug.LogError("Subsystem not registered: " + typeof(T));
        }
    }
	
	public static void Unregister(Type type, object subsystem) {
        var existing = GetInternal(type);
        if (existing != null) {
            if (existing == subsystem) {
                _subsystems.Remove(type);
                if (onSubsystemUnregister != null) {
                    onSubsystemUnregister(type);
                }
                FC.Debug.Log( "subsystem unregister: " + type );
            }
            else {
                FC.Debug.LogError("Type and reference mismatch");
            }
        } else {
            FC.Debug.LogError("Subsystem not registered: " + type);
        }
    }

    public static bool Exists<T>() {
        return GetInternal<T>() !=  null;
    }

	public static bool Exists(Type type) {
        return GetInternal(type) !=  null;
    }

    /// <summary>
    /// Removes whatever is stored under T. There is no reference check, no log, and no error when
    /// nothing is stored.
    /// </summary>
    public static void Unregister<T>() {
        var existing = GetInternal<T>();
        if (existing != null) {
            _subsystems.Remove(typeof(T));
            if (onSubsystemUnregister != null) {
                onSubsystemUnregister(typeof(T));
            }
        }
    }

    public static object Get(Type type) {
        var result = GetInternal(type);
        if (result == null) {
            FC.Debug.LogError("Subsystem not found " + type);
        }
        return result;
    }

    public static T Get<T>() {
        var result = GetInternal<T>();
        if (result == null) {
            FC.Debug.LogError("Subsystem not found " + typeof(T));
        }
        return result;
    }

    /// <summary>
    /// A found object is registered under T, so later lookups skip the scene search. When nothing
    /// is found, null is returned and no error is logged.
    /// </summary>
    public static T GetOrFind<T>() where T : UnityEngine.Object {
        var result = GetInternal<T>();
        if (result == null) {
            result = UnityEngine.Object.FindObjectOfType<T>();
            if( result != null ) {
                Register(result, false);
            }
        }
        return result;
    }

    /// <summary>
    /// f runs only when T is registered, so no "not found" error is logged. The two-argument form
    /// returns def otherwise.
    /// </summary>
    public static void Map<T>(Action<T> f) {
        if(Exists<T>()) {
            f(Get<T>());
        }
    }
	
	public static TRes Map<T, TRes>(Func<T, TRes> f, TRes def) {
        if(Exists<T>()) {
            return f(Get<T>());
        }
        return def;
    }

    /// <summary>
    /// TryGetValue leaves result null on a miss, so callers treat null as "not registered".
    /// </summary>
    static T GetInternal<T>() {
        object result = null;
        _subsystems.TryGetValue(typeof(T), out result);
        return (T)result;
    }

    static object GetInternal(Type type) {
        object result = null;
        _subsystems.TryGetValue(type, out result);
        return result;
    }
}
