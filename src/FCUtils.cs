using UnityEngine;

/// <summary>
/// Object helpers: instantiating under a parent, null-safe activation, rewinding effects.
/// </summary>
public static class FCUtils
{
    // The game's skeletons play on a handful of tracks at most.
    const int MAX_SPINE_TRACKS = 8;

    /// <summary>
    /// A copy of original under parent, keeping the original's local position, rotation and
    /// scale; with resetLocalTransform it sits at the parent's origin instead (scale kept).
    /// </summary>
    public static T InstantiateAsChild<T>(this T original, Transform parent, bool resetLocalTransform = false) where T : Object
    {
        T copy = Object.Instantiate(original, parent, false);
        if (resetLocalTransform)
        {
            Transform t = GetTransform(copy);
            if (t != null)
            {
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
            }
        }
        return copy;
    }

    /// <summary>
    /// A copy of original, without parent, at a world position.
    /// </summary>
    public static T InstantiateAt<T>(T original, Vector3 position) where T : Object
    {
        T copy = Object.Instantiate(original);
        Transform t = GetTransform(copy);
        if (t != null)
        {
            t.position = position;
        }
        return copy;
    }

    /// <summary>
    /// Activates or deactivates the object (a GameObject, or the object a component is on);
    /// does nothing for null.
    /// </summary>
    public static void SafeSetStatus(this Object obj, bool status)
    {
        GameObject go = GetGameObject(obj);
        if (go != null)
        {
            go.SetActive(status);
        }
    }

    /// <summary>
    /// Shows the first object and hides the second.
    /// </summary>
    public static void SafeSetStatusInv(this Object shown, Object hidden)
    {
        SafeSetStatus(shown, true);
        SafeSetStatus(hidden, false);
    }

    public static void GameObjectsSetActive(GameObject[] objects, bool status)
    {
        if (objects == null)
        {
            return;
        }
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i] != null)
            {
                objects[i].SetActive(status);
            }
        }
    }

    /// <summary>
    /// Restarts every particle system below root from the beginning.
    /// </summary>
    public static void RewindParticleSystems(GameObject root)
    {
        if (root == null)
        {
            return;
        }
        ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].Clear(true);
            systems[i].Simulate(0f, true, true);
            if (systems[i].playOnAwake)
            {
                systems[i].Play(true);
            }
        }
    }

    /// <summary>
    /// Puts every Spine animation below root back to the start of what it is playing.
    /// </summary>
    public static void RewindSkeletonAnimations(GameObject root)
    {
        if (root == null)
        {
            return;
        }
        SkeletonAnimation[] skeletons = root.GetComponentsInChildren<SkeletonAnimation>(true);
        for (int i = 0; i < skeletons.Length; i++)
        {
            Spine.AnimationState state = skeletons[i].state;
            if (state == null)
            {
                continue;
            }
            for (int track = 0; track < MAX_SPINE_TRACKS; track++)
            {
                Spine.TrackEntry entry = state.GetCurrent(track);
                if (entry != null)
                {
                    entry.Time = 0f;
                }
            }
        }
    }

    static Transform GetTransform(Object obj)
    {
        GameObject go = GetGameObject(obj);
        return go != null ? go.transform : null;
    }

    static GameObject GetGameObject(Object obj)
    {
        if (obj == null)
        {
            return null;
        }
        GameObject go = obj as GameObject;
        if (go != null)
        {
            return go;
        }
        Component c = obj as Component;
        return c != null ? c.gameObject : null;
    }
}
