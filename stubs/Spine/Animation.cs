// Stand-in for the Spine runtime (Spine.Animation): a named animation and its duration.
namespace Spine
{
	public class Animation
	{
		/// <summary>
		/// No skeleton data or art is shipped, so every animation lasts this plain default, in
		/// seconds, and has no keyed events.
		/// </summary>
		public const float DefaultDuration = 1f;

		private readonly string _name;
		public readonly float duration;

		public Animation(string name, float duration)
		{
			_name = name;
			this.duration = duration;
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
