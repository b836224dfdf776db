/*
 * Deactivates its own GameObject _delay seconds after it was last enabled. The timer restarts on
 * every enable, so the object can be reused.
 */
using UnityEngine;

public class DelayedDeactivation : MonoBehaviour
{
    private float _time;
    public float _delay = 2f;

    private void Update()
    {
        _time += Time.deltaTime;
        if (_time >= _delay)
        {
            gameObject.SetActive(false);
        }
    }

    public void Trigger()
    {
        // Jumping the timer to the threshold makes the next Update deactivate the object.
        _time = _delay;
    }

    private void OnEnable()
    {
        _time = 0f;
    }
}
