/*
 * Copies the target's world position onto this transform every frame. Rotation and scale are left
 * alone. If no target is set, the object stays where it is.
 */
using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    public Transform _posToFollow;

    private Transform _t;

    private void Awake()
    {
        _t = transform;
    }

    private void Update()
    {
        if (_posToFollow != null)
        {
            _t.position = _posToFollow.position;
        }
    }
}
