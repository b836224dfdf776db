/*
 * Spawns a copy of the assigned button under the slot machine's custom bet area root on Awake and
 * destroys that copy with this wrapper.
 */
using UnityEngine;

public class CustomBetAreaUIWrapper : MonoBehaviour
{
	public GameObject _button;
	private GameObject _instantiatedButton;
	
	void Awake()
	{
		var t = FCUtils.InstantiateAsChild(_button.transform, SlotMachine.instance._uiManagerSlotMachine._customBetAreaUiRoot, false);
		_instantiatedButton = t.gameObject;
	}
	
	void OnDestroy()
	{
		if (_instantiatedButton != null)
		{
			Destroy(_instantiatedButton);
		}
	}
}
