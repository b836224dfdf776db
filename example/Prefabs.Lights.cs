/*
 * Builds the lights wheel selection prefab and attaches it to the Shinobi theme's specific UI.
 * RegisterLights places eight prize positions on a circle and gives the selection one prize prefab
 * per tier, each made by LightsPrize. It then loads the weights text asset and wires the two
 * buttons. Only after that is the selection handed to a new LightsWheelSelectionFreeSpinsStart, so
 * that component gets a prefab with every field already set.
 */
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The lights wheel selection that starts Shinobi's free spins: prizes on eight positions round
	/// the centre, the click-through and skip buttons, and its weights file.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterLights(PrefabFootprintConfig footprint)
		{
			LightsWheelSelection selection = Prefab("lights wheel selection").AddComponent<LightsWheelSelection>();
			GameObject go = selection.gameObject;
			selection._selectionPrizePositions = new Transform[8];
			for (int i = 0; i < 8; i++)
			{
				selection._selectionPrizePositions[i] = Build.Child(go, "Position " + (i + 1)).transform;
				// The positions sit 45 degrees apart on a circle of radius 200, going
				// anticlockwise from the right: i = 0 gives (200, 0), i = 2 gives (0, 200) and i =
				// 4 gives (-200, 0).
				float angle = i * Mathf.PI / 4f;
				selection._selectionPrizePositions[i].localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 200f;
			}
			Build.Set(selection, "_lowPrizePrefab", LightsPrize("low"));
			Build.Set(selection, "_mediumPrizePrefab", LightsPrize("medium"));
			Build.Set(selection, "_highPrizePrefab", LightsPrize("high"));
			selection._weights = Resources.Load<TextAsset>("themes/shinobi-lights");
			selection._clickThroughButton = UiButton(go, "Click Through Button").gameObject;
			// The click-through button calls SkipToSpin and the skip button calls Hide, both on
			// the same selection.
			PersistentCall.Add(selection._clickThroughButton.GetComponent<UnityEngine.UI.Button>(), selection, "SkipToSpin");
			selection._skipButton = UiButton(go, "Skip Button").gameObject;
			PersistentCall.Add(selection._skipButton.GetComponent<UnityEngine.UI.Button>(), selection, "Hide");
			Wired(selection);
			Get("specific ui - shinobi").AddComponent<LightsWheelSelectionFreeSpinsStart>()._selectionPrefab = selection;
		}

		static LightsSelectionPrize LightsPrize(string type)
		{
			return Wired(Prefab("lights selection prize - " + type).AddComponent<LightsSelectionPrize>());
		}
	}
}
