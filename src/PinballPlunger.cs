using UnityEngine;

/// <summary>
/// Behaviour for the plunger in the pinball.
/// </summary>
public class PinballPlunger : MonoBehaviour
{
	private PinballGame _game;				// game reference. Used to read settings.
    private PinballPlungerTrigger _trigger;	// trigger that detects the ball.
    private bool _prevActive;               // is the object meant to by active?
    private bool _ballReady;                // is there a ball around?

    public float _power { get; private set; }	// current power that will be applied on the next shot.
	/// <summary>
	/// Maps power into 0..1 for the UI; dividing by zero occurs if min equals max.
	/// </summary>
	public float _powerNormalized { get { return (_power - _game._power._min) / (_game._power._max - _game._power._min); } }	// normalized value for the UI.
    public bool _active { get; set; }   // is the thing being pressed?

    public void Init(PinballGame game)
	{
		_game = game;
		_trigger = _game._env._obj._trigger;
	}

    private void Update()
    {
        if (_trigger == null || _game == null)
        {
            return;
        }

        if (_trigger._balls.Count > 0)
        {
            _ballReady = true;
            if (_active)
            {
                // increase the power
                _power += (_game._power._max - _game._power._min) * Time.deltaTime;
                _power = Mathf.Clamp(_power, _game._power._min, _game._power._max);
            }

            // is it being released?
            if (!_active && _prevActive)
            {
                // change force on the ball.
                foreach (Collider c in _trigger._balls)
                {
                    PinballBall b = c.GetComponent<PinballBall>();
                    b._rb.AddForce(_game._env._obj._ballForce.forward * _power, ForceMode.Impulse);
                }
            }
        }
        else
        {
            _ballReady = false;
            // Power resets only once the ball leaves the lane, so a shot that falls back keeps its
            // last power.
            _power = 0;
        }

        _prevActive = _active;
    }
}
