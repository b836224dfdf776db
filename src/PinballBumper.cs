/*
 * A pinball bumper. When a collider tagged as the ball enters, it pushes the ball's rigidbody away
 * from the bumper's centre, punches the visual's scale and raises OnHit with itself and the
 * collision.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A pinball bumper: it kicks the ball away from its centre and reports the hit.
/// </summary>
public class PinballBumper : MonoBehaviour
{
	public float _kickForce = 8f;
	public Transform _visual;
	public float _punch = 0.15f;

	public event Action<PinballBumper, Collision> OnHit;

	void OnCollisionEnter(Collision collision)
	{
		var tag = collision.gameObject.GetComponent<CustomTag>();
		if (tag == null || tag._tag != PinballGame.TAG_BALL)
		{
			return;
		}
		var ball = collision.gameObject.GetComponent<PinballBall>();
		if (ball != null && ball._rb != null)
		{
			Vector3 away = collision.transform.position - transform.position;
			// The vertical part is dropped so the kick stays level. A ball exactly above the
			// centre gets a zero vector, which is skipped rather than normalised.
			away.y = 0f;
			if (away.sqrMagnitude > 0f)
			{
				// The impulse is the same size whatever the impact speed, only its direction
				// depends on where the ball hit.
				ball._rb.AddForce(away.normalized * _kickForce, ForceMode.Impulse);
			}
		}
		if (_visual != null)
		{
			// Completing any running punch first resets the scale, so rapid hits do not pile up
			// and distort the visual.
			_visual.DOKill(true);
			_visual.DOPunchScale(Vector3.one * _punch, 0.2f, 1, 0f);
		}
		// Raised for every tagged hit, even when the ball has no PinballBall or rigidbody to push.
		if (OnHit != null)
		{
			OnHit(this, collision);
		}
	}
}
