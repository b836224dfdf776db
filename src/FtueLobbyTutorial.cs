/*
 * Runs a first-time lobby tutorial. It resets the total credit display, then adds four steps after
 * the base steps: the initial coin grant, the hourly bonus collect, the bonus timer, and the first
 * theme's card. After the window hides, it enters that theme once the window manager is unblocked.
 * Each step pairs a begin action with an exit action and uses the exit delay from its dialog
 * entry. The steps read _dialogs at indexes 0, 1, 2 and 4, so the array needs at least five
 * entries.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FtueLobbyTutorial : TutorialBaseWindow
{
	[Serializable]
	public class DialogInfo
	{
		public Vector2 _pos;
		public Vector2 _size;
		public float _extraExitTime;
		
		[TextArea]
		public string _text;
		public string _buttonText;
	}

	public GameObject _overlayButton;
	public Image _characterImage;
	public Transform _sideFlipRoot;
	public DialogInfo[] _dialogs;
	public FCSoundClip _coinLoop;
	public GameObject _okayButton;
	public TextBoxProxy _okayButtonText;

	public static bool WillShowTutorial()
	{
		// The tutorial applies only while the saved spin count is zero or less.
		return DataPersister.instance._data.numSpins <= 0;
	}

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow();
		// The first step's exit adds the saved coin count back onto this display, passing the same
		// 1.5 s value that the coin loop sound plays for.
		CreditBalance.instanceTotalCredits.Reset();
	}

	protected override void CreateSteps()
	{
		base.CreateSteps();
		System.Action beginAction = () =>
		{
			HideRevealArea(true);
			ShowDialogWithInfo(_dialogs[0]);

			// The overlay button is on only for steps that show a dialog alone, and each of those
			// steps' exits turns it off again.
			_overlayButton.SetActive(true);
		};
		System.Action exitAction = () =>
		{
			_overlayButton.SetActive(false);

			HideDialogueBox(false);
			RevealArea(CreditBalance.instanceTotalCredits.GetComponent<RectTransform>(), new Vector2(50f, 50f), true);
			CreditBalance.instanceTotalCredits.AddCredits(DataPersister.instance._data.numCoins, false, false, CreditBalanceModel.Giver.SlotMachineWin, string.Empty, 0.0, 1.5f, false, false);
			AudioPlayer.instance.PlaySoundEffectForTime(_coinLoop, 1.5f, null, null, 1f, false);
		};
		string note = "0 - initial coins";
		_steps.Add(new TutorialStep(beginAction, exitAction, _dialogs[0]._extraExitTime, note));
		
		beginAction = () =>
		{
			ShowDialogWithInfo(_dialogs[1]);

			// The revealed area is centred 30 units above the bonus object's position.
			RevealArea(HourlyStepBonus.instance.transform.position + new Vector3(0f, 30f), new Vector2(500f, 130f), true);
		};
		exitAction = () =>
		{
			HideDialogueBox(false);
			HideAlphaLayer();

			_characterImage.DOFade(0f, _revealScaleTime);

			// The exit of this step triggers the bonus collect itself.
			HourlyStepBonus.instance.ButtonClicked();
		};
		note = "1 - hourly bonus collect";
		_steps.Add(new TutorialStep(beginAction, exitAction, _dialogs[1]._extraExitTime, note));
		
		beginAction = () =>
		{
			// SwitchCharacterSides flips sides on every call, so this step runs it once, and only
			// on wide screens.
			if (Brain._widescreen)
			{
				SwitchCharacterSides();
			}

			ShowAlphaLayer();
			_characterImage.DOFade(1f, _revealScaleTime);

			ShowDialogWithInfo(_dialogs[2]);

			_overlayButton.SetActive(true);
		};
		exitAction = () =>
		{
			_overlayButton.SetActive(false);

			HideRevealArea(false);
			HideDialogueBox(false);
		};
		note = "2 - hourly bonus timer";
		_steps.Add(new TutorialStep(beginAction, exitAction, _dialogs[2]._extraExitTime, note));
		
		beginAction = () =>
		{
			ShowDialogWithInfo(_dialogs[4]);

			RevealButton(UILobby.instance.GetLobbyCard(UiManager.GetFirstTheme())._button, new Vector2(60f, 110f), false, null, true);
		};
		exitAction = () =>
		{
			HideDialogueBox(false);
			TryHide(false);
		};
		note = "4 - enter theme";
		_steps.Add(new TutorialStep(beginAction, exitAction, _dialogs[4]._extraExitTime, note));
	}

	protected override void OnAfterHide()
	{
		base.OnAfterHide();

		var themeId = UiManager.GetFirstTheme();
		// Polls the condition, so the theme is entered only once no window blocks.
		HelperMethods.CallAfterCondition(() => { UiManager.instance.EnterThemeWhenReady(themeId); }, () => { return !WindowManager.instance.IsBlocked(); });
	}

	void ShowDialogWithInfo(DialogInfo info)
	{
		ShowDialogueBox(info._pos, info._text, true, info._size, true);
		// The okay button shows only when the dialog entry has button text.
		_okayButton.gameObject.SetActive(info._buttonText.IsNotEmpty());
		_okayButtonText.text = info._buttonText;
	}

	void SwitchCharacterSides()
	{
		// Negating x mirrors each object, so two calls restore the first orientation. The y and z
		// scales are forced to 1.
		_sideFlipRoot.localScale = new Vector3(_sideFlipRoot.localScale.x * -1f, 1f, 1f);
		_tutorialDialogue._text.transform.localScale = new Vector3(_tutorialDialogue._text.transform.localScale.x * -1f, 1f, 1f);
		_characterImage.transform.localScale = new Vector3(_characterImage.transform.localScale.x * -1f, 1f, 1f);
		_okayButton.transform.localScale = new Vector3(_okayButton.transform.localScale.x * -1f, 1f, 1f);
	}
}
