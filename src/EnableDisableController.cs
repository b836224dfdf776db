/*
 * Each time the object is enabled, it immediately sets every listed object to _initialValue. Then,
 * after one frame or _delay seconds, it sets them to _finalValue. With the defaults (initial
 * false, final true), the listed objects are hidden on enable and shown again a frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnableDisableController : MonoBehaviour
{
    [SerializeField] 
    List<GameObject> _objects;
    [SerializeField]
    bool _initialValue;
    [SerializeField]
    float _delay;
    [SerializeField]
    bool _finalValue = true;
    [SerializeField]
    bool _waitForOneFrame = true;

    private void OnEnable()
    {
        // With useDelay false the coroutine never yields, so this call applies the initial state
        // before the next line even starts.
        Activate(_initialValue, false);
        Activate(_finalValue, true);
    }

    private void Activate(bool status, bool useDelay)
    {
        StartCoroutine(ActivateCor(status, useDelay));
    }

    private IEnumerator ActivateCor(bool status, bool useDelay)
    {
        if (useDelay)
        {
            // One-frame waiting takes precedence, so _delay only matters when _waitForOneFrame is
            // off.
            if (_waitForOneFrame)
            {
                yield return 1;
            }
            else
            {
                yield return new WaitForSeconds(_delay);
            }
        }

        for (int i = 0, count = _objects.Count; i < count; ++i)
        {
            FCUtils.SafeSetStatus(_objects[i], status);
        }
    }
}
