/*
 * Logs an error-level message each time this component is enabled or disabled, which makes its
 * lifecycle visible in the log.
 */
using UnityEngine;

public class ActiveAlert : MonoBehaviour
{
    private void OnEnable()
    {
        FC.Debug.LogError("I'm enabled!");
    }

    private void OnDisable()
    {
        FC.Debug.LogError("I'm disabled!!");
    }
}
