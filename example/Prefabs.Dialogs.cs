/*
 * Builds the options window and the lobby's dialogs as prefabs in code, then hands off to the
 * review, gates and e-mail builders at the end of RegisterDialogs. Buttons come from WindowButton,
 * which makes a child with an Image and a WindowButton and, when given a target, stores a
 * persistent call to the named method. Toggles use ToggleCall, which resolves its method by name
 * in Awake. The sidebar and top-bar buttons get no instance target and are wired to UiManager
 * methods given by type. Faq also fills footprint.faqData with two categories whose question and
 * answer strings FaqCategory pairs up.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The options window and the game's dialogs (update, downloading and error, generic, FAQ,
	/// cloud sync, device conflict), the tooltip, spinner, side menu and location gate; the review,
	/// the first start's consent and age gates and the e-mail sign-up (Prefabs.Gates.cs).
	/// </summary>
	public static partial class Prefabs
	{
		public static void RegisterDialogs(PrefabFootprintConfig footprint)
		{
			// The top bar comes from Get rather than Prefab, so this method only adds calls to it.
			// Its options button and the sidebar's options button both end at
			// UiManager.OptionsButtonPressed.
			GameObject topBar = Get(footprint.topBar);
			PersistentCall.Add(topBar.GetComponent<LobbyTopBar>()._optionsButton.GetComponent<Button>(), typeof(global::UiManager), "OptionsButtonPressed");
			tk2dFcButtonWrapper menu = Button(topBar, "Menu Button");
			PersistentCall.Add(menu.GetComponent<Button>(), typeof(global::UiManager), "SidebarButtonPressed");

			OptionsScreen options = Window<OptionsScreen>(footprint.options);
			// Each toggle gets a ToggleCall naming a method that takes one bool: SoundToggled or
			// MusicToggled.
			options._soundToggle = Build.Child<Toggle>(options._root.gameObject, "Sound Toggle");
			ToggleCall.Add(options._soundToggle, options, "SoundToggled");
			options._musicToggle = Build.Child<Toggle>(options._root.gameObject, "Music Toggle");
			ToggleCall.Add(options._musicToggle, options, "MusicToggled");
			WindowButton(options._root.gameObject, "Feedback Button", options, "FeedbackPressed");
			WindowButton(options._root.gameObject, "Close Button", options, "CloseButton");

			UpdateDialog update = Window<UpdateDialog>(footprint.update);
			update._title = Build.Text(update._root.gameObject, "Title");
			update._body = Build.Text(update._root.gameObject, "Body");
			WindowButton(update._root.gameObject, "Update Button", update, "UpdatePressed");
			update._laterButton = WindowButton(update._root.gameObject, "Later Button", update, "LaterPressed").gameObject;

			DownloadingAndErrorDialog error = Window<DownloadingAndErrorDialog>(footprint.downloadingAndError);
			GameObject root = error._root.gameObject;
			// Only this dialog's root gets a CanvasScaler.
			root.AddComponent<CanvasScaler>();
			error._title = Build.Text(root, "Title");
			error._mainText = Build.Text(root, "Main Text");
			error._errorText = Build.Text(root, "Error Text");
			error._progressBar = Build.Child<Image>(root, "Progress Bar");
			error._allButtons = Build.Child(root, "Buttons");
			// One Button and Two Buttons are sibling groups under Buttons. Each button's visible
			// text is its Label child, which is kept in the dialog's text fields.
			error._oneButtons = Build.Child(error._allButtons, "One Button");
			error._oneButtonText = Build.Text(WindowButton(error._oneButtons, "Button", error, "OnPress1Button").gameObject, "Label");
			error._twoButtons = Build.Child(error._allButtons, "Two Buttons");
			error._twoButtonText1 = Build.Text(WindowButton(error._twoButtons, "Button 1", error, "OnPress2Button1").gameObject, "Label");
			error._twoButtonText2 = Build.Text(WindowButton(error._twoButtons, "Button 2", error, "OnPress2Button2").gameObject, "Label");
			error._closeButtonX = WindowButton(root, "Close Button", error, "CloseButton").gameObject;

			GenericDialog generic = Window<GenericDialog>(footprint.generic);
			root = generic._root.gameObject;
			generic._title1 = Build.Text(root, "Title");
			generic._bodyText = Build.Text(root, "Body");
			// Yes, No and Close are kept as GameObjects, and the Yes and No labels are stored
			// separately.
			generic._yesButton = WindowButton(root, "Yes Button", generic, "YesButtonClicked").gameObject;
			generic._yesButtonText = Build.Text(generic._yesButton, "Label");
			generic._noButton = WindowButton(root, "No Button", generic, "NoButtonClicked").gameObject;
			generic._noButtonText = Build.Text(generic._noButton, "Label");
			generic._closeButton = WindowButton(root, "Close Button", generic, "CloseButton").gameObject;

			CloudSyncDialog cloud = Window<CloudSyncDialog>(footprint.cloudSync);
			cloud._body1 = Build.Text(cloud._root.gameObject, "This Device");
			cloud._body2 = Build.Text(cloud._root.gameObject, "Cloud");
			WindowButton(cloud._root.gameObject, "Local Button", cloud, "ChooseLocalPressed");
			WindowButton(cloud._root.gameObject, "Cloud Button", cloud, "ChooseCloudPressed");

			DeviceGuidConflictDialog conflict = Window<DeviceGuidConflictDialog>(footprint.deviceGuidConflict);
			// The conflict dialog's body text is built but not stored in any field; only Retry is
			// wired.
			Build.Text(conflict._root.gameObject, "Body");
			WindowButton(conflict._root.gameObject, "Retry Button", conflict, "Retry");

			Faq(footprint);

			GameObject tooltip = Prefab(footprint.tooltip, true);
			tooltip.AddComponent<SmallTooltipBox>()._txt = Build.Text(tooltip, "Text");
			// The spinner is a bare Image and the location gate only a Message text; neither gets
			// a component of its own here.
			Prefab(footprint.spinner, true).AddComponent<Image>();
			Build.Text(Prefab(footprint.locationGate, true), "Message");

			Sidebar sidebar = Window<Sidebar>(footprint.globalSidebar);
			// Sidebar buttons pass a null target so WindowButton adds no call. PersistentCall.Add
			// then binds each button to a UiManager method given by type, not by instance.
			PersistentCall.Add(WindowButton(sidebar._root.gameObject, "Options Button", null, null), typeof(global::UiManager), "OptionsButtonPressed");
			PersistentCall.Add(WindowButton(sidebar._root.gameObject, "FAQ Button", null, null), typeof(global::UiManager), "ShowFaqDialog");
			PersistentCall.Add(WindowButton(sidebar._root.gameObject, "Email Button", null, null), typeof(global::UiManager), "ShowEmailSignupScreen");
			Button setAge = WindowButton(sidebar._root.gameObject, "Set Age Button", null, null);
			// This is the only sidebar button that gets an UnderAgeDisabler, with _isSetAgeButton
			// set to true.
			setAge.gameObject.AddComponent<UnderAgeDisabler>()._isSetAgeButton = true;
			PersistentCall.Add(setAge, typeof(global::UiManager), "ShowAgeGateScreen");
			WindowButton(sidebar._root.gameObject, "Close Button", sidebar, "CloseButton");

			// These three run only after every dialog above is built.
			Review(footprint);
			Gates(footprint);
			EmailSignup(footprint.emailSignupScreen);
		}

		/// <summary>The FAQ window over the footprint's FAQ data: category, question and link buttons, pages.</summary>
		static void Faq(PrefabFootprintConfig footprint)
		{
			// A new FaqData is created on each call and stored on the footprint, replacing
			// whatever faqData it held.
			footprint.faqData = ScriptableObject.CreateInstance<FaqData>();
			// Each FaqCategory call takes a title and then alternating question and answer
			// strings; the four strings give two parts per category.
			footprint.faqData._categories = new List<FaqData.Category>
			{
				FaqCategory("Coins", "How do I get more coins?", "Collect your bonuses, finish quests and play every day.", "Where did my coins go?", "Each spin takes your bet; wins are added when the reels stop."),
				FaqCategory("Account", "How do I keep my progress?", "Your game is saved to the cloud; a new device offers to load it.", "Contact us", "Write to us from the options window."),
			};
			// The FAQ uses a plain WindowV2 and adds FaqWindow beside it on the same object; the
			// Close button targets the WindowV2, not the FaqWindow.
			WindowV2 window = Window<WindowV2>(footprint.faq);
			GameObject root = window._root.gameObject;
			FaqWindow faq = window.gameObject.AddComponent<FaqWindow>();
			RectTransform listView = (RectTransform)Build.Child(root, "List View").transform;
			listView.sizeDelta = new Vector2(900f, 600f);
			// These fields are set through Build.Set with name strings, including _quesitonTitle
			// as spelled, while _faqButtonPrefab and _questionButtonPrefab are assigned directly.
			// A renamed field must be renamed in its string too. The same List View transform
			// fills both _listView and _faqHolder.
			Build.Set(faq, "_listView", listView);
			Build.Set(faq, "_faqHolder", listView);
			Build.Set(faq, "_buttonsRoot", Build.Child(listView.gameObject, "Categories").transform);
			Build.Set(faq, "_pagesRoot", Build.Child(listView.gameObject, "Pages").transform);
			Build.Set(faq, "_linksRoot", Build.Child(listView.gameObject, "Links").transform);
			Build.Set(faq, "_quesitonTitle", Build.Text(listView.gameObject, "Question Title"));
			Build.Set(faq, "_questionBody", Build.Text(listView.gameObject, "Question Body"));
			Build.Set(faq, "_questionBodyCentered", Build.Text(listView.gameObject, "Question Body Centered"));
			// Category and question buttons come from one builder and differ only by prefab name.
			faq._faqButtonPrefab = FaqButton("faq-category-button");
			faq._questionButtonPrefab = FaqButton("faq-question-button");
			GameObject page = Prefab("faq-page", true);
			FaqPage faqPage = page.AddComponent<FaqPage>();
			Build.Set(faqPage, "_title", Build.Text(page, "Title"));
			Build.Set(faqPage, "_buttonsRoot", Build.Child(page, "Questions").transform);
			Build.Set(faq, "_faqPagePrefab", faqPage);
			Build.Set(faq, "_linkButtonPrefab", FaqLink("faq-link-button"));
			Build.Set(faq, "_normalButtonPrefab", FaqLink("faq-normal-button"));
			WindowButton(root, "Close Button", window, "CloseButton");
		}

		/// <summary>
		/// Walks the strings two at a time: index i is a question and i + 1 is its answer. The i +
		/// 1 &lt; Length test drops a trailing odd string, so five strings give two parts and the
		/// fifth is ignored; an empty list gives none.
		/// </summary>
		static FaqData.Category FaqCategory(string title, params string[] questions)
		{
			FaqData.Category category = new FaqData.Category();
			category._title = title;
			for (int i = 0; i + 1 < questions.Length; i += 2)
			{
				FaqData.SectionPart part = new FaqData.SectionPart();
				part._title = questions[i];
				part._body = questions[i + 1];
				// Each part gets an empty tag and an empty link list, never null. The part is
				// added to the list that the new Category already holds in _parts, which the loop
				// does not create.
				part._tag = string.Empty;
				part._links = new List<LinkButton.Data>();
				category._parts.Add(part);
			}
			return category;
		}

		static FaqCategoryButton FaqButton(string name)
		{
			GameObject go = Prefab(name, true);
			// UiButton builds the Image and the Button first, and FaqCategoryButton's _button then
			// points at that same Button.
			Button button = UiButton(go);
			FaqCategoryButton faqButton = go.AddComponent<FaqCategoryButton>();
			Build.Set(faqButton, "_button", button);
			Build.Set(faqButton, "_text", Build.Text(go, "Text"));
			Build.Set(faqButton, "_description", Build.Text(go, "Description"));
			return faqButton;
		}

		static LinkButton FaqLink(string name)
		{
			GameObject go = Prefab(name, true);
			LinkButton link = go.AddComponent<LinkButton>();
			link._button = UiButton(go);
			link._label = Build.Text(go, "Label");
			return link;
		}

		/// <summary>A window's button whose click goes to target's method (none when target is null).</summary>
		static Button WindowButton(GameObject parent, string name, Component target, string method)
		{
			GameObject go = Build.Child(parent, name);
			Image image = go.AddComponent<Image>();
			// The Button added is a WindowButton, so the Button returned is that subclass. Its
			// target graphic is the Image added just before. With a null target the click stays
			// unbound, which lets the sidebar add its own UiManager call afterwards.
			Button button = go.AddComponent<WindowButton>();
			button.targetGraphic = image;
			if (target != null)
				PersistentCall.Add(button, target, method);
			return button;
		}

		static Button UiButton(GameObject go)
		{
			// Adds an Image and a stock UnityEngine.UI.Button to the given object itself, without
			// making a child, and makes the Image the target graphic.
			Image image = go.AddComponent<Image>();
			Button button = go.AddComponent<UnityEngine.UI.Button>();
			button.targetGraphic = image;
			return button;
		}
	}

	/// <summary>A toggle's change as a saved prefab keeps it: target's method gets the new value.</summary>
	public class ToggleCall : MonoBehaviour
	{
		/// <summary>
		/// The target and the method name are plain public fields, so they stay in the saved prefab
		/// and are read back in Awake.
		/// </summary>
		public Component _target;
		public string _method;

		void Awake()
		{
			// The target is copied to a local, so the lambda keeps that reference instead of
			// reading _target again.
			Component target = _target;
			// The method is found once, by name on the target's runtime type, and must take
			// exactly one bool. The listener then passes each new toggle value through reflection.
			MethodInfo method = target.GetType().GetMethod(_method, new[] { typeof(bool) });
			GetComponent<Toggle>().onValueChanged.AddListener(on => method.Invoke(target, new object[] { on }));
		}

		public static void Add(Toggle toggle, Component target, string method)
		{
			// isOn is set to true before the ToggleCall is added, so this change is not routed to
			// the target method by the new component.
			toggle.isOn = true;
			ToggleCall call = toggle.gameObject.AddComponent<ToggleCall>();
			call._target = target;
			call._method = method;
		}
	}
}
