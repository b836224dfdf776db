using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The last bonus games and features: each carried by the theme the start builds for it,
	/// with the game's prefab, children, buttons and pick items as the game reads them.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterBonus3(PrefabFootprintConfig footprint)
		{
			InformationBar();
			SurvivorsWheel();
		}

		/// <summary>
		/// Survivors' bonus: once the bullets fill the clip, the mechanic plays the wheel's spins
		/// out and pays them; the view shows the dialogue (its start button), then the wheel, whose
		/// spin button plays each spin back and which pays the total once the last one is shown.
		/// </summary>
		static void SurvivorsWheel()
		{
			SurvivorsBonusWheelMechanic mechanic = Build.Child<SurvivorsBonusWheelMechanic>(Get("mechanics - survivors"), "Bonus Wheel");
			Build.Set(mechanic, "_tuningData", BonusData("survivors-wheel").text);
			Build.Set(mechanic, "_numberOfSlices", 8);
			Build.Set(mechanic, "_survivorSliceOffsets", new[] { 0, 2, 4, 6 });
			ViewFlow(Get("mechanics - survivors"), "SurvivorsBonusWheelMechanicView", true, -3);

			GameObject go = Prefab("survivors wheel", true);
			SurvivorsBonusWheel wheel = go.AddComponent<SurvivorsBonusWheel>();
			wheel._spinRoot = Build.Child<Rigidbody2D>(go, "Wheel");
			wheel._spinRoot.gravityScale = 0f;
			wheel._spinUpTime = new FloatRange(0.5f, 1f);
			wheel._speed = 360f;
			wheel._minSpinTime = 2f;
			wheel._spinUp = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			wheel._spinDown = AnimationCurve.Linear(0f, 1f, 2f, 0f);
			wheel._spinDownOffset = 2f;
			BonusWheelSlice slice = Get("bonus wheel slice").GetComponent<BonusWheelSlice>();
			Build.Set(wheel, "_amountSlicePrefabs", new[] { slice });
			Build.Set(wheel, "_extraWheelSpinsSlicePrefab", slice);
			Build.Set(wheel, "_teamUpSlicePrefab", slice);
			Build.Set(wheel, "_jackpotSlicePrefab", slice);
			Build.Set(wheel, "_amountSliceColors", new[] { Color.white });
			Build.Set(wheel, "_winningsText", Build.Text(go, "Winnings"));
			Build.Set(wheel, "_spinsText", Build.Text(go, "Spins"));
			Build.Set(wheel, "_bonusCreditsText", Build.Text(go, "Bonus Credits"));
			GameObject portraits = Build.Child(go, "Survivors");
			wheel._survivorSettings = new SurvivorsBonusWheel.SurvivorSettings[4];
			for (int i = 0; i < wheel._survivorSettings.Length; i++)
			{
				GameObject survivor = Build.Child(portraits, "Survivor " + (i + 1));
				wheel._survivorSettings[i].portraitBackplateImage = Build.Child<Image>(survivor, "Backplate");
				wheel._survivorSettings[i].portraitImage = Build.Child<Image>(survivor, "Portrait");
				wheel._survivorSettings[i].arrowImage = Build.Child<Image>(survivor, "Arrow");
				wheel._survivorSettings[i].heroTextObj = Build.Child(survivor, "Hero");
				wheel._survivorSettings[i].walkieObj = Build.Child(survivor, "Walkie");
				wheel._survivorSettings[i].teamUpParticlePlayer = Build.Child<ParticlePlayer>(survivor, "Team Up");
				wheel._survivorSettings[i].portraitVFXPlayer = Build.Child<VFXPlayer>(survivor, "Portrait VFX");
			}
			Wired(wheel, 1);
			Button spin = UiButton(go, "Spin Button");
			PersistentCall.Add(spin, wheel, "Spin", spin);

			SurvivorsBonusWheelMechanicView view = Get("specific ui - survivors").AddComponent<SurvivorsBonusWheelMechanicView>();
			Build.Set(view, "_wheelPrefab", wheel);
			GameObject dialogue = Build.Child(view.gameObject, "Bonus Dialogue");
			dialogue.SetActive(false);
			Build.Set(view, "_bonusDialogue", dialogue);
			Build.Set(view, "_bonusDialogueCG", dialogue.AddComponent<CanvasGroup>());
			PersistentCall.Add(UiButton(dialogue, "Start Button"), view, "DialogueStartBonusOnClicked");
		}

		/// <summary>
		/// The machine's message bar: the game settings switch the information messages on (the
		/// machine adds them), and the machine UI carries the bar they write to.
		/// </summary>
		static void InformationBar()
		{
			Settings._useInformationMessages = true;
			GameObject bar = Build.Child(Get("slot-machine-ui"), "Message Bar");
			InformationMessagesSwitcher switcher = bar.AddComponent<InformationMessagesSwitcher>();
			switcher._messageRoot = Build.Child(bar, "Message");
			switcher._messageText = Build.Text(switcher._messageRoot, "Text");
			switcher._lastWinRoot = Build.Child(bar, "Last Win");
		}
	}
}
