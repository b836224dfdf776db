using UnityEngine;

/// <summary>
/// A theme's own dimming of the bet buttons: while it exists the slot machine leaves the buttons
/// to it. SetAll lights every button up (and makes it usable) or dims them all.
/// </summary>
public class CustomButtonDimBehaviour : MonoBehaviour
{
	public static CustomButtonDimBehaviour _instance;

	public CanvasGroup[] _buttons = new CanvasGroup[0];
	public float _dimAlpha = 0.5f;

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void SetAll(bool enabled)
	{
		for (int i = 0; i < _buttons.Length; i++)
		{
			if (_buttons[i] == null)
			{
				continue;
			}
			_buttons[i].alpha = enabled ? 1f : _dimAlpha;
			_buttons[i].interactable = enabled;
		}
	}
}
