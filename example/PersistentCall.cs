using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// A button's click call as a saved prefab keeps it (a persistent listener): when the object
	/// wakes, the named method of the target joins the button's onClick, with the one argument the
	/// saved call keeps (an object or a whole number) and the method's defaults for the rest. A copy
	/// of the prefab calls its own copy of the target; a target of a scene's type is the live
	/// manager of that type (the UI manager), as a button of another prefab reaches it.
	/// </summary>
	public class PersistentCall : MonoBehaviour
	{
		public Component _target;
		public Type _sceneTarget;
		public string _method;
		public UnityEngine.Object _argument;
		public bool _hasInt;
		public int _int;

		void Awake()
		{
			object argument = _argument != null ? _argument : _hasInt ? (object)_int : null;
			UnityEditor.Events.UnityEventTools.AddPersistentListener(GetComponent<Button>().onClick, () => Call(argument));
		}

		void Call(object argument)
		{
			object target = _target != null ? _target : FindObjectOfType(_sceneTarget);
			// as Unity's persistent calls, a method that is not public is found too
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != _method || (argument == null ? parameters.Length > 0 && !parameters[0].IsOptional : parameters.Length == 0 || !parameters[0].ParameterType.IsInstanceOfType(argument)))
					continue;
				object[] args = new object[parameters.Length];
				for (int i = 0; i < args.Length; i++)
					args[i] = i == 0 && argument != null ? argument : parameters[i].DefaultValue;
				method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
				return;
			}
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

		/// <summary>Makes a click call the method of the live manager of that type, with the argument given.</summary>
		public static void Add(Button button, Type sceneTarget, string method, UnityEngine.Object argument = null)
		{
			PersistentCall call = button.gameObject.AddComponent<PersistentCall>();
			call._sceneTarget = sceneTarget;
			call._method = method;
			call._argument = argument;
		}
	}
}
