using System.Collections;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// An animation clip's events as a saved animator holds them: when the object is switched on,
	/// and each time the trigger that replays the clip is set on its animator, the target's
	/// methods are called at their times (seconds from the clip's start).
	/// </summary>
	public class ClipEvents : MonoBehaviour
	{
		public Component _target;
		public string[] _methods;
		public float[] _times;
		public string _replayTrigger;
		public bool _triggerOnly;

		void OnEnable()
		{
			if (!_triggerOnly)
				StartCoroutine(Play());
		}

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			if (!string.IsNullOrEmpty(_replayTrigger) && animator.GetBool(_replayTrigger))
			{
				animator.ResetTrigger(_replayTrigger);
				StopAllCoroutines();
				StartCoroutine(Play());
			}
		}

		IEnumerator Play()
		{
			float at = 0f;
			for (int i = 0; i < _methods.Length; i++)
			{
				yield return new WaitForSeconds(_times[i] - at);
				at = _times[i];
				_target.SendMessage(_methods[i]);
			}
		}

		public static ClipEvents Add(GameObject go, Component target, string replayTrigger, params object[] methodsAndTimes)
		{
			ClipEvents events = go.AddComponent<ClipEvents>();
			events._target = target;
			events._replayTrigger = replayTrigger;
			events._methods = new string[methodsAndTimes.Length / 2];
			events._times = new float[methodsAndTimes.Length / 2];
			for (int i = 0; i < events._methods.Length; i++)
			{
				events._methods[i] = (string)methodsAndTimes[i * 2];
				events._times[i] = (float)methodsAndTimes[i * 2 + 1];
			}
			return events;
		}
	}
}
