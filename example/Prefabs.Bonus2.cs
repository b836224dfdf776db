using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The rest of the bonus games: each carried by a theme the start builds, with the game's
	/// prefab, its children, buttons and pick items as the game reads them.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterBonus2(PrefabFootprintConfig footprint)
		{
			ProgressiveWheel(footprint);
		}

		/// <summary>
		/// The progressive theme's bonus wheel: three Hi_Bonus start it, and in jackpot mode it
		/// claims the progressive gift the server awarded and shows the jackpot window.
		/// </summary>
		static void ProgressiveWheel(PrefabFootprintConfig footprint)
		{
			SlotMachineThemeConfig theme = Get("slot machine - " + ProgressiveThemeId.ToLower()).GetComponent<SlotMachineThemeConfig>();
			List<Symbol> symbols = new List<Symbol>(theme._symbols);
			symbols.Add(new Symbol { _value = SymbolValue.Hi_Bonus, _name = SymbolValue.Hi_Bonus.ToString() });
			theme._symbols = symbols.ToArray();
			theme._miniGameFromResources = true;
			theme._canOverrideJackpot = true;
			Build.Child<MiniGameFlow>(theme._customMechanicsContainer, "Mini Game");
			GameObject go = Prefab("bonus game - " + ProgressiveThemeId, true);
			BonusWheelGame game = go.AddComponent<BonusWheelGame>();
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			game._configWeights = BonusData("treasure-wheel");
			game._bonusWheelPrefab = Get("bonus wheel");

			foreach (string name in new[] { footprint.progressiveWinDialogPhone, footprint.progressiveWinDialogTablet })
			{
				JackpotWinnerDialog dialog = Prefab(name, true).AddComponent<JackpotWinnerDialog>();
				dialog._amountText = Build.Text(dialog.gameObject, "Amount");
				PersistentCall.Add(UiButton(dialog.gameObject, "Close Button"), dialog, "Close");
			}
		}
	}
}
