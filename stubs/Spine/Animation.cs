// Stand-in for the Spine runtime (Spine.Animation): a named animation, its duration and the events keyed in it.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		/// <summary>
		/// No art is shipped, so an animation lasts this plain default, in seconds (or up to its
		/// last keyed event, which the skeleton's data names).
		/// </summary>
		public const float DefaultDuration = 1f;

		private readonly string _name;
		public readonly float duration;
		internal readonly List<KeyValuePair<float, string>> _events;

		public Animation(string name, float duration)
			: this(name, duration, new List<KeyValuePair<float, string>>())
		{
		}

		internal Animation(string name, float duration, List<KeyValuePair<float, string>> events)
		{
			_name = name;
			this.duration = duration;
			_events = events;
		}

		public string Name
		{
			get { return _name; }
		}

		public string name
		{
			get { return _name; }
		}
	}
}
