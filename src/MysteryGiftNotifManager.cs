/*
 * Slides a "next mystery gift" notification in from off screen, holds it, then slides it back out.
 * The view prefab is loaded asynchronously on first Show and displayed from the load callback, and
 * later calls start the coroutine directly. _shown stops a second run while one is playing, and
 * nothing happens without a next gift.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Debug=FC.Debug;


// See MysteryGiftNotification
// See MysteryGiftModel
public static class MysteryGiftNotifManager
{
	static MysteryGiftNotification _view;
	static GameObject              _viewGo;
	static bool                    _loading = false;
	static bool                    _shown   = false;


	public static void Show()
	{
		if(_loading)
			return;

		if((int)MysteryGiftModel._nextGift.lvl <= 0)
			return;

		if(_view == null)
		{
			if(!string.IsNullOrEmpty(GameSettings.instance._footprint.mysteryGiftNotif))
			{
				AsynchronousLoadingManager._instance.RequestGameObjectLoad(GameSettings.instance._footprint.mysteryGiftNotif,
																		   true, OnViewCreated);
			}
		}
		else if(!_shown)
		{
			Brain.instance.StartCoroutine(ShowCor());
		}
	}

	static void OnViewCreated(GameObject go)
	{
		_viewGo = go;
		_view   = go.GetComponentInChildren<MysteryGiftNotification>();

		_viewGo.gameObject.SetActive(false);
		_loading = false;

		Brain.instance.StartCoroutine(ShowCor());
	}

	static IEnumerator ShowCor()
	{
		if(_shown)
			yield break;

		if((int)MysteryGiftModel._nextGift.lvl <= 0)
			yield break;

		_shown = true;

		// Waits while a level-up animation is showing, checking every two frames, then waits one
		// more second.
		while(LevelUpAnimationBase._shown)
		{
			yield return 1;
			yield return 1;
		}

		yield return new WaitForSeconds(1.0f);

		// Init:
		_viewGo.gameObject.SetActive(true);

		// Starts from the off-screen X and tweens to the on-screen X the view recorded in Awake,
		// keeping Y unchanged.
		_view._rootPanel.anchoredPosition = new Vector2(_view._offScreenXPos, _view._rootPanel.anchoredPosition.y);

		_view.SetLevel((int)MysteryGiftModel._nextGift.lvl);

		var tween = DOTween.To(() => _view._rootPanel.anchoredPosition, x => { _view._rootPanel.anchoredPosition = x; },
							   new Vector2(_view._onScreenXPos, _view._rootPanel.anchoredPosition.y), _view._showTime)
						   .SetEase(_view._showEase);

		yield return tween.WaitForCompletion();


		// Show for a few secs:
		yield return new WaitForSeconds(_view._onScreenTime);


		// Hide:
		tween = DOTween.To(() => _view._rootPanel.anchoredPosition, x => { _view._rootPanel.anchoredPosition = x; },
							   new Vector2(_view._offScreenXPos, _view._rootPanel.anchoredPosition.y), _view._hideTime)
						   .SetEase(_view._hideEase);

		yield return tween.WaitForCompletion();


		// The view is deactivated and _shown cleared only after the hide tween completes, so a
		// later Show can run again.
		_viewGo.gameObject.SetActive(false);

		_shown = false;
	}
}
