using UnityEngine;

/// <summary>
/// Behaviour for the flippper.
/// </summary>
public class PinballFlipper : MonoBehaviour
{
	[SerializeField] private float _pressedPos = 45f;			// angle (y) from the start when it is being pressed
	[SerializeField] private float _hitStr = 50000.0f;		// strength applied when the flipper fully compressed
	[SerializeField] private float _flipperDamper = 250.0f;	// how quickly it falls back

    public bool _active { get; set; }       // is it being pressed?
    [SerializeField] private float _restPos;// angle (y) from the start when it's at rest

	private HingeJoint _joint;

    // Use this for initialization
    void Start ()
	{
		_joint = GetComponent<HingeJoint> ();
		_joint.useSpring = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		JointSpring spring = new JointSpring ();
		spring.spring = _hitStr;
		spring.damper = _flipperDamper;
		// The spring drives the hinge toward the pressed or rest angle each frame, so releasing
		// the flipper pulls it back with the same strength and damper.
		spring.targetPosition = _active ? _pressedPos : _restPos;

		_joint.spring = spring;
		_joint.useLimits = true;
	}
}
