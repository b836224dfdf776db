// Stand-in for the Spine runtime (Spine.AnimationState): keeps the animation set per track, advances it by the frame's time and raises Start, Event (the events the skeleton's data keys in it), Complete and End.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate Start;
		public event StartEndDelegate End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		private readonly List<TrackEntry> _tracks = new List<TrackEntry>();
		internal Spine.Unity.SkeletonDataAsset _data;
		private float _timeScale = 1f;

		public float TimeScale
		{
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= _tracks.Count)
				return null;
			return _tracks[trackIndex];
		}

		/// <summary>Plays the animation on the track at once, dropping what was queued there.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			ExpandToIndex(trackIndex);
			TrackEntry entry = new TrackEntry(FindAnimation(animationName), loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		/// <summary>
		/// Queues the animation after the last one on the track. A delay of 0 or less starts it
		/// when the one before ends (plus the delay); a positive delay counts from the start of the
		/// one before. On an empty track it plays at once.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry entry = new TrackEntry(FindAnimation(animationName), loop);
			TrackEntry last = ExpandToIndex(trackIndex);
			if (last != null)
			{
				while (last.next != null)
					last = last.next;
				last.next = entry;
				if (delay <= 0f)
					delay += last.endTime;
				entry.delay = delay;
			}
			else
			{
				SetCurrent(trackIndex, entry);
			}
			return entry;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < _tracks.Count; i++)
				ClearTrack(i);
			_tracks.Clear();
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < 0 || trackIndex >= _tracks.Count)
				return;
			TrackEntry current = _tracks[trackIndex];
			if (current == null)
				return;
			_tracks[trackIndex] = null;
			if (End != null)
				End(this, trackIndex);
		}

		/// <summary>
		/// Advances every track by delta (scaled by TimeScale and the entry's own time scale). A
		/// queued entry takes over once its delay has run; a non-looping entry with nothing queued
		/// is cleared the frame after it completed.
		/// </summary>
		public void Update(float delta)
		{
			delta *= _timeScale;
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry current = _tracks[i];
				if (current == null)
					continue;

				current.time += delta * current.timeScale;

				TrackEntry next = current.next;
				if (next != null)
				{
					next.time = current.lastTime - next.delay;
					if (next.time >= 0f)
						SetCurrent(i, next);
				}
				else if (!current.loop && current.lastTime >= current.endTime)
				{
					ClearTrack(i);
				}
			}
		}

		/// <summary>
		/// Raises Event for each event keyed in the animation that the track passed since the last
		/// apply, then Complete when a track reached its end (or, looping, passed the end of
		/// another loop).
		/// </summary>
		public void Apply(Skeleton skeleton)
		{
			for (int i = 0; i < _tracks.Count; i++)
			{
				TrackEntry current = _tracks[i];
				if (current == null)
					continue;

				float time = current.time;
				float lastTime = current.lastTime;
				float endTime = current.endTime;
				bool loop = current.loop;
				if (!loop && time > endTime)
					time = endTime;
				foreach (KeyValuePair<float, string> e in current.animation._events)
				{
					float from = loop && endTime > 0f && lastTime >= 0f ? lastTime % endTime : lastTime;
					float to = loop && endTime > 0f ? time % endTime : time;
					bool passed = from <= to ? from < e.Key && e.Key <= to : from < e.Key || e.Key <= to;
					if (passed && Event != null)
						Event(this, i, new Event(new EventData(e.Value)));
				}

				bool completed = loop
					? endTime > 0f && lastTime % endTime > time % endTime
					: lastTime < endTime && time >= endTime;
				if (completed)
				{
					int count = endTime > 0f ? (int)(time / endTime) : 1;
					current.OnComplete(this, i, count);
					if (Complete != null)
						Complete(this, i, count);
				}

				current.lastTime = current.time;
			}
		}

		private Animation FindAnimation(string name)
		{
			return _data != null ? _data.FindAnimation(name) : new Animation(name, Animation.DefaultDuration);
		}

		private TrackEntry ExpandToIndex(int index)
		{
			while (_tracks.Count <= index)
				_tracks.Add(null);
			return _tracks[index];
		}

		private void SetCurrent(int index, TrackEntry entry)
		{
			TrackEntry current = ExpandToIndex(index);
			_tracks[index] = entry;
			if (current != null && End != null)
				End(this, index);
			if (Start != null)
				Start(this, index);
		}
	}
}
