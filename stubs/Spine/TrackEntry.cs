// Stand-in for the Spine runtime (Spine.TrackEntry): one animation playing or queued on a track.
namespace Spine
{
	public class TrackEntry
	{
		public event AnimationState.CompleteDelegate Complete;

		public readonly Animation animation;
		internal TrackEntry next;
		internal readonly bool loop;
		internal float delay;
		internal float time;
		internal float lastTime = -1f;
		internal readonly float endTime;
		internal float timeScale = 1f;

		internal TrackEntry(Animation animation, bool loop)
		{
			this.animation = animation;
			this.loop = loop;
			endTime = animation.duration;
		}

		public Animation Animation
		{
			get { return animation; }
		}

		public float Time
		{
			get { return time; }
			set { time = value; }
		}

		public float TimeScale
		{
			get { return timeScale; }
			set { timeScale = value; }
		}

		internal void OnComplete(AnimationState state, int index, int loopCount)
		{
			if (Complete != null)
				Complete(state, index, loopCount);
		}
	}
}
