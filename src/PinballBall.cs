using System;
using UnityEngine;

/// <summary>
/// The pinball ball: reports every active prize it touches, and dies (once) when it drains or
/// falls below the table.
/// </summary>
public class PinballBall : MonoBehaviour
{
	public const string TAG_DRAIN = "Drain";

	public Rigidbody _rb;
	public float _killHeight = -20f;

	public event Action<PinballBall, PinballPrize> OnPrizeHit;
	public event Action<PinballBall> OnDie;

	private bool _dead;

	void Awake()
	{
		if (_rb == null)
		{
			_rb = GetComponent<Rigidbody>();
		}
	}

	void Update()
	{
		if (transform.position.y < _killHeight)
		{
			Die();
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		Touch(collision.gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		Touch(other.gameObject);
	}

	private void Touch(GameObject other)
	{
		var tag = other.GetComponent<CustomTag>();
		if (tag != null && tag._tag == TAG_DRAIN)
		{
			Die();
			return;
		}
		var prize = other.GetComponent<PinballPrize>();
		if (prize != null && prize._active && OnPrizeHit != null)
		{
			OnPrizeHit(this, prize);
		}
	}

	private void Die()
	{
		if (_dead)
		{
			return;
		}
		_dead = true;
		if (OnDie != null)
		{
			OnDie(this);
		}
	}
}
