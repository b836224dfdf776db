/*
 * Drives one treasure chest node on a timed quest path. Init shows either the opened static image
 * or the animated chest with its coin and card reward tooltip. It then enables the button only
 * when a click callback is supplied. On click, the node either runs the callback and switches to
 * the opened view at once, or plays the open animation first when treasure anim settings are
 * enabled. In that case it waits the animation's duration, switches views, and then runs the
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TimedEventQuestTreasureNode : MonoBehaviour
{
	[Header("UI")]
	public SkeletonAnimation _anim;
	public GameObject _openStatic;
	public Button _button;
	public GameObject _toolTipRoot;
	public TextBoxProxy _rewardTextCoins;
	public TextBoxProxy _rewardTextCards;
	public string _rewardTextPrefix;

	[Header("Legacy Animation Names")]
	public string _openAnimName;
	public string _openLoopAnimName;

	[Header("Treasure Anim Settings")]
	[SerializeField] private bool _useTreasureAnimSettings;
	[SerializeField] private string _treasureReadyAnimName;
	[SerializeField] private string _treasureOpenAnimName;
	[SerializeField] private float _treasureOpenAnimDuration = 1.167f; //Openning animation plays for 1.167 sec
	
	private System.Action _onClickCb;

	public void Init(bool complete, TimedEventQuestsManager.TimedEventQuestMissionReward reward, System.Action onClick = null)
	{
		if (complete)
		{
			// Complete and Opened
			_button.interactable = false;
			_openStatic.SetActive(true);
			_anim.gameObject.SetActive(false);
			_toolTipRoot.SetActive(false);
		}
		else
		{
			// Locked or unlocked
			_openStatic.SetActive(false);
			_anim.gameObject.SetActive(true);
			_toolTipRoot.SetActive(true);
			// The coin label always shows, as the prefix plus the coin reward with group
			// separators.
			_rewardTextCoins.text = _rewardTextPrefix + reward._coinReward.ToString("N0");
			// The card label is shown only when the card total is positive; otherwise it is
			// hidden.
			if(reward.GetCardTotal() > 0) {
				_rewardTextCards.gameObject.SetActive(true);
				_rewardTextCards.text = _rewardTextPrefix + reward.GetCardTotal().ToString("N0");
			} else {
				_rewardTextCards.gameObject.SetActive(false);
			}
		}

		// Need Init with onClick callback to enable the button
		if (onClick != null)
		{
			// This runs after the state branch, so whether onClick was passed decides the button's
			// interactability for completed nodes too.
			_onClickCb = onClick;
			_button.interactable = true;
		}
		else
		{
			_button.interactable = false;
		}
	}

	public void ShowOpenAnimation()
	{
		// Plays a looping idle animation on track 0; which name is used depends on
		// _useTreasureAnimSettings.
		if (_useTreasureAnimSettings)
			_anim.state.SetAnimation(0, _treasureReadyAnimName, true);
		else
			_anim.state.SetAnimation(0, _openAnimName, true); 
	}
	
	public void OnClick()
	{
		if (_onClickCb != null)
		{
			// Disabling the button first stops a second click from starting the callback or the
			// coroutine again.
			_button.interactable = false;

			if (_useTreasureAnimSettings)
				StartCoroutine(OpenAnimationCor());
			else
			{
				_onClickCb();
				_openStatic.SetActive(true);
				_anim.gameObject.SetActive(false);
				_toolTipRoot.SetActive(false);
			}
		}
	}

	private IEnumerator OpenAnimationCor()
	{
		// The open animation plays once, and the wait uses the configured duration rather than the
		// animation's own end.
		_anim.state.SetAnimation(0, _treasureOpenAnimName, false);
		yield return new WaitForSeconds(_treasureOpenAnimDuration);
		
		_openStatic.SetActive(true);
		_anim.gameObject.SetActive(false);
		_toolTipRoot.SetActive(false);
		_onClickCb();
	}
}
