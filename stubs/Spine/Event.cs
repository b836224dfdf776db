// Stand-in for the Spine runtime (Spine.Event, Spine.EventData): an event keyed in an animation and its shared data.
namespace Spine
{
	public class Event
	{
		private readonly EventData _data;

		public Event(EventData data)
		{
			_data = data;
		}

		public EventData Data
		{
			get { return _data; }
		}
	}

	public class EventData
	{
		public readonly string name;

		public EventData(string name)
		{
			this.name = name;
		}
	}
}
