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
		public Type _targetType;
		public string _method;

		void Awake()
		{
			Component target = _target;
			Type type = target != null ? target.GetType() : _targetType;
			MethodInfo method = type.GetMethod(_method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			GetComponent<Button>().onClick.AddListener(() => method.Invoke(target != null ? target : FindObjectOfType(type), null));
		}

		/// <summary>Makes a click on the button call target's method (public, no arguments).</summary>
		public static void Add(Button button, Component target, string method)
		{
			PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
			call._target = target;
			call._method = method;
		}

		/// <summary>
		/// Makes a click call the method of the live T (one that another prefab or the scene
		/// holds, as the game's managers are), found when the button is clicked.
		/// </summary>
		public static void Add<T>(Button button, string method) where T : Component
		{
			PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
			call._targetType = typeof(T);
			call._method = method;
		}
	}
}
