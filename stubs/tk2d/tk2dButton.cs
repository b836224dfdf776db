// Stand-in for 2D Toolkit (tk2dButton): a button raising its events when clicked.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public event ButtonHandlerDelegate ButtonDownEvent;

	/// <summary>A press on the button: raises ButtonDownEvent when the button is enabled and active.</summary>
	public void Click()
	{
		if (!enabled || !gameObject.activeInHierarchy)
			return;
		if (ButtonDownEvent != null)
			ButtonDownEvent(this);
	}
}
