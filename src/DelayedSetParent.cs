/*
 * Reparents this transform under _newParent, either in Awake or in Start depending on _onAwake. It
 * can wait _delaySeconds first, using HelperMethods.CallAfterDelay.
 */
using UnityEngine;

public class DelayedSetParent : MonoBehaviour
{
    public Transform _newParent;
    public float _delaySeconds;
    public bool _onAwake;
    /// <summary>
    /// Passed to SetParent. When true, the world position is kept; when false, the local position
    /// is kept, so the object moves with the new parent.
    /// </summary>
    public bool _worldPositionStays;

    private void Awake()
    {
        if (_onAwake)
        {
            DoReparent();
        }
    }

    private void Start()
    {
        if (!_onAwake)
        {
            DoReparent();
        }
    }

    private void DoReparent()
    {
        // A delay of zero or less reparents immediately in the same call.
        if (_delaySeconds > 0.0f)
        {
            HelperMethods.CallAfterDelay(() => transform.SetParent(_newParent, _worldPositionStays), _delaySeconds);
        }
        else
        {
            transform.SetParent(_newParent, _worldPositionStays);
        }
    }
}
