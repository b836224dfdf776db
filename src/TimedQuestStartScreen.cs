/*
 * The start window for a timed quest. It shows the quest quantity as seconds, and StartCountdown
 * fades out the intro texts and runs a 3, 2, 1, spin fade sequence before hiding the window.
 * Hiding the window, however it is triggered, starts the quest timer and greys the bet buttons.
 */
using DG.Tweening;
using UnityEngine;

public class TimedQuestStartScreen : WindowV2
{
	public CanvasGroup _startTexts;
	public TextBoxProxy _secondsText;
	public TextBoxProxy _oneText;
	public TextBoxProxy _twoText;
	public TextBoxProxy _threeText;
	public TextBoxProxy _spinText;
	public GameObject _continueButton;
	
	private void Awake()
	{
		// Awake requires QuestManager.instance and a current quest to already exist.
		_secondsText.text = QuestManager.instance.GetCurrentQuest()._quantity.ToString("N0") + " seconds";
	}
	
	public void StartCountdown()
	{
		// The call is ignored unless the window is currently shown.
		if (!_isShown)
			return;

		_continueButton.SetActive(false);
		
		float fadeInTime = 0.2f;
		float fadeOutTime = 0.4f;
		
		// The steps run back to back: 0.4s for the intro fade, then 0.2s in and 0.4s out for each
		// number, then 0.2s in and 0.3s out for spin, so about 2.7s in total.
		Sequence seq = DOTween.Sequence();
		seq.Append(_startTexts.DOFade(0, fadeOutTime)).
			Append(_threeText.DOFade(1, fadeInTime).SetEase(Ease.OutQuint)).
			Append(_threeText.DOFade(0, fadeOutTime)).
			Append(_twoText.DOFade(1, fadeInTime).SetEase(Ease.OutQuint)).
			Append(_twoText.DOFade(0, fadeOutTime)).
			Append(_oneText.DOFade(1, fadeInTime).SetEase(Ease.OutQuint)).
			Append(_oneText.DOFade(0, fadeOutTime)).
			Append(_spinText.DOFade(1, fadeInTime).SetEase(Ease.OutQuint)).
			Append(_spinText.DOFade(0, 0.3f).SetEase(Ease.InQuint)).
			OnComplete(() => {
				TryHide();
			});
	}
	
	protected override void OnAfterHide()
	{
		base.OnAfterHide();
		QuestManager.instance.StartTimerForTimedQuest();
		UiManager.instance.SetBetButtonsGrey(true);
	}
}
