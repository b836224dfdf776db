/*
 * Base start-screen window that implements iWindow with empty or default members: it hides the top
 * bar, ignores background clicks and the black overlay, and reports its shown state from _shown,
 * all for subclasses to override.
 */
using UnityEngine;
using System;

public class StaticFeatureStartScreen : MonoBehaviour, iWindow {

	protected bool _shown;

	public virtual void SetBlackStatus(bool status){}

	public virtual bool StillShowTopBar() { return false; } // forever jackpots in corner don't need top bar, but lobbies etc do

	public virtual void Show(bool autoDestroy = false) {}
	public virtual void Hide() {}
	public virtual void HideImmediately() {}
	public virtual bool CanCloseFromBlackClick() { return false; }
	public virtual bool Shown() { return _shown; }
	public virtual void AddOnCloseCallback(Action cb) {}
	public virtual bool IsBlackEnabled() { return false; }
	public virtual void LostFocus() {}
	public virtual void GainedFocus() {}

	public virtual bool HasCustomPendingSkuMessage() { return false; }
}
