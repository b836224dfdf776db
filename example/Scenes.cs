/*
 * Builds the loading and game scenes in code. Each builder creates the root objects, adds
 * components and wires them to each other and to prefabs from Prefabs. It then runs
 * Build.Serialized on every root and only after that activates the roots. BuildLoading hands the
 * persistent object to the loading controller as its _dontDestroyOnLoad target. BuildGame sets up
 * the camera locator, the canvas with the window manager, Brain's components, the prize
 * definitions and the payline controller. It also gives GameLoadingManager the prefabs and scene
 * objects it needs before it wakes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The game's two scenes, as the engine would load them: the loading scene (the loading
	/// background, which loads the settings and the next scene) and the game scene (cameras,
	/// canvas, Brain and its managers, and GameLoadingManager, which loads the rest).
	/// </summary>
	public static class Scenes
	{
		public static void BuildLoading()
		{
			// Holds the attribution component and is the object the loading controller receives as
			// _dontDestroyOnLoad.
			GameObject persistent = Build.SceneObject("Persistent");
			persistent.AddComponent<FCAttribution>();

			GameObject root = Build.SceneObject("Loading Background", true);
			root.AddComponent<Canvas>();
			// The canvas group on the root is the controller's fade target.
			CanvasGroup fade = root.AddComponent<CanvasGroup>();
			Image black = Build.Child<Image>(root, "Black");
			Image logo = Build.Child<Image>(root, "Logo");
			GameObject sliderRoot = Build.Child(root, "Slider Root");
			TextBoxProxy message = Build.Text(root, "Loading Message");

			LoadingBackgroundController controller = root.AddComponent<LoadingBackgroundController>();
			controller._dontDestroyOnLoad = persistent;
			controller._black = black.gameObject;
			controller._logo = logo.gameObject;
			controller._logoImage = logo;
			controller._fadeCanvasGroup = fade;
			controller._sliderRoot = (RectTransform)sliderRoot.transform;
			controller._loadingMessage = message;

			// Activation comes only after every field is set and Serialized has run on both roots.
			Build.Serialized(persistent);
			Build.Serialized(root);
			persistent.SetActive(true);
			root.SetActive(true);
		}

		public static void BuildGame()
		{
			GameObject cameras = Build.SceneObject("Cameras");
			Camera ui = Build.Child<Camera>(cameras, "UI Camera");
			tk2dCamera uiTk2d = ui.gameObject.AddComponent<tk2dCamera>();
			Camera bigText = Build.Child<Camera>(cameras, "Big Text Camera");
			Camera reels = Build.Child<Camera>(cameras, "Reels Camera");
			tk2dCamera reelsTk2d = reels.gameObject.AddComponent<tk2dCamera>();
			Camera reelsOverlay = Build.Child<Camera>(cameras, "Reels Overlay Camera");
			tk2dCamera reelsOverlayTk2d = reelsOverlay.gameObject.AddComponent<tk2dCamera>();
			Camera symbols = Build.Child<Camera>(cameras, "Symbols Camera");
			tk2dCamera symbolsTk2d = symbols.gameObject.AddComponent<tk2dCamera>();
			OffScreenCameras offScreen = Build.Child<OffScreenCameras>(cameras, "Off Screen Cameras");
			// One prefab serves as both the main and the secondary off-screen camera.
			offScreen._cameraPrefab = Prefabs.OffScreenCamera;
			offScreen._secondaryCameraPrefab = Prefabs.OffScreenCamera;
			GameObject root = Build.SceneObject("Root");
			// The locator holds plain Camera references for the UI, big text and symbols cameras,
			// and tk2dCamera references for the UI, reels, reels overlay and symbols cameras. The
			// reels and reels overlay cameras are reachable only through their tk2dCamera.
			CameraLocator locator = cameras.AddComponent<CameraLocator>();
			locator._ui = ui;
			locator._uiTk2d = uiTk2d;
			locator._bigText = bigText;
			locator._reels = reelsTk2d;
			locator._reelsOverlay = reelsOverlayTk2d;
			locator._symbols = symbols;
			locator._symbolsTk2d = symbolsTk2d;
			locator._root = root.transform;

			GameObject canvasObject = Build.SceneObject("Canvas", true);
			Canvas canvas = canvasObject.AddComponent<Canvas>();
			// The canvas draws through the UI camera.
			canvas.worldCamera = ui;
			canvasObject.AddComponent<CanvasScaler>();
			canvasObject.AddComponent<GraphicRaycaster>();
			GameObject windows = Build.Child(canvasObject, "Window Manager");
			// The back click block starts inactive, and its button calls WindowManager's
			// BlackLayerClicked, which is bound by name.
			Image backClick = Build.Child<Image>(windows, "Back Click Block");
			Button backClickButton = backClick.gameObject.AddComponent<Button>();
			backClick.gameObject.SetActive(false);
			WindowManager windowManager = windows.AddComponent<WindowManager>();
			windowManager._backClickBlock = backClick;
			windowManager._backClickButton = backClickButton;
			PersistentCall.Add(backClickButton, windowManager, "BlackLayerClicked");

			GameObject eventSystem = Build.SceneObject("EventSystem");
			eventSystem.AddComponent<EventSystem>();

			GameObject brain = Build.SceneObject("Brain");
			brain.AddComponent<Brain>();
			brain.AddComponent<BrainForPausing>();
			brain.AddComponent<ConsoleLog>();
			brain.AddComponent<RemoteSaves>();
			brain.AddComponent<IapManager>();
			brain.AddComponent<DownloadManager>();

			// Built as its own root, with one child per prize type.
			TreasurePrizeDefinitions prizes = PrizeDefinitions();

			GameObject paylines = Build.SceneObject("Paylines");
			paylines.AddComponent<PaylineController>();

			GameObject loader = Build.SceneObject("Game Loading Manager");
			GameLoadingManager loading = loader.AddComponent<GameLoadingManager>();
			loading._importantStuff = Prefabs.ImportantStuff;
			loading._reelSpinManager = Prefabs.ReelSpinManager;
			// The spew manager is fetched by its footprint name, while the other prefabs are read
			// straight from members of Prefabs.
			loading._spewManager = Prefabs.Get(Prefabs.Footprint.spewManager);
			loading._uiManager = Prefabs.UiManager;
			loading._uiCanvas = canvasObject.transform;
			loading._prizeDef = prizes;
			loading._paylines = paylines;

			// Every root, the prize definitions included, is serialized before any root is
			// activated.
			foreach (GameObject sceneRoot in new[] { cameras, root, canvasObject, eventSystem, brain, prizes.gameObject, paylines, loader })
				Build.Serialized(sceneRoot);

			// Brain and its managers wake first: GameLoadingManager starts the loading in its Awake.
			cameras.SetActive(true);
			root.SetActive(true);
			canvasObject.SetActive(true);
			eventSystem.SetActive(true);
			brain.SetActive(true);
			prizes.gameObject.SetActive(true);
			paylines.SetActive(true);
			loader.SetActive(true);
		}

		/// <summary>One prize definition per prize type, each named after its type.</summary>
		static TreasurePrizeDefinitions PrizeDefinitions()
		{
			GameObject go = Build.SceneObject("Prize Definitions");
			TreasurePrizeDefinitions definitions = go.AddComponent<TreasurePrizeDefinitions>();
			// The array is left empty; the prizes exist only as child objects.
			definitions._prizeDefinitions = new TreasurePrize[0];
			foreach (TreasurePrizeType type in Enum.GetValues(typeof(TreasurePrizeType)))
			{
				// Error and None get no definition, so there is one child for each other member of
				// TreasurePrizeType.
				if (type == TreasurePrizeType.Error || type == TreasurePrizeType.None)
					continue;
				TreasurePrize prize = Build.Child<TreasurePrize>(go, type.ToString());
				prize._type = type;
				// The child's name and _name are both the enum member's name.
				prize._name = type.ToString();
			}
			return definitions;
		}
	}
}
