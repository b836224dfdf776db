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
		public bool _hasInt;
		public int _int;

		void Awake()
		{
			Component target = _target;
			object[] args = _argument != null ? new object[] { _argument } : _hasInt ? new object[] { _int } : null;
			Type[] types = args != null ? new[] { args[0].GetType() } : Type.EmptyTypes;
			// as Unity's persistent calls, a method that is not public is found too
			MethodInfo method = target.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
			UnityEditor.Events.UnityEventTools.AddPersistentListener(GetComponent<Button>().onClick, () => method.Invoke(target, args));
		}

		/// <summary>Makes a click on the button call target's method (no arguments).</summary>
		public static void Add(Button button, Component target, string method)
		{
			PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
			call._target = target;
			call._method = method;
		}

		/// <summary>Makes a click call target's method with the int argument the saved call keeps.</summary>
		public static void Add(Button button, Component target, string method, int argument)
		{
			Add(button, target, method);
			PersistentCall call = button.GetComponent<PersistentCall>();
			call._hasInt = true;
			call._int = argument;
		}

		/// <summary>Makes a click call target's method with the one object argument the saved call names.</summary>
		public static void Add(Button button, Component target, string method, UnityEngine.Object argument)
		{
			Add(button, target, method);
			button.GetComponent<PersistentCall>()._argument = argument;
		}
	}
}
