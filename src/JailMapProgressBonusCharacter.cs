/*
 * Drives a skeleton-animated character on the jail map. A coroutine walks it through a list of
 * waypoints at a constant speed, and short methods switch its track-0 animation between idle,
 * walk, ready and win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class JailMapProgressBonusCharacter : MonoBehaviour
{
	public SkeletonAnimation _anim;
	public string _idleAnimName;
	public string _walkAnimName;
	public string _readyAnimName;
	public string _winAnimName;
	public bool _loopIdleAnim;

	public IEnumerator MoveCharacter(List<Transform> waypoints, float duration)
	{
		_anim.state.SetAnimation(0, _walkAnimName, true);

		// The total path length counts the leg from the current position to the first waypoint,
		// plus each waypoint-to-waypoint leg. An empty list throws here.
		float totalDis = (waypoints[0].position - transform.position).magnitude;
		for (int i = 0; i < waypoints.Count - 1; i++)
		{
			totalDis += (waypoints[i + 1].position - waypoints[i].position).magnitude;
		}

		for (int i = 0; i < waypoints.Count; i++)
		{
			float nextDis = (waypoints[i].position - transform.position).magnitude;
			// Each leg gets a share of the duration equal to its share of the distance, so the
			// speed stays constant. For example, legs of 1 and 3 units with a duration of 2 take
			// 0.5s and 1.5s.
			float stepDuration = nextDis / totalDis * duration;
			Vector3 lookDir = waypoints[i].position - transform.position;
			// Rotates only around Z so the character faces the direction of travel for this leg.
			transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg);
			yield return transform.DOMove(waypoints[i].position, stepDuration).SetEase(Ease.Linear).WaitForCompletion();
		}

		// After the last leg, the facing is taken from the final waypoint's rotation rather than
		// from the travel direction.
		transform.rotation = waypoints[waypoints.Count - 1].rotation;
		ReadyCharacter();

		yield return null;
	}

	public void ReadyCharacter()
	{
		_anim.state.SetAnimation(0, _readyAnimName, false);
	}

	public void WinCharacter()
	{
		_anim.state.SetAnimation(0, _winAnimName, false);
	}

	public void IdleCharacter()
	{
		_anim.state.SetAnimation(0, _idleAnimName, _loopIdleAnim);
	}

}
