/*
 * Keeps the colliders tagged as the ball that are currently inside this trigger, so callers can
 * test _balls.Count and act on each listed ball.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Detects the ball around for the plunger
/// </summary>
public class PinballPlungerTrigger : MonoBehaviour
{
    private const string BALL_TAG = "Ball";

    public List<Collider> _balls { get; private set; }

    private void Awake()
    {
        _balls = new List<Collider>();
    }

    void OnTriggerEnter(Collider other)
    {
        CustomTag t = other.GetComponent<CustomTag>();
        if (t != null)
        {
            switch (t._tag)
            {
                case BALL_TAG:
                    // Entering twice without an exit lists the collider twice, and each exit
                    // removes one entry.
                    _balls.Add(other);
                    break;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        CustomTag t = other.GetComponent<CustomTag>();
        if (t != null)
        {
            switch (t._tag)
            {
                case BALL_TAG:
                    _balls.Remove(other);
                    break;
            }
        }
    }
}
