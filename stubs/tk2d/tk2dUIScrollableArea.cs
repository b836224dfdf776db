// Stand-in for 2D Toolkit (tk2dUIScrollableArea): a scroll area keeping its scroll value and lengths and moving its content.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes { XAxis, YAxis }

	public GameObject contentContainer;
	public Axes scrollAxes = Axes.YAxis;

	private float _value;
	private float _contentLength;
	private float _visibleAreaLength = 1f;

	/// <summary>The scroll position from 0 (start) to 1 (end); setting it moves the content.</summary>
	public float Value
	{
		get { return _value; }
		set
		{
			float clamped = Mathf.Clamp01(value);
			if (clamped == _value)
				return;
			_value = clamped;
			OnScrollMethod();
		}
	}

	public float ContentLength
	{
		get { return _contentLength; }
		set { _contentLength = Mathf.Max(0f, value); }
	}

	public float VisibleAreaLength
	{
		get { return _visibleAreaLength; }
		set { _visibleAreaLength = value; }
	}

	/// <summary>
	/// Runs whenever Value changes: moves the content so that the part at Value is in view
	/// (left or up by Value times the length that does not fit).
	/// </summary>
	protected virtual void OnScrollMethod()
	{
		if (contentContainer == null)
			return;
		float offset = _value * Mathf.Max(0f, _contentLength - _visibleAreaLength);
		Transform t = contentContainer.transform;
		Vector3 position = t.localPosition;
		if (scrollAxes == Axes.XAxis)
			position.x = -offset;
		else
			position.y = offset;
		t.localPosition = position;
	}
}
