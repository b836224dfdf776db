using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// A button's click call as a saved prefab keeps it (a persistent listener): when the object
	/// wakes, the named method of the target joins the button's onClick. A copy of the prefab
	/// calls its own copy of the target.
	/// </summary>
	public class PersistentCall : MonoBehaviour
	{
		public Component _target;
		public string _method;
		public UnityEngine.Object _argument;

		void Awake()
		{
			Component target = _target;
			UnityEngine.Object argument = _argument;
			Type[] types = argument != null ? new[] { argument.GetType() } : Type.EmptyTypes;
			MethodInfo method = target.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public, null, types, null);
			UnityEditor.Events.UnityEventTools.AddPersistentListener(GetComponent<Button>().onClick, () => method.Invoke(target, argument != null ? new object[] { argument } : null));
		}

		/// <summary>Makes a click on the button call target's method (public, no arguments).</summary>
		public static void Add(Button button, Component target, string method)
		{
			PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
			call._target = target;
			call._method = method;
		}

		/// <summary>Makes a click call target's method with the one object argument the saved call names.</summary>
		public static void Add(Button button, Component target, string method, UnityEngine.Object argument)
		{
			Add(button, target, method);
			button.GetComponent<PersistentCall>()._argument = argument;
		}
	}
}
