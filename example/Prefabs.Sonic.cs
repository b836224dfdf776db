/*
 * Sets up the Sonic theme's bonus game at startup. It tunes the theme's spin mechanic, adds the
 * mini-game flow, and builds the running scene under the theme UI prefab and the bonus game
 * prefab. CapsuleName renames each capsule from its index whenever the capsule is enabled.
 * SonicBonusClips watches the game's Animator parameters every frame. When a trigger is set, it
 * plays the matching list of game animation events at fixed times, through SendMessage, from a
 * coroutine. The _playing flag lets only one such sequence run at a time.
 */
using System.Collections;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Sonic's bonus game: a full animal bar starts it; Sonic breaks three capsules a board, strikes
	/// take his lives and Eggman hits count to the jackpot. The running scene (Sonic, Eggman, the
	/// camera moves) lives behind the machine's reels.
	/// </summary>
	public static partial class Prefabs
	{
		static void RegisterSonic(PrefabFootprintConfig footprint)
		{
			SlotMachineThemeConfig theme = Get("slot machine - sonic").GetComponent<SlotMachineThemeConfig>();
			// The true argument makes the search include inactive children.
			SonicTuning tuning = theme._customMechanicsContainer.GetComponentInChildren<CustomSonicSpins>(true)._tuning;
			tuning._animalsNeededForBonus = 3;
			// The single round holds 2+2+2+1+2+3 = 12 prizes, the same count as the twelve spawn
			// offsets built below. Its three Strike prizes match the three Life objects.
			tuning._rounds = new[] { new SonicTuning.Round { _prizes = new[] {
				SonicPrize(SonicBonusGame.PrizeType.Rabbit, 2), SonicPrize(SonicBonusGame.PrizeType.Squirrel, 2), SonicPrize(SonicBonusGame.PrizeType.Chicken, 2),
				SonicPrize(SonicBonusGame.PrizeType.AnimalGroup, 1), SonicPrize(SonicBonusGame.PrizeType.Eggman, 2), SonicPrize(SonicBonusGame.PrizeType.Strike, 3) } } };
			tuning._roundMultipliers = new[] { 1f, 1.5f, 2f, 2.5f, 3f, 4f, 5f, 6f };
			// Five hits match the five "Eggman Health" children built below.
			tuning._hitsForJackpot = 5;
			tuning._jackpotAmount = 50;
			theme._miniGameFromResources = true;
			Build.Child<MiniGameFlow>(theme._customMechanicsContainer, "Mini Game");

			GameObject scene = Build.Child(theme._themeSpecificUIObjectPrefab, "Running Scene");
			RunningAnimationController rac = scene.AddComponent<RunningAnimationController>();
			rac._runnerRoot = Build.Child(scene, "Runner Root").transform;
			rac._runner = Build.Child<Animator>(rac._runnerRoot.gameObject, "Sonic");
			rac._eggmanRoot = Build.Child(scene, "Eggman Root").transform;
			rac._eggman = Build.Child<Animator>(rac._eggmanRoot.gameObject, "Eggman");
			// The Eggman root starts hidden.
			rac._eggmanRoot.gameObject.SetActive(false);
			rac._camAnims = new[] { new RunningAnimationController.CamAnimation { _animator = Build.Child<Animator>(scene, "Camera"), _duration = 1f } };

			GameObject go = Prefab("bonus game - Sonic", true);
			SonicBonusGame game = go.AddComponent<SonicBonusGame>();
			game._genericCoinPrize = Get("bonus-coin-prize").GetComponent<TreasurePrize>();
			// Children hides every object it creates, so the health and life markers start
			// inactive.
			game._eggmanHealth = Children(go, "Eggman Health", 5);
			game._livesObjects = Children(go, "Life", 3);
			game._animalCoinTotals = new CreditBalance[3];
			for (int i = 0; i < game._animalCoinTotals.Length; i++)
			{
				game._animalCoinTotals[i] = Build.Child<CreditBalance>(go, "Animal Total " + i);
				game._animalCoinTotals[i]._type = CreditBalance.CreditBalanceType.Other;
			}
			SonicBonusGame.PrizeType[] types = (SonicBonusGame.PrizeType[])System.Enum.GetValues(typeof(SonicBonusGame.PrizeType));
			game._prizes = new SonicBonusGame.Prize[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				SonicBonusPrize prize = Build.Child<SonicBonusPrize>(go, "Prize " + types[i]);
				prize._prizeSR = prize.gameObject.AddComponent<SpriteRenderer>();
				prize._prizeText = Build.Text(prize.gameObject, "Value");
				prize.gameObject.SetActive(false);
				// One Prize is built per enum value, in the order Enum.GetValues returns (sorted
				// by underlying value). The first three get credit slots 0 to 2, one for each
				// "Animal Total" balance; every later value gets -1.
				game._prizes[i] = new SonicBonusGame.Prize { _prizeType = types[i], _prize = prize, _creditIndex = i < 3 ? i : -1, _onOpenRandom = new FCSoundClip[0] };
			}
			game._spawnOffsets = new Vector3[12];
			for (int i = 0; i < game._spawnOffsets.Length; i++)
				game._spawnOffsets[i] = new Vector3((i % 4 - 1.5f) * 150f, (i / 4 - 1f) * 150f, 0f);
			game._roundRunConfigs = new[] { new RunningAnimationController.RunnerSpeedConfig { _groundSpeed = 20f } };
			game._sonicCapsuleHit = new FCSoundClip[3];
			game._capsuleShakeTime = 0.3f;
			game._prizePopAnimTime = 0.3f;
			game._delayBeforeAllReveal = 0.5f;
			game._crossHairsMoveTime = 0.5f;
			game._boardTweenOutTime = 0.5f;
			game._countUpDelay = 0.3f;
			game._hitFxHideDelay = 0.5f;
			game._startDelay = 0.5f;
			WindowV2 toolTip = Window<WindowV2>("sonic-bonus-tooltip");
			CloseButton(toolTip._root.gameObject, toolTip);
			game._toolTip = toolTip.gameObject;
			// Nothing above sets _pickItem or _anim, yet the next lines read both of them.
			Wired(game);
			game._pickItem.gameObject.AddComponent<BoxCollider>();
			game._pickItem.gameObject.AddComponent<CapsuleName>();
			// The clip player goes on the animator's object and sends its events to this game.
			game._anim.gameObject.AddComponent<SonicBonusClips>()._game = game;
			PersistentCall.Add(UiButton(go, "Advance Button"), game, "ForceAdvance");
		}

		static SonicTuning.BonusPrize SonicPrize(SonicBonusGame.PrizeType type, int count)
		{
			return new SonicTuning.BonusPrize { _type = type, _numPrizes = count };
		}

		/// <summary>
		/// Creates count inactive children named "name 1" up to "name count".
		/// </summary>
		static GameObject[] Children(GameObject parent, string name, int count)
		{
			GameObject[] children = new GameObject[count];
			for (int i = 0; i < count; i++)
			{
				children[i] = Build.Child(parent, name + " " + (i + 1));
				children[i].SetActive(false);
			}
			return children;
		}
	}

	/// <summary>A capsule of the board is named by its place (Capsule 1...), so a tap can name it.</summary>
	public class CapsuleName : MonoBehaviour
	{
		void OnEnable()
		{
			// The index is shifted by one, so _idx 0 gives "Capsule 1". The rename repeats on
			// every enable.
			name = "Capsule " + (GetComponent<SonicBonusItem>()._idx + 1);
		}
	}

	/// <summary>
	/// The bonus game's animator controller as its saved states play it: the intro starts the
	/// transition in, CreateBoard (or Skip) builds a board, TransitionAnimals shows the Eggman hit
	/// and the raised animal values before the next board, Finished tallies the score (after the
	/// defeat when EggmanDefeated is set) and TransitionOut plays the exit; each state's clip calls
	/// the game's animation events at their times.
	/// </summary>
	public class SonicBonusClips : MonoBehaviour
	{
		public SonicBonusGame _game;
		private Animator _anim;
		private bool _playing;
		/// <summary>
		/// This flag is set once and never cleared, so the Finished branch runs at most once per
		/// component.
		/// </summary>
		private bool _tallied;

		void OnEnable()
		{
			_anim = GetComponent<Animator>();
			// The intro plays again each time the object is enabled: SkippableIntroStarted at 0 s,
			// then StartTransitionIn at 0.5 s.
			StartCoroutine(Play(false, "SkippableIntroStarted", 0f, "StartTransitionIn", 0.5f));
		}

		void Update()
		{
			if (_playing)
				return;
			// The checks run in a fixed priority order, and each frame starts at most one
			// sequence. If Skip is consumed, CreateBoard is not checked that frame.
			if (Take("Skip") || Take("CreateBoard"))
				StartCoroutine(Play(false, "SetupBoard", 0f));
			else if (Take("TransitionAnimals"))
				StartCoroutine(Play(!_anim.GetBool("Finished"), "ShowEggmanHit", 0.2f, "SetUpAllAnimalPrizesValue", 1.2f, "ShowPrizeIncrease", 1.2f, "PrizeIncreaseShowing", 1.3f, "UpdateAnimalPrizeView", 1.5f));
			else if (_anim.GetBool("Finished") && !_tallied)
			{
				_tallied = true;
				// EggmanDefeated is only taken here, so it only changes the tally once Finished is
				// set.
				if (Take("EggmanDefeated"))
					StartCoroutine(Play(false, "PlayEggmanDefeatVfx", 0f, "StartScoreTallyUp", 1f));
				else
					StartCoroutine(Play(false, "StartScoreTallyUp", 0f));
			}
			else if (Take("TransitionOut"))
				StartCoroutine(Play(false, "EndGameTransition", 0f, "EndGameComplete", 1f));
		}

		bool Take(string trigger)
		{
			// GetBool reports a trigger parameter's pending state. Resetting the trigger makes
			// each one start its sequence only once.
			if (!_anim.GetBool(trigger))
				return false;
			_anim.ResetTrigger(trigger);
			return true;
		}

		/// <summary>
		/// The events alternate between a method name and an absolute time in seconds from the
		/// start. The times must be boxed floats, as every caller passes them, or the casts fail.
		/// </summary>
		IEnumerator Play(bool thenBoard, params object[] events)
		{
			_playing = true;
			float at = 0f;
			for (int i = 0; i < events.Length; i += 2)
			{
				// The wait is the gap since the previous event, so each event fires at its listed
				// time.
				yield return new WaitForSeconds((float)events[i + 1] - at);
				at = (float)events[i + 1];
				// SendMessage calls the named method on every component of the game's object.
				_game.SendMessage((string)events[i]);
			}
			if (thenBoard)
				_game.SendMessage("SetupBoard");
			// Clearing the flag after the last event lets Update start the next sequence.
			_playing = false;
		}
	}
}
