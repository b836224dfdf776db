/*
 * Shows and hides through a Mecanim "show" bool and reports completion in one of two ways. With no
 * AnimationEventsListener the callback runs at once; with one, it is stored and runs when the
 * animation sends a "show" or "hide" event. While _animating is set, further Show or Hide calls
 * are ignored, so their callbacks never run.
 */
using DG.Tweening;
using System;

using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimationEventsListener))]
public class MechanimCustomAnimator : CustomAnimator
{
	public Animator _animator { get; private set; }
	public AnimationEventsListener _eventListener { get; private set; }
    private Action _showCb;
    private Action _hideCb;
	/// <summary>
	/// Set by Show or Hide and cleared only by the matching animation event; without a listener
	/// nothing clears it, so only the first call takes effect.
	/// </summary>
	private bool _animating;

	private void Awake()
	{
		_animator = GetComponent<Animator>();
		_eventListener = GetComponent<AnimationEventsListener>();
		if (_eventListener != null)
			_eventListener.OnEventReceived += OnEventReceived;
	}

	public override void Show(AnimatedBehaviour ui, System.Action completeCb, params object[] data)
    {
		if (!_animating)
		{
			_animator.SetBool("show", true);
			_animating = true;

			if (_eventListener == null)
			{
				if (completeCb != null)
					completeCb.Invoke();
			}
			else
			{
				// Replaces any earlier stored callback; it runs on every later "show" event until
				// it is replaced.
				_showCb = completeCb;
			}
		}
    }

	public override void Hide(AnimatedBehaviour ui, System.Action completeCb, params object[] data)
    {
		if (!_animating)
		{
			_animator.SetBool("show", false);
			_animating = true;

			if (_eventListener == null)
			{
				if (completeCb != null)
					completeCb.Invoke();
			}
			else
			{
				_hideCb = completeCb;
			}
		}
    }

	private void OnEventReceived(string eventName)
	{
		switch(eventName)
		{
		case "show":
			_animating = false;
			if (_showCb != null)
				_showCb();
			break;
		case "hide":
			_animating = false;
			if (_hideCb != null)
				_hideCb();
			break;
		}
	}
}
