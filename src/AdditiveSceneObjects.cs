/*
 * Ties this object's lifetime to the slot machine. Awake subscribes to
 * SlotMachine.instance.OnBeforeDisable, so SlotMachine.instance must exist before this object
 * wakes. When that event fires, the object destroys itself. Its OnDestroy then unsubscribes and
 * also destroys every non-null entry of _destroyObjs.
 */
using System;
using UnityEngine;

public class AdditiveSceneObjects : MonoBehaviour
{
    public GameObject[] _destroyObjs;

    private void Awake()
    {
        SlotMachine.instance.OnBeforeDisable += Destroy;
    }

    private void Destroy()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnBeforeDisable -= Destroy;

        if (this == null || gameObject == null)
        {
            return;
        }

        for (int i = 0; i < _destroyObjs.Length; ++i)
        {
            if (_destroyObjs[i] != null)
            {
                GameObject obj = _destroyObjs[i];
                if (obj != null)
                {
                    UnityEngine.Object.Destroy(obj);
                }
            }
        }   
    }
}
