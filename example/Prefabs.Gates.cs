/*
 * Builds the review, consent, age-gate and e-mail sign-up windows by creating named child objects
 * under each window, storing them in the screen components' fields, and binding clicks to handler
 * methods named by string through PersistentCall.Add or WindowButton. Review also adds the lobby's
 * review and Facebook buttons to the bottom bar, together with the rotator that holds both. Gates
 * builds the consent screen and then calls AgeGate twice, and AgeGate tells the digit gate from
 * the range gate only by the length of the label array. Tooltip is the shared helper that builds
 * each hint for the sign-up.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The review (the questionnaire after a big win, the rating screen and the lobby's review
	/// button), a new player's consent and age gates, and the e-mail sign-up.
	/// </summary>
	public static partial class Prefabs
	{
		/// <summary>
		/// "rate-us" is loaded two ways: as a plain window (the questionnaire, which the window
		/// manager finds on the prefab and which shows its root) and as a full-screen window
		/// (ReviewScreen, which shows itself when it wakes); both sit on the prefab, each with its
		/// own buttons.
		/// </summary>
		static void Review(PrefabFootprintConfig footprint)
		{
			// The question and both answers sit under the window's _root, which is switched off at
			// the end of this block.
			ReviewQuestionnaireScreen questionnaire = Window<ReviewQuestionnaireScreen>(footprint.rateUs);
			GameObject root = questionnaire._root.gameObject;
			Build.Text(root, "Question");
			WindowButton(root, "Yes Button", questionnaire, "YesPressed");
			WindowButton(root, "No Button", questionnaire, "NoPressed");
			root.SetActive(false);

			// ReviewScreen goes on the questionnaire's own GameObject, so both components share
			// one prefab. Its star, feedback and app-store pages are built as siblings of the
			// questionnaire's root, not inside it.
			ReviewScreen review = questionnaire.gameObject.AddComponent<ReviewScreen>();
			GameObject stars = Build.Child(questionnaire.gameObject, "Star Rating");
			stars.SetActive(false);
			review._starRatingScreen = stars.transform;
			// There are five stars, and star i (0 to 4) passes i + 1 to StarClick, so the third
			// star (i = 2) calls StarClick with 3. The (Image) cast throws if the button's target
			// graphic is some other kind of Graphic.
			review._starImages = new Image[5];
			for (int i = 0; i < 5; i++)
			{
				Button star = UiButton(Build.Child(stars, "Star " + (i + 1)));
				review._starImages[i] = (Image)star.targetGraphic;
				PersistentCall.Add(star, review, "StarClick", i + 1);
			}
			// Submit is split into two objects: an active button bound to
			// SubmitReviewButtonPressed that starts hidden, and an inactive image with no handler,
			// stored in the field as spelled, _submutButtonInactive.
			review._submitButtonActive = Build.Child(stars, "Submit Button");
			PersistentCall.Add(UiButton(review._submitButtonActive), review, "SubmitReviewButtonPressed");
			review._submitButtonActive.SetActive(false);
			review._submutButtonInactive = Build.Child<Image>(stars, "Submit Button Inactive").gameObject;
			// The coin text's transform also serves as the spew origin, so coins leave from where
			// the amount is shown.
			review._coinValueText = Build.Text(stars, "Coins");
			review._coinSpewTransform = review._coinValueText.transform;
			// Each page comes from ReviewPage with one button. The app-store page then gets a
			// second, Later button directly below.
			review._feedbackScreen = ReviewPage(questionnaire.gameObject, "Feedback", review, "Feedback Button", "FeedbackButtonPressed");
			review._appStoreReviewScreen = ReviewPage(questionnaire.gameObject, "App Store Review", review, "Review Button", "ReviewButtonPressed");
			PersistentCall.Add(UiButton(Build.Child(review._appStoreReviewScreen.gameObject, "Later Button")), review, "LaterButtonPressed");
			// Close is a child of the prefab root rather than of any page, so hiding a page does
			// not hide it.
			PersistentCall.Add(UiButton(Build.Child(questionnaire.gameObject, "Close Button")), review, "CloseButtonPressed");

			GameObject bottomBar = Get(footprint.bottomBar);
			// The lobby button is its own click target (OnClick). The rotator added to the bar
			// holds this button and the Facebook button, which calls the rotator instead.
			ReviewButtonLobby lobbyButton = Build.Child<ReviewButtonLobby>(bottomBar, "Review Button");
			PersistentCall.Add(UiButton(lobbyButton.gameObject), lobbyButton, "OnClick");
			LobbyBottomBarButtonRotator rotator = bottomBar.AddComponent<LobbyBottomBarButtonRotator>();
			rotator._reviewButton = lobbyButton;
			rotator._facebookButton = Build.Child(bottomBar, "Facebook Button");
			PersistentCall.Add(UiButton(rotator._facebookButton), rotator, "ClickedFacebookButton");
		}

		/// <summary>
		/// Makes an inactive child page whose single button calls the given method on review, and
		/// returns the page's transform for the screen's page field.
		/// </summary>
		static Transform ReviewPage(GameObject parent, string name, ReviewScreen review, string button, string method)
		{
			GameObject page = Build.Child(parent, name);
			page.SetActive(false);
			PersistentCall.Add(UiButton(Build.Child(page, button)), review, method);
			return page.transform;
		}

		/// <summary>The consent gate and the age gate, typed (digits) or by ranges (the tuning's "ageGateRanges" flag).</summary>
		static void Gates(PrefabFootprintConfig footprint)
		{
			ConsentGateScreen consent = Window<ConsentGateScreen>(footprint.consentGateScreen);
			// Cleared on both gates here and in AgeGate.
			consent._tryCloseFromBackClick = false;
			GameObject root = consent._root.gameObject;
			Build.Text(root, "Body");
			Build.Set(consent, "_toggleAccept", Build.Child<Toggle>(root, "Accept Toggle"));
			// The tooltip starts at alpha 0, so it is invisible when the window opens. Its
			// CanvasGroup is what the screen receives as _tooltipCG.
			CanvasGroup tooltip = Build.Child<CanvasGroup>(root, "Tooltip");
			tooltip.alpha = 0f;
			Build.Text(tooltip.gameObject, "Text");
			Build.Set(consent, "_tooltipCG", tooltip);
			Build.Set(consent, "_privacyPolicyURL", "http://www.gamestudio.example/mprivacy");
			Build.Set(consent, "_termsOfUseURL", "http://www.gamestudio.example/mterms");
			WindowButton(root, "Accept Button", consent, "ButtonAcceptClicked");
			WindowButton(root, "Privacy Policy Button", consent, "ButtonPrivacyPolicyClicked");
			WindowButton(root, "Terms Of Use Button", consent, "ButtonTermsOfUseClicked");

			// Ten labels make a digit gate; the six range labels make AgeGate take the range path.
			AgeGate(footprint.ageGate, new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" });
			AgeGate(footprint.ageGateRanges, new[] { "1", "13", "18", "25", "35", "50" });
		}

		/// <summary>An age gate: one button a digit, or (without OK and Clear) one a range, named by its lowest age.</summary>
		static void AgeGate(string name, string[] digits)
		{
			// Any length other than ten selects ranges, so a digit list needs exactly ten entries.
			// Nine or eleven labels would build a range gate, and the six-label list gives ranges
			// = true.
			bool ranges = digits.Length != 10;
			AgeGateScreen gate = Window<AgeGateScreen>(name);
			gate._tryCloseFromBackClick = false;
			GameObject root = gate._root.gameObject;
			Build.Set(gate, "_useAgeRanges", ranges);
			Build.Set(gate, "_ageText", Build.Text(root, "Age"));
			GameObject error = Build.Child(root, "Error");
			// The error panel starts hidden. Both messages are set here as strings for the screen
			// to show in _errorText.
			error.SetActive(false);
			Build.Set(gate, "_errorPanel", (RectTransform)error.transform);
			Build.Set(gate, "_errorText", Build.Text(error, "Text"));
			Build.Set(gate, "_errorMessage", "Please enter your age.");
			Build.Set(gate, "_errorMessageUnderage", "Sorry, you are too young to play.");
			Build.Set(gate, "_closeButton", WindowButton(root, "Close Button", gate, "CloseButton"));
			List<AgeGateScreen.DigitButton> buttons = new List<AgeGateScreen.DigitButton>();
			// Digit and range buttons get no target or method. The screen receives them only
			// through _digitButtons, each paired with its label, and objects are named "Digit 7"
			// or "Range 13".
			foreach (string digit in digits)
				buttons.Add(new AgeGateScreen.DigitButton { _digit = digit, _button = WindowButton(root, (ranges ? "Range " : "Digit ") + digit, null, null) });
			Build.Set(gate, "_digitButtons", buttons);
			// A range gate stops here, so _okButton, _clearButton and both toggles stay unset on
			// it.
			if (ranges)
				return;
			// OK and Clear, like the digits, are given no handler here.
			Build.Set(gate, "_okButton", WindowButton(root, "OK Button", null, null));
			Build.Set(gate, "_clearButton", WindowButton(root, "Clear Button", null, null));
			Build.Set(gate, "_maleToggle", Build.Child<Toggle>(root, "Male Toggle"));
			Build.Set(gate, "_femaleToggle", Build.Child<Toggle>(root, "Female Toggle"));
		}

		/// <summary>The e-mail sign-up: the address, the agreement toggle, a hint for each, the reward.</summary>
		static void EmailSignup(string name)
		{
			EmailSignupScreen email = Window<EmailSignupScreen>(name);
			GameObject root = email._root.gameObject;
			Build.Set(email, "_textCoinReward", Build.Text(root, "Reward"));
			Build.Set(email, "_inputField", Build.Child<TMP_InputField>(root, "Email Input"));
			Build.Set(email, "_toggle", Build.Child<Toggle>(root, "Agree Toggle"));
			// The subscribe label is a child of the button and is stored on its own as
			// _textSubscribe.
			Button subscribe = WindowButton(root, "Subscribe Button", email, "ButtonSubscribeClicked");
			Build.Set(email, "_textSubscribe", Build.Text(subscribe.gameObject, "Label"));
			Build.Set(email, "_buttonFacebook", WindowButton(root, "Facebook Button", email, "ButtonFacebookClicked"));
			// Each hint is a separate Tooltip from the helper below, one for the address and one
			// for the toggle.
			Build.Set(email, "_validEmailTooltip", Tooltip(root, "Email Tooltip"));
			Build.Set(email, "_toggleTooltip", Tooltip(root, "Toggle Tooltip"));
			WindowButton(root, "Close Button", email, "ButtonCloseClicked");
		}

		/// <summary>
		/// Makes a child that is itself a button, and puts a Tooltip and a new CanvasGroup on that
		/// same object. Both are stored in the Tooltip, and the click is bound to the Tooltip's own
		/// ButtonOnClick, so tapping the hint drives its own component.
		/// </summary>
		static Tooltip Tooltip(GameObject parent, string name)
		{
			GameObject go = Build.Child(parent, name);
			Button button = UiButton(go);
			Tooltip tooltip = go.AddComponent<Tooltip>();
			Build.Set(tooltip, "_button", button);
			Build.Set(tooltip, "_cg", go.AddComponent<CanvasGroup>());
			Build.Text(go, "Text");
			PersistentCall.Add(button, tooltip, "ButtonOnClick");
			return tooltip;
		}
	}
}
