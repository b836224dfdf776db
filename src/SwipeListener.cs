/*
 * Polls mouse button 0 every frame and records where the press began. On release it measures the
 * delta in screen pixels and raises OnSwipe once, along the larger axis.
 */
using System;
using UnityEngine;

/// <summary>
/// Reports a swipe (press, drag at least _minDistance pixels, release) in its main direction.
/// </summary>
public class SwipeListener : MonoBehaviour
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    public float _minDistance = 50f;

    public event Action<Direction> OnSwipe;

    Vector3 _pressPosition;
    bool _pressed;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _pressed = true;
            _pressPosition = Input.mousePosition;
        }
        else if (_pressed && Input.GetMouseButtonUp(0))
        {
            _pressed = false;
            Vector3 delta = Input.mousePosition - _pressPosition;
            // Short drags, and releases with no listener, report nothing.
            if (delta.magnitude < _minDistance || OnSwipe == null)
            {
                return;
            }
            // Ties go to the horizontal axis: a delta of (60, -60) reports Right. Screen y grows
            // upward, so a negative y is Down.
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
            {
                OnSwipe(delta.x < 0f ? Direction.Left : Direction.Right);
            }
            else
            {
                OnSwipe(delta.y < 0f ? Direction.Down : Direction.Up);
            }
        }
    }
}
