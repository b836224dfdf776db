// Stand-in for the deltaDNA SDK (DeltaDNA.DDNA): records the events it is given and logs them; there is no collect server to send them to.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA
	{
		private static DDNA _instance;
		private readonly List<GameEvent> _recordedEvents = new List<GameEvent>();

		public static DDNA Instance
		{
			get
			{
				if (_instance == null)
					_instance = new DDNA();
				return _instance;
			}
		}

		/// <summary>Every event recorded so far, oldest first.</summary>
		public IList<GameEvent> RecordedEvents
		{
			get { return _recordedEvents.AsReadOnly(); }
		}

		public void StartSDK()
		{
			Debug.Log("DeltaDNA: SDK started");
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			_recordedEvents.Add(gameEvent);
			Debug.Log("DeltaDNA: event " + gameEvent);
		}
	}
}
