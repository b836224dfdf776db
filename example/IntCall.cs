using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// A button's click call with a whole-number argument, as a saved prefab keeps it (a persistent
	/// listener with an int parameter): when the object wakes, the named method joins onClick.
	/// </summary>
	public class IntCall : MonoBehaviour
	{
		public Component _target;
		public string _method;
		public int _argument;

		void Awake()
		{
			Component target = _target;
			System.Reflection.MethodInfo method = target.GetType().GetMethod(_method, new[] { typeof(int) });
			int argument = _argument;
			GetComponent<Button>().onClick.AddListener(() => method.Invoke(target, new object[] { argument }));
		}

		public static void Add(Button button, Component target, string method, int argument)
		{
			IntCall call = button.gameObject.AddComponent<IntCall>();
			call._target = target;
			call._method = method;
			call._argument = argument;
		}
	}

	/// <summary>
	/// A button's click call to the game's manager of a type in the scene (the UI manager), with
	/// the method's default arguments, where a prefab's button reaches a manager's window.
	/// </summary>
	public class SceneCall : MonoBehaviour
	{
		public System.Type _targetType;
		public string _method;

		void Awake()
		{
			GetComponent<Button>().onClick.AddListener(() =>
			{
				System.Reflection.MethodInfo method = _targetType.GetMethod(_method);
				object[] args = new object[method.GetParameters().Length];
				for (int i = 0; i < args.Length; i++)
					args[i] = method.GetParameters()[i].DefaultValue;
				method.Invoke(FindObjectOfType(_targetType), args);
			});
		}

		public static void Add(Button button, System.Type targetType, string method)
		{
			SceneCall call = button.gameObject.AddComponent<SceneCall>();
			call._targetType = targetType;
			call._method = method;
		}
	}
}
