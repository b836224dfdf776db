/*
 * Gives each subclass one shared component instance, found in the scene or created on first access
 * and kept across scene loads. Subclasses that override Awake must call this base Awake so the
 * instance is registered.
 */
using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    // Internal instance of this monobehaviour
    private static T m_Instance;

    // Pubic static accessor of our singleton
    public static T Instance
    {
        get
        {
            // Casting to object compares references only and skips Unity's destroyed-object check,
            // so once the field is set the lookup is skipped.
            if ((object)m_Instance != null)
            {
                return m_Instance;
            }
            m_Instance = FindObjectOfType(typeof(T)) as T;
            if (m_Instance == null)
            {
                // We need to instanciate by our self
                m_Instance = new GameObject(typeof(T).ToString(), typeof(T)).GetComponent<T>();
                if (m_Instance == null)
                {
                    ZENLANIX.Debug.LogError("MonoSingleton: Problem during the creation of " + typeof(T).ToString());
                }
            }
            return m_Instance;
        }
    }

    // This should be called if the monobehaviour overrides awake
    protected virtual void Awake()
    {
        // Only the first instance to wake registers itself and survives scene loads; later
        // instances leave the registered one in place.
        if (m_Instance == null)
        {
            // Let's register our object
            m_Instance = this as T;
            // Preserve the singleton between level loading
            DontDestroyOnLoad(gameObject);
        }
    }

    // This avoid our singleton
    // to leak when we stop playing
    protected virtual void OnApplicationQuit()
    {
        m_Instance = null;
    }
}
