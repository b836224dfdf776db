using UnityEngine;
using DG.Tweening;

/// <summary>
/// Behaves similarly to a drop target, disappering and then reappearing after moving through.
/// </summary>
public class PinballDropTarget : MonoBehaviour
{
    public System.Action<PinballDropTarget> OnShow; // triggered when the target shows itself back
    [SerializeField] private Transform _hiddenPos;  // transform for the position it goes when destroyed. If empty, default is 3 points below the start
    [SerializeField] private float _activationTime = 30;    // time it stays destroyed

    /// <summary>
    /// True only while the countdown runs; a target with no activation time is never reported as
    /// hidden even when moved down.
    /// </summary>
    public bool _hidden { get { return _time > 0; } }
    public Vector3 _initialPosition { get; private set; }
    public Vector3 _hiddenPosition { get; private set; }

    private float _time;
    private const float _hideAnimTime = 0.5f;
    private const float _hideDelay = 0.1f;
    private const float _showAnimTime = 0.5f;

    private void Awake()
    {
        // initialize both positions.
        _initialPosition = transform.position;
        if (_hiddenPos != null)
        {
            _hiddenPosition = _hiddenPos.position;
        }
        else
        {
            // default to 3 points below.
            _hiddenPosition = transform.position + new Vector3(0, -3, 0);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // verify it collides with a correct tag.
        CustomTag t = collision.gameObject.GetComponent<CustomTag>();
        if (t == null)
        {
            return;
        }

        // make sure it is the ball.
        switch (t._tag)
        {
            case "Ball":
                // move anim.
                transform.DOMove(_hiddenPosition, _hideAnimTime).SetDelay(_hideDelay);
                // start timer.
                if (_activationTime > 0)
                {
                    // A second hit while still hidden restarts the countdown from the full time,
                    // so the target stays down longer.
                    _time = _activationTime;
                }
                break;   
        }
    }

    private void Update()
    {
        // while it isn't reset, count the time.
        if (_time > 0)
        {
            _time -= Time.deltaTime;
            // when it is 0, move back.
            if (_time <= 0)
            {
                // OnShow is raised in the same frame the timer runs out, so listeners already see
                // this target as not hidden while the others are still counted as hidden.
                transform.DOMove(_initialPosition, _showAnimTime);
                if (OnShow != null)
                {
                    OnShow(this);
                }
            }
        }
    }
}
