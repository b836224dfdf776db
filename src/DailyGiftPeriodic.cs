/*
 * Replays a non-looping hit animation on a skeleton animation at a fixed period of whole game
 * seconds, shifted by _offset.
 */
using UnityEngine;

public class DailyGiftPeriodic : MonoBehaviour {

	[SerializeField] SkeletonAnimation _anim;
	// interval between invokes
	[SerializeField]
	int _interval = 3;
	[SerializeField]
	string _hitAnimationName = "hit";
	[SerializeField]
	int _offset = 0;
	float _lastTimePlayed;
    // Update is called once per frame
    void Update()
    {
		long currTimestampSeconds = (long)Time.time;

		long res = (currTimestampSeconds + _offset) % _interval;

		// Fires when the whole second plus the offset is a multiple of the interval and more than
		// one interval has passed; with interval 3 and offset 1 it plays near seconds 5, 8 and 11.
		if (res == 0 && (Time.time - _lastTimePlayed) > _interval)
		{
			_lastTimePlayed = Time.time;
			PlayAnimation();
		}
	}

	void PlayAnimation()
    {
		_anim.Reset();
		
		if (_anim.state != null)
		{
			_anim.state.ClearTracks();
			_anim.state.AddAnimation(0, _hitAnimationName, false, 0);
		}
		else
		{
			_anim.AnimationName = _hitAnimationName;
		}
	}
}
