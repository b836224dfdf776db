using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the views that present a custom mechanic. A view lives on the theme's specific UI
/// object: Init runs when it starts, Unload when it is destroyed. The flow asks ShouldRun after the
/// reels stop and then runs RunView.
/// </summary>
public class CustomMechanicsView : MonoBehaviour
{
	private bool _initialised;

	protected virtual void Start()
	{
		if (!_initialised)
		{
			_initialised = true;
			Init();
		}
	}

	protected virtual void OnDestroy()
	{
		if (_initialised)
		{
			_initialised = false;
			Unload();
		}
	}

	protected virtual void Init()
	{
	}

	protected virtual void Unload()
	{
	}

	public virtual bool ShouldRun()
	{
		return false;
	}

	public virtual IEnumerator RunView()
	{
		yield break;
	}
}
