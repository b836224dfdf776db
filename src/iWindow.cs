/*
 * Window contract covering hiding, focus changes, close callbacks, top-bar visibility and
 * black-state behaviour.
 */
using UnityEngine;

public interface iWindow
{
	void SetBlackStatus(bool status);
	bool StillShowTopBar();
	void Hide();
	void HideImmediately();
	bool CanCloseFromBlackClick();
	bool Shown();
	void AddOnCloseCallback(System.Action cb);
	bool IsBlackEnabled();
	void LostFocus();
	void GainedFocus();
	bool HasCustomPendingSkuMessage();
}
