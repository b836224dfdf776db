using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The themes that carry the game's custom mechanics: each theme's mechanics container holds
	/// its mechanics and their view flows, and its specific UI object the views they read.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterThemes(PrefabFootprintConfig footprint)
		{
			AlteredBeast();
		}

		static SymbolValue[] Symbols(params SymbolValue[] extra)
		{
			List<SymbolValue> values = new List<SymbolValue> { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Mid2, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter };
			foreach (SymbolValue value in extra)
				if (!values.Contains(value))
					values.Add(value);
			return values.ToArray();
		}

		/// <summary>The theme's specific UI object, where its mechanics views live.</summary>
		static GameObject SpecificUi(SlotMachineThemeConfig theme)
		{
			GameObject go = Prefab("specific ui - " + theme._id.ToLower());
			theme._themeSpecificUIObjectPrefab = go;
			return go;
		}

		/// <summary>A flow step that runs the named view of the theme's specific UI.</summary>
		static MechanicViewFlow ViewFlow(GameObject container, string view, bool blocking, int order)
		{
			MechanicViewFlow flow = Build.Child<MechanicViewFlow>(container, view);
			flow._mechanicViewName = view;
			flow._blocking = blocking;
			flow.executionOrder = order;
			return flow;
		}

		/// <summary>Altered Beast: the beast symbol turns into one drawn symbol; the game types decide which reels carry it.</summary>
		static void AlteredBeast()
		{
			SlotMachineThemeConfig theme = AddTheme("AlteredBeast", 1, ReelsConfig.ReelsConfiguration.Reels3x5, Symbols(SymbolValue.Hi_Special1), container =>
			{
				CustomGameTypeWeights types = Build.Child<CustomGameTypeWeights>(container, "Game Types");
				types._weights = new[] { new CustomGameTypeWeights.GameTypeWeight { _gameType = 0, _weight = 1 }, new CustomGameTypeWeights.GameTypeWeight { _gameType = 1, _weight = 1 } };
				AlteredBeastMechanic beast = Build.Child<AlteredBeastMechanic>(container, "Altered Beast");
				beast.executionOrder = 1;
				beast._gameTypeCenturionData = "1\n0";
				beast._manTableData = "X\t0\t0\t0\t0\t1\t1\n0\tX\t0\tX\t0\t1\t1";
				beast._swapSymbol = SymbolValue.Hi_Special1;
				beast._swapData = new[] { new AlteredBeastMechanic.SwapData { _symbol = SymbolValue.Mid1, _weight = 1 }, new AlteredBeastMechanic.SwapData { _symbol = SymbolValue.Hi_Wild, _weight = 1 } };
				beast._swapDataFree = beast._swapData;
				ViewFlow(container, "AlteredBeastMechanicView", true, -5);
			});
			SpecificUi(theme).AddComponent<AlteredBeastMechanicView>();
		}
	}
}
