/*
 * Pushes a ball's rigidbody along forceDirection, turned into world space, while it is inside this
 * trigger. The push happens once on entry when _applyOnEnter is set, and otherwise on every
 * trigger stay. When _activationTime is positive, a leaving ball switches off the collider and the
 * mesh renderer. Update then counts _time down and turns them back on.
 */
using UnityEngine;

public class PinballForceField : MonoBehaviour
{
    public float hoverForce;
    public float _activationTime;
    public bool _applyOnEnter;
    public ForceMode _forceMode = ForceMode.Acceleration;
    public Vector3 forceDirection = Vector3.forward;
    public bool _applyForceBasedOnDirection = true;

    public Collider _collider { get; private set; }

    private MeshRenderer _mr;
    private bool _mrWasEnabled;
    private float _time;

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _mr = GetComponent<MeshRenderer>();
        if (_mr != null)
        {
            _mrWasEnabled = _mr.enabled;
        }
    }

    private void Update()
    {
        // _time starts at 0, so on the first frame this block runs once. It re-enables the
        // collider and restores the renderer, then _time stays negative until the next exit.
        if (_time >= 0 && _activationTime > 0)
        {
            _time -= Time.deltaTime;
            if (_time <= 0)
            {
                _collider.enabled = true;
                if (_mr != null)
                {
                    _mr.enabled = _mrWasEnabled;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (_applyOnEnter)
        {
            Apply(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (!_applyOnEnter)
        {
            Apply(other);
        }
    }

    private void Apply(Collider other)
    {
        CustomTag t = other.GetComponent<CustomTag>();
        if (t == null || t._tag != "Ball")
        {
            return;
        }

        Rigidbody rb = other.GetComponent<Rigidbody>();
        if (rb != null)
        {
            if (_applyForceBasedOnDirection)
            {
                // The velocity check reads only the local z axis, whatever forceDirection is, so a
                // ball moving against the field's forward gets no push.
                if (transform.InverseTransformVector(rb.velocity).z > 0)
                {
                    rb.AddForce(transform.TransformDirection(forceDirection) * hoverForce, _forceMode);
                }
            }
            else
            {
                rb.AddForce(transform.TransformDirection(forceDirection) * hoverForce, _forceMode);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        CustomTag t = other.GetComponent<CustomTag>();
        if (t == null || t._tag != "Ball")
        {
            return;
        }

        if (_activationTime > 0)
        {
            _time = _activationTime;
            // With the collider off, no enter, stay or exit events fire until Update restores it.
            _collider.enabled = false;
            if (_mr != null)
            {
                _mr.enabled = false;
            }
        }
    }
}
