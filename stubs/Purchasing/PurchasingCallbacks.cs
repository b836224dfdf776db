// Stand-in for Unity IAP's callback delivery: store answers reach the listener on a later frame, as from a real store.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	internal sealed class PurchasingCallbacks : MonoBehaviour
	{
		private static PurchasingCallbacks _instance;
		private readonly List<Action> _pending = new List<Action>();

		internal static void Post(Action action)
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("UnityPurchasingCallbacks");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<PurchasingCallbacks>();
			}
			_instance._pending.Add(action);
		}

		void Update()
		{
			if (_pending.Count == 0)
				return;
			Action[] actions = _pending.ToArray();
			_pending.Clear();
			for (int i = 0; i < actions.Length; i++)
				actions[i]();
		}
	}
}
