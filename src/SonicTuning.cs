using System;
using UnityEngine;

/// <summary>
/// Tuning of the Sonic machine: how animals are captured on the reels (and what each is worth
/// against the bet), and the Eggman bonus game's rounds, prizes, lives, jackpot and timings.
/// CustomSonicSpins publishes its tuning through instance so the bonus game can read it.
/// </summary>
public class SonicTuning : ScriptableObject
{
	public static SonicTuning instance;

	/// <summary>
	/// One prize kind of a round and how many capsules of the board hold it.
	/// </summary>
	[Serializable]
	public class BonusPrize
	{
		public SonicBonusGame.PrizeType _type;
		public int _numPrizes;
	}

	[Serializable]
	public class Round
	{
		public BonusPrize[] _prizes = new BonusPrize[0];
	}

	[Header("Animal capture")]
	public SymbolValue[] _animalSymbols = new SymbolValue[0];
	public int _animalsNeededForBonus = 10;
	public float _animalBetMod = 1f;
	public float _captureAnimalChance;
	public bool _useTigerMechanicForAnimals;
	public bool _animalsMustBeSameRow;
	public bool _disableAnimalBonusPointsDuringFreeSpins;

	[Header("Bonus prizes")]
	public Round[] _rounds = new Round[0];
	public float[] _roundMultipliers = new float[] { 1f };
	public float _rabbitPrizeMod = 1f;
	public float _squirrelPrizeMod = 1f;
	public float _chickenPrizeMod = 1f;
	public int _sonicLives = 3;
	public int _hitsForJackpot = 3;

	/// <summary>
	/// The jackpot, in average animal values.
	/// </summary>
	public double _jackpotAmount = 100;

	[Header("Timings")]
	public float _pauseAfterPrizeReveal = 1f;
	public float _endCountUpTime = 3f;
	public float _endPauseTime = 1f;
	public float _endJackpotPauseTime = 2f;
	public float _shakeDuration = 0.5f;
	public float _shakeStrength = 10f;
	public int _shakeVibrato = 10;
}
