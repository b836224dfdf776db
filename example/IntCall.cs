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
}
