/*
 * Hides a list of objects as soon as the component wakes, then shows them again after either one
 * frame or a set number of seconds. By default this runs from Start. With _activateOnStart off,
 * the objects stay hidden until a caller invokes Activate. The list can also be rebuilt from the
 * particle systems and sprite masks found under a given object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedActivation : MonoBehaviour
{
    public List<GameObject> _objects;
    public float _delay;
    public bool _waitForOneFrame = true;
    public bool _activateOnStart = true;

    private void Awake()
    {
        // Awake runs before Start, so the objects are already hidden before any activation
        // coroutine is started.
        DeactivateObjects();
    }

    private void Start()
    {
        if (_activateOnStart)
            Activate();
    }

    public void Activate()
    {
        StartCoroutine(ActivateCor());
    }

    private IEnumerator ActivateCor()
    {
        // Yielding a plain value makes the coroutine wait one frame. When _waitForOneFrame is set,
        // _delay is ignored entirely.
        if (_waitForOneFrame)
        {
            yield return 1;
        }
        else
        {
            yield return new WaitForSeconds(_delay);
        }

        for (int i = 0, count = _objects.Count; i < count; ++i)
        {
            GameObject obj = _objects[i];
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Replaces any existing list rather than appending to it. Only currently active components are
    /// collected, and this includes any on obj itself.
    /// </summary>
    public void AutoFillArrayWithMasksAndParticles(GameObject obj)
    {
        _objects = new List<GameObject>();

        ParticleSystem[] psytems = obj.GetComponentsInChildren<ParticleSystem>(false);
        foreach (ParticleSystem p in psytems)
        {
            _objects.Add(p.gameObject);
        }

        // A GameObject holding both a particle system and a sprite mask ends up in the list twice,
        // which is harmless for SetActive.
        SpriteMask[] colliders = obj.GetComponentsInChildren<SpriteMask>(false);
        foreach (SpriteMask c in colliders)
        {
            _objects.Add(c.gameObject);
        }
    }

    public void DeactivateObjects()
    {
        for (int i = 0, count = _objects.Count; i < count; ++i)
        {
            GameObject obj = _objects[i];
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }
}
