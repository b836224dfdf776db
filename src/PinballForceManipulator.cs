using UnityEngine;

/// <summary>
/// This is a ridiculously specific class. It controls the behavior of a force field when triggered.
/// </summary>
public class PinballForceManipulator : MonoBehaviour
{
    public enum Action
    {
        EnablesForce,   // mostly used for toggling forces.
        DisablesForce
    }

    [SerializeField]
    private PinballForceField _force;   // the thing being controlled.
    [SerializeField]
    private Action _action;             // what should it do?

    private void Start()
    {
        if (_force == null)
        {
            Debug.LogError("Force is null");
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (_force == null)
        {
            return;
        }

        CustomTag t = other.GetComponent<CustomTag>();
        if (t == null)
        {
            return;
        }

        if (t._tag != "Ball")
        {
            return;
        }

        // Only the collider is toggled; the force field's own timer can later enable it again.
        switch (_action)
        {
            case Action.EnablesForce:
                _force._collider.enabled = true;
                break;
            case Action.DisablesForce:
                _force._collider.enabled = false;
                break;
        }
    }
}
