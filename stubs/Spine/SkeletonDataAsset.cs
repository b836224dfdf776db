// Stand-in for the Spine runtime (Spine.Unity.SkeletonDataAsset): the asset a SkeletonRenderer takes its skeleton from; no art is shipped, its skeleton JSON names the animations' keyed events.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		/// <summary>
		/// Spine's skeleton JSON; only its animations' events are read:
		/// {"animations": {"name": {"events": [{"time": 0.2, "name": "Event"}]}}}.
		/// </summary>
		public TextAsset skeletonJSON;

		/// <summary>The animation of that name, with the events keyed in it (an animation lasts at least Animation.DefaultDuration).</summary>
		internal Animation FindAnimation(string name)
		{
			List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
			float duration = Animation.DefaultDuration;
			JToken animation = skeletonJSON == null ? null : JObject.Parse(skeletonJSON.text)["animations"]?[name];
			if (animation != null && animation["events"] != null)
				foreach (JToken e in animation["events"])
				{
					float time = e["time"] != null ? (float)e["time"] : 0f;
					events.Add(new KeyValuePair<float, string>(time, (string)e["name"]));
					duration = Mathf.Max(duration, time);
				}
			return new Animation(name, duration, events);
		}
	}
}
