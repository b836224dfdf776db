/*
 * Counts elapsed time and, after _delay seconds, destroys its GameObject through the overridable
 * DoDestroy, along with every entry of _objects. Trigger forces this on the next frame. When
 * _destroyIfDisabled is set, disabling the component destroys everything at once instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayedDestruction : MonoBehaviour
{
    public bool _destroyIfDisabled = false;

    private float _time;
    public float _delay = 2f;
    public List<GameObject> _objects = new List<GameObject>();

    private void Update()
    {
        _time += Time.deltaTime;
        if (_time >= _delay)
        {
            // Unity's Destroy takes effect at the end of the frame, so this branch runs on every
            // frame until the destruction actually happens.
            DoDestroy();

            foreach (GameObject go in _objects)
            {
                Destroy(go);
            }
        }
    }

    public void Trigger()
    {
        _time = _delay;
    }

    private void OnDisable()
    {
        if (_destroyIfDisabled)
        {
            Destroy(gameObject);
            foreach (GameObject go in _objects)
            {
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Subclasses override this to change how the owning GameObject goes away. The listed _objects
    /// are still destroyed directly by Update.
    /// </summary>
    protected virtual void DoDestroy()
    {
        Destroy(gameObject);
    }
}
