using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// A held button's calls as a saved event trigger keeps them: the named method of the target
	/// gets true when the pointer goes down on the button and false when it lifts.
	/// </summary>
	public class PressCall : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public Component _target;
		public string _method;

		public void OnPointerDown(PointerEventData data) { Call(true); }

		public void OnPointerUp(PointerEventData data) { Call(false); }

		void Call(bool pressed)
		{
			_target.GetType().GetMethod(_method).Invoke(_target, new object[] { pressed });
		}

		public static void Add(Button button, Component target, string method)
		{
			PressCall call = button.gameObject.AddComponent<PressCall>();
			call._target = target;
			call._method = method;
		}
	}
}
