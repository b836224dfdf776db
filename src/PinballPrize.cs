using UnityEngine;

/// <summary>
/// Prize in the pinball.
/// </summary>
public class PinballPrize : MonoBehaviour
{
    public TreasurePrizeType _prizeType;     // what does it give?
    public float _value;                             // base amount of stuff this gives.
    public float _secondaryValue;                    // secondary value if it's needed.
    public string _groupName;                        // group that this prize belongs to.

    public bool _active { get; set; }                // is the thing touchable?
    public Transform _t { get; private set; }        // aceess to the transform of this thing.
    public int _numOfCollisions { get; private set; }    //how many times has the ball hit this one?

    private float _countDown;                        // time to become active again.
    public float _valueOnOther = -1;                 // either value if is not the first one to be collected                                               
    public float _activationTime = 2;                // how much time it stays deactivated

    private void Awake()
    {
        _active = true;
        _t = transform;
    }

    private void Update()
    {
        if (!_active)
        {
            _countDown -= Time.deltaTime;
            if (_countDown <= 0)
            {
                _active = true;
            }
        }
    }

    /// <summary>
    /// start time to become active again.
    /// </summary>
    public void CountDown()
    {
        _countDown = _activationTime;
    }

    public void IncNumberOfCollisions()
    {
        _numOfCollisions++;
    }

    public float GetValue()
    {
        // The second value applies only from the second hit on, and only when it is zero or more.
        if (_valueOnOther > -1 && _numOfCollisions > 1)
        {
            return _valueOnOther;
        }
        return _value;
    }
}
