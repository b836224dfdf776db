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
		static void RegisterThemeBonuses(PrefabFootprintConfig footprint)
		{
			ProgressiveWheel(footprint);
			SuperMonkeyBonus();
			BonusChoice();
		}

		/// <summary>
		/// Dragon's Pearl's bonus choice: won free spins offer the dialog, which keeps them or
		/// trades them for one respin on the bonus reels (the console's `dp choice` sets the
		/// simulator's answer).
		/// </summary>
		static void BonusChoice()
		{
			GameObject container = Get("slot machine - dragonspearl").GetComponent<SlotMachineThemeConfig>()._customMechanicsContainer;
			BonusChoiceDialogFlow flow = Build.Child<BonusChoiceDialogFlow>(container, "Bonus Choice");
			flow.executionOrder = -6;
			GameObject go = Prefab("bonus choice", true);
			go.AddComponent<Canvas>();
			BonusChoiceDialog dialog = go.AddComponent<BonusChoiceDialog>();
			dialog._freeSpinsText = Build.Text(go, "Free Spins");
			PersistentCall.Add(UiButton(go, "Free Spins Button"), dialog, "ChooseFreeSpins");
			PersistentCall.Add(UiButton(go, "Respins Button"), dialog, "ChooseRespins");
			flow._bonusChosePrefab = dialog;
		}

		/// <summary>
		/// Gives a theme the start builds its bonus game: Hi_Bonus among its symbols (three start
		/// the game), MiniGameFlow in its mechanics and its prefab "bonus game - &lt;id&gt;".
		/// </summary>
		static GameObject ThemeBonus(string themeId)
		{
			SlotMachineThemeConfig theme = Get("slot machine - " + themeId.ToLower()).GetComponent<SlotMachineThemeConfig>();
			List<Symbol> symbols = new List<Symbol>(theme._symbols);
			symbols.Add(new Symbol { _value = SymbolValue.Hi_Bonus, _name = SymbolValue.Hi_Bonus.ToString() });
			theme._symbols = symbols.ToArray();
			theme._miniGameFromResources = true;
			Build.Child<MiniGameFlow>(theme._customMechanicsContainer, "Mini Game");
			return Prefab("bonus game - " + themeId, true);
		}

		/// <summary>Super Monkey Ball's bonus: the ball rolls down the course into a goal drawn by weight.</summary>
		static void SuperMonkeyBonus()
		{
			GameObject go = ThemeBonus("SMB1");
			SuperMonkeyBonus3d game = go.AddComponent<SuperMonkeyBonus3d>();
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			GameObject course = Build.Child(go, "Course");
			game._ball = Build.Child(course, "Ball").transform;
			game._goals = new Transform[3];
			for (int i = 0; i < game._goals.Length; i++)
			{
				game._goals[i] = Build.Child(course, "Goal " + (i + 1)).transform;
				game._goals[i].localPosition = new Vector3((i - 1) * 200f, -400f, 0f);
			}
			game._goalMultipliers = new[] { 5f, 20f, 10f };
			game._goalWeights = new[] { 5, 1, 3 };
			game._winText = Build.Text(go, "Win");
		}

		/// <summary>
		/// The progressive theme's bonus wheel: three Hi_Bonus start it, and in jackpot mode it
		/// claims the progressive gift the server awarded and shows the jackpot window.
		/// </summary>
		static void ProgressiveWheel(PrefabFootprintConfig footprint)
		{
			GameObject go = ThemeBonus(ProgressiveThemeId);
			Get("slot machine - " + ProgressiveThemeId.ToLower()).GetComponent<SlotMachineThemeConfig>()._canOverrideJackpot = true;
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
