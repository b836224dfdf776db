// Stand-in for the Spine runtime (SkeletonAnimation): a skeleton whose AnimationState runs on the frame loop by Time.deltaTime.
using Spine;
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer
{
	public float timeScale = 1f;
	public bool loop;
	[SerializeField] private string _animationName;

	[System.NonSerialized] public Spine.AnimationState state;

	/// <summary>The animation playing on track 0; setting it plays it there (looping as loop says) or clears the track.</summary>
	public string AnimationName
	{
		get
		{
			TrackEntry entry = state == null ? null : state.GetCurrent(0);
			return entry == null ? null : entry.Animation.Name;
		}
		set
		{
			if (_animationName == value)
				return;
			_animationName = value;
			if (state == null)
				return;
			if (string.IsNullOrEmpty(value))
				state.ClearTrack(0);
			else
				state.SetAnimation(0, value, loop);
		}
	}

	/// <summary>Builds a fresh skeleton and animation state (handlers on the old state are dropped) and starts the set animation.</summary>
	public override void Reset()
	{
		base.Reset();
		state = new Spine.AnimationState();
		state._data = skeletonDataAsset;
		if (!string.IsNullOrEmpty(_animationName))
		{
			state.SetAnimation(0, _animationName, loop);
			Update(0f);
		}
	}

	public virtual void Update()
	{
		Update(Time.deltaTime);
	}

	public virtual void Update(float deltaTime)
	{
		if (state == null)
			return;
		deltaTime *= timeScale;
		state.Update(deltaTime);
		state.Apply(skeleton);
	}

	/// <summary>Plays animationName (the set AnimationName when null) on track 0 at the given speed.</summary>
	public static void PlayAnimation(SkeletonAnimation animation, bool loop, string animationName = null, float timeScale = 1f)
	{
		if (animation == null || animation.state == null)
			return;
		string name = string.IsNullOrEmpty(animationName) ? animation._animationName : animationName;
		if (string.IsNullOrEmpty(name))
			return;
		TrackEntry entry = animation.state.SetAnimation(0, name, loop);
		entry.TimeScale = timeScale;
	}
}
