/*
 * Activates the listed objects one at a time on Start, waiting _delay seconds after each one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedActivationAcc : MonoBehaviour
{
    [SerializeField] private List<GameObject> _objects;
    [SerializeField] private float _delay = 0.2f;

    private void Start()
    {
        StartCoroutine(Activate());
    }

    private IEnumerator Activate()
    {
        for (int i = 0, n = _objects.Count; i < n; ++i)
        {
            GameObject obj = _objects[i];
            if (obj != null)
            {
                obj.SetActive(true);
            }
            // The wait runs even for null entries, so each slot keeps its timing. With three
            // objects and a delay of 0.2, activation happens at 0, 0.2 and 0.4 seconds.
            yield return new WaitForSeconds(_delay);
        }
    }
}
