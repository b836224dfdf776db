using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A place on a pick game's board: the button a chest is put on and clicked through.
/// </summary>
public class PickGameButton : MonoBehaviour
{
	public Button _button;

	void Awake()
	{
		if (_button == null)
		{
			_button = GetComponent<Button>();
		}
	}
}
