/*
 * Builds a lookup from prize type to prize, first from the listed definitions and then from
 * TreasurePrize components under this object, inactive ones included, for types still missing.
 * LoadPrizes also sets the singleton and should run once before any lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreasurePrizeDefinitions : MonoBehaviour {

  public static TreasurePrizeDefinitions instance;

  public TreasurePrize[] _prizeDefinitions;

  public Dictionary<TreasurePrizeType, TreasurePrize> _prizeDict = new Dictionary<TreasurePrizeType, TreasurePrize>();

  public void LoadPrizes() {
    instance = this;
    for (int i = 0, ni = _prizeDefinitions.Length; i < ni; i++) {
      TreasurePrize prize = _prizeDefinitions[i];
      // Add throws if two listed definitions share a type, or if LoadPrizes runs twice.
      _prizeDict.Add(prize._type, prize);
    }
    // Used for e.g. BonusGame:
    TreasurePrize[] prizeDefinitions = GetComponentsInChildren<TreasurePrize>(true);
    for (int i = 0, ni = prizeDefinitions.Length; i < ni; i++) {
      TreasurePrize prize = prizeDefinitions[i];
      // Listed definitions take precedence; a child's prize only fills a type that is still
      // missing.
      if (!_prizeDict.ContainsKey(prize._type)) {
        _prizeDict.Add(prize._type, prize);
      }
    }
  }
}
