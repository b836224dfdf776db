using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs HelperMethods' delayed and conditional calls as coroutines on its object, so stopping its
/// coroutines (or destroying the object) cancels every call still waiting.
/// </summary>
public class CallAfterDelayObj : MonoBehaviour
{
    public void CallAfterDelay(Action action, float delay, bool useUnscaledTime)
    {
        StartCoroutine(CallAfterDelayCor(action, delay, useUnscaledTime));
    }

    public void CallAfterCondition(Action action, Func<bool> condition)
    {
        StartCoroutine(CallAfterConditionCor(action, condition));
    }

    IEnumerator CallAfterDelayCor(Action action, float delay, bool useUnscaledTime)
    {
        if (delay > 0f)
        {
            if (useUnscaledTime)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
        }
        else
        {
            yield return null;
        }
        action();
    }

    IEnumerator CallAfterConditionCor(Action action, Func<bool> condition)
    {
        while (condition != null && !condition())
        {
            yield return null;
        }
        action();
    }
}
