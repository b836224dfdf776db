/*
 * Builds the mastery stars shown in the machine UI and the window they open. RegisterMastery first
 * adds a MasteryStarsView under slot-machine-ui with three star images, three star effects and a
 * slider with its text, and wires its button to OpenMasterStarsWindow on that view. It then builds
 * the window prefab named by the footprint, whose close button calls CloseButtonOnClick. The view
 * and the window each hold the per-star parts in arrays of three, indexed 0 to 2 by star.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// Mastery stars: the machine UI's stars for the theme, whose tap opens the mastery stars
	/// window (the theme's mastery level, the wins that earn each star, the theme's win record).
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterMastery(PrefabFootprintConfig footprint)
		{
			GameObject ui = Get("slot-machine-ui");
			MasteryStarsView view = Build.Child<MasteryStarsView>(ui, "Mastery Stars");
			view._uiRoot = Build.Child(view.gameObject, "Root");
			// The stars are kept in order, so index 0 is "Star 1", and _starGetVfx follows the
			// same order.
			view._starImages = new[] { Build.Child<Image>(view._uiRoot, "Star 1"), Build.Child<Image>(view._uiRoot, "Star 2"), Build.Child<Image>(view._uiRoot, "Star 3") };
			view._boxImage = Build.Child<Image>(view._uiRoot, "Box");
			view._starGetVfx = new[] { Build.Child(view._uiRoot, "Star Vfx 1"), Build.Child(view._uiRoot, "Star Vfx 2"), Build.Child(view._uiRoot, "Star Vfx 3") };
			view._starGetSlider = Build.Child(view._uiRoot, "Slider").transform;
			view._starGetSliderText = Build.Child<TextMeshProUGUI>(view._starGetSlider.gameObject, "Text");
			view._starsSpritePerLevel = new Sprite[3];
			Press(view._uiRoot, "Button", view, "OpenMasterStarsWindow");

			GameObject go = Prefab(footprint.masteryStarsWindow, true);
			GameObject root = Build.Child(go, "Root");
			MasteryStarsWindow w = go.AddComponent<MasteryStarsWindow>();
			w._themeNameText = Build.Child<TextMeshProUGUI>(root, "Theme");
			w._masterLevelText = Build.Child<TextMeshProUGUI>(root, "Level");
			w._masterLevelCompletedText = Build.Child<TextMeshProUGUI>(root, "Level Completed");
			w._starImages = new Image[3];
			w._vfxPerStar = new GameObject[3];
			w._winAmountTexts = new TextMeshProUGUI[3];
			// Each pass fills one star slot in all three arrays, so a star's image, effect and win
			// text share an index: i = 0 gives "Star 1", "Star Vfx 1" and "Win 1".
			for (int i = 0; i < 3; i++)
			{
				w._starImages[i] = Build.Child<Image>(root, "Star " + (i + 1));
				w._vfxPerStar[i] = Build.Child(root, "Star Vfx " + (i + 1));
				w._winAmountTexts[i] = Build.Child<TextMeshProUGUI>(root, "Win " + (i + 1));
			}
			w._noWinYetText = Build.Child(root, "No Win Yet");
			w._winRecordTexts = Build.Child(root, "Win Record");
			// The record text is a child of the Win Record object, so activating or deactivating
			// _winRecordTexts shows or hides the text with it.
			w._winRecordText = Build.Child<TextMeshProUGUI>(w._winRecordTexts, "Text");
			w._starsSpritePerLevel = new Sprite[3];
			w._spriteAssetsPerLevel = new TMP_SpriteAsset[3];
			w._animTime = 0.2f;
			Press(root, "Close Button", w, "CloseButtonOnClick");
		}
	}
}
