/*
 * Defines a configurable prize and grants it to the player's model state and on-screen displays.
 * The static GivePrize maps a prize type to a model-only grant on the Brain. The instance
 * GivePrize picks a Give method from _type and uses SyncType flags to decide whether model state,
 * view effects or both change. View paths animate through the optional _view and scene singletons,
 * then invoke onPrizeGiveCb at once or after the effect's delay. GetNameForPrize turns a type, and
 * optionally a quantity, into a display label.
 */
using UnityEngine;
using System;
using HutongGames.PlayMaker;

public sealed class TreasurePrize : MonoBehaviour {
  [Multiline]
  public string _description = string.Empty;
  public TreasurePrizeType _type;
  /// <summary>
  /// Amount to grant; it is cast to int for keys and ignored for max bet.
  /// </summary>
  public double _quantity;

  // Which gets added to gold credit balance
  public bool _giveCoinPrize = false;

  public string _name;

  /// <summary>
  /// Optional display for this prize. When it is null, effects start from this object's transform
  /// and no amount text is shown.
  /// </summary>
  [HideInInspector]
  public TreasurePrizeAnimator _view;

  /// <summary>
  /// Copied from the last instance GivePrize call for the Give methods to read.
  /// </summary>
  bool _spewGift;

  // Turns on/off for certain prizes
  bool _useFreeSpinCreditBalance = false;

  /// <summary>
  /// addCoinsToBank feeds _giveCoinPrize. When it is false, a coin prize only invokes the callback.
  /// </summary>
  public void SetQuantity(double quantity, bool addCoinsToBank) {
    _quantity = quantity;
    _giveCoinPrize = addCoinsToBank;
  }

  /// <summary>
  /// Reads the Brain singleton on every access.
  /// </summary>
  Brain _brain { get { return Brain.instance; } }

#region New prize giving dispatch

  /// <summary>
  /// Model-only grant with no visuals and no callback. An unmatched type reaches GiveUnknownModel
  /// and changes nothing.
  /// </summary>
  public static void GivePrize(Brain brain, TreasurePrizeType type, double quantity) {
    Action<Brain, double> a = null;
    switch (type) {
      case TreasurePrizeType.CoinVariableAmount: a = GiveCoinsModel; break;
      case TreasurePrizeType.ExperienceVariableAmount: a = GiveExperienceModel; break;
      case TreasurePrizeType.VIPPoints: a = GiveVIPPointsModel; break;
      case TreasurePrizeType.MaxBet: a = GiveMaxBetModel; break;
      case TreasurePrizeType.Key: a = GiveKeyModel; break;
      case TreasurePrizeType.Gems: a = GiveGemsModel; break;
      default: a = GiveUnknownModel; break;
    }
    if (a != null) {
      a(brain, quantity);
    }
  }

  static void GiveCoinsModel(Brain brain, double quantity) {
    brain._credits.AddCredits(quantity);
  }

  static void GiveExperienceModel(Brain brain, double quantity) {
    brain._xp.AddExperienceRaw(quantity);
  }

  static void GiveVIPPointsModel(Brain brain, double quantity) {
    // Points are narrowed to float and added with no multiplier, using fixed tracking arguments.
    brain._vipManagerModel.AddPointsNoMult((float)quantity, TrackingEventSub2.level_up, DateTime.MinValue);
  }

  static void GiveMaxBetModel(Brain brain, double quantity) {
    // quantity is not used here; the bet amounts are refreshed instead.
    brain._slotMachineModel.UpdateBetAmounts(true);
  }

  static void GiveKeyModel(Brain brain, double quantity) {
    // The cast truncates, so 2.9 becomes 2 keys.
    brain._keyManager.AddKeys((int)quantity);
  }

  static void GiveGemsModel(Brain brain, double quantity) {
    brain._gems.AddCredits(quantity);
  }

  static void GiveUnknownModel(Brain brain, double quantity) {}

  /// <summary>
  /// Returns singular labels only; chests and Fuel get the fallback "Prize".
  /// </summary>
  public static string GetNameForPrize(TreasurePrizeType prizeType) {
    if (IsCoinGift(prizeType)) {
      return "Coins";
    }
    else if (prizeType == TreasurePrizeType.ExperienceVariableAmount) {
      return "Experience";
    }
    else if (prizeType == TreasurePrizeType.Key) {
      return "Key";
    }
    else if (prizeType == TreasurePrizeType.VIPPoints) {
      return "VIP Points";
    }
    else if (prizeType == TreasurePrizeType.Gems) {
      return "Gems";
    }
    else if (prizeType == TreasurePrizeType.Cards) {
      return "Cards";
    }
    return "Prize";
  }
  /// <summary>
  /// Pluralizes when quantity &gt; 1: 1 key gives "Key" and 3 give "Keys", while 0 or values below
  /// 1 stay singular.
  /// </summary>
  public static string GetNameForPrize(TreasurePrizeType prizeType, double quantity) {
    if (TreasurePrize.IsCoinGift(prizeType)) {
      return "Coins";
    }
    else if (prizeType == TreasurePrizeType.ExperienceVariableAmount) {
      return "Experience";
    }
    else if (prizeType == TreasurePrizeType.Key) {
      return quantity > 1 ? "Keys" : "Key";
    }
    else if (prizeType == TreasurePrizeType.VIPPoints) {
      return "VIP Points";
    }
    else if (prizeType == TreasurePrizeType.Gems) {
      return quantity > 1 ? "Gems" : "Gem";
    }
    else if (prizeType == TreasurePrizeType.Cards) {
      return quantity > 1 ? "Cards" : "Card";
    }
    else if (prizeType == TreasurePrizeType.ChestSilver) {
      return quantity > 1 ? "Silver Chests" : "Silver Chest";
    }
    else if (prizeType == TreasurePrizeType.ChestGold) {
      return quantity > 1 ? "Gold Chests" : "Gold Chest";
    }
    else if (prizeType == TreasurePrizeType.ChestPlatinum) {
      return quantity > 1 ? "Platinum Chests" : "Platinum Chest";
    }
    else if (prizeType == TreasurePrizeType.ChestDiamond) {
      return quantity > 1 ? "Diamond Chests" : "Diamond Chest";
    }
    else if (prizeType == TreasurePrizeType.Fuel) {
      return "Fuel";
    }
    return "Prize";
  }
  public static bool IsCoinGift(TreasurePrizeType prizeType) {
    return prizeType == TreasurePrizeType.CoinVariableAmount;
  }

  void GiveBoost(Action onPrizeGiveCb, SyncType syncType) {
  }

#endregion

  /// <summary>
  /// Stores the spew and balance flags before dispatch. Gems, Cards and any other unlisted type go
  /// to GiveUnknown.
  /// </summary>
  public void GivePrize(Action onPrizeGiveCb,
                         SyncType syncType = SyncType.ModelView,
                         CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.SlotMachineWin,
                         bool playSounds = false,
                         bool spewGift = true,
                         bool useFreeSpinCreditBalance = false) {
    _spewGift = spewGift;
    _useFreeSpinCreditBalance = useFreeSpinCreditBalance;
    Action<Action, SyncType, CreditBalanceModel.Giver, bool > a = null;
    switch (_type) {
      case TreasurePrizeType.CoinVariableAmount: a = GiveCoins; break;
      case TreasurePrizeType.ExperienceVariableAmount: a = GiveExperience; break;
      case TreasurePrizeType.VIPPoints: a = GiveVIPPoints; break;
      case TreasurePrizeType.MaxBet: a = GiveMaxBet; break;
      case TreasurePrizeType.Key: a = GiveKey; break;
      default: a = GiveUnknown; break;
    }
    if (a != null) {
      a(onPrizeGiveCb, syncType, giver, playSounds);
    }
  }

  void GiveCoins(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false) {

    // With _giveCoinPrize false nothing is given, and onPrizeGiveCb is called right away.
    if(!_giveCoinPrize) {
      if (onPrizeGiveCb != null) {
        onPrizeGiveCb();
      }
      return;
    }

    // During free spins the win also goes into the free-spin payout, which the summary pays into
    // the shown balance; the bank takes it now, as it takes each free spin's win.
    if(giver == CreditBalanceModel.Giver.SlotMachineWin && SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins) {
      // Only a model sync adds the win to both free-spin payout counters.
      if ((syncType & SyncType.Model) != 0) {
        SlotMachine.instance._model._freeSpinPayout += _quantity;
        SlotMachine.instance._model._freeSpinPayoutIgnoreVerify += _quantity;
      }
    }

    if ((syncType & SyncType.View) != 0) {
      // Effects start from the view if there is one, otherwise from this prize's transform.
      Transform t = _view != null ? _view.transform : transform;
      if (_view != null) {
        _view.ShowText(_quantity);
      }

      if (_spewGift) {
        Vector3 start = Vector3.zero;

        // Used for free spins
        if (SlotMachine.instance != null && SlotMachine.instance._model._isFreeSpinningOrWonFreeSpins && _useFreeSpinCreditBalance) {
          // With free spins active and the free-spin balance chosen, coins fly from a fixed screen
          // point.
          start = new Vector3(512, 300, t.position.z);
        }

        Vector3 end = Vector3.zero;
        if (GameSettings.instance._isLights) {
          end = new Vector3(-150, 0, 0);
        }

        // Picks the free-spin balance only when free spinning and the flag are both set; otherwise
        // it picks the total credits display.
        CreditBalance cb = _brain._slotMachineModel._isFreeSpinningOrWonFreeSpins && _useFreeSpinCreditBalance ? CreditBalance.instanceFreeSpin : CreditBalance.instanceTotalCredits;

        // Shared by the spew loop and the callback delay, so the callback fires 1.5 s after the
        // spew starts.
        float waitTime = 1.5f;
        if (cb != null) {
          cb.AddCredits(_quantity, false, false, giver);
          SpewManager.instance.SpewCoinsLoop(waitTime, t, end, cb, start);
          // If the chosen balance is null, neither the spew nor this delayed callback happens.
          if (onPrizeGiveCb != null) {
            HelperMethods.CallAfterDelay(onPrizeGiveCb, waitTime);
          }
        }
        if (GameSettings.instance._isLights && UiManagerLights.instance != null) {
          UiManagerLights.instance.AnimateCredits(true);
          // In lights mode the credit animation stops 3.5 s later, 2 s after the callback.
          HelperMethods.CallAfterDelay(() => {
            UiManagerLights.instance.AnimateCredits(false, true);    
          }, waitTime + 2f);
        }
      }else{
        // Without spew, only coin audio plays, for 19 sound lengths, and the callback waits for it
        // to finish.
        float duration = AudioPlayer.CLASSIC_COIN_SOUND_LENGTH * 19;
        SpewManager.instance.LoopCoinAudio(duration);
        if (onPrizeGiveCb != null) {
          HelperMethods.CallAfterDelay(onPrizeGiveCb, duration);
        }
        if(CreditBalance.instanceTotalCredits != null)
          CreditBalance.instanceTotalCredits.AddCredits(_quantity, false, false, CreditBalanceModel.Giver.SlotMachineWin, "", GameSettings.instance._isClassic ? (_quantity / 17) : 0);
        else
          FC.Debug.LogError("CreditBalance is null.");
      }
    } else if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }

    // The model grant runs after any view work and does not depend on the view branch.
    if ((syncType & SyncType.Model) != 0) {
      GiveCoinsModel(_brain, _quantity);
    }
  }

  void GiveExperience(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false) {
    // Example: a quantity of 100 with a multiplier of 1.5 gives 150, used for both the model grant
    // and the text.
    double amt = _quantity * Brain.instance._vipManagerModel.GetCurrentXpMultiplier();
    if ((syncType & SyncType.Model) != 0) {
      GiveExperienceModel(_brain, amt);
    }
    if ((syncType & SyncType.View) != 0) {
      Transform t = _view != null ? _view.transform : transform;

      // Stars fly to the star icon when it is assigned, otherwise to the ExpManager's own
      // position.
      Vector3 to = ExpManager.instance.transform.position;
      if(ExpManager.instance._starT != null) {
        to = ExpManager.instance._starT.position;
      }
      if (_view != null) {
        _view.ShowText(amt);
        to.z = _view.transform.position.z;
      }

      bool isLights = GameSettings.instance._isLights;
      if (_spewGift) {
        // With spew, the callback runs from the stars' completion action; otherwise it runs
        // immediately.
        ExpManager.instance.AddFakeExperienceWithSpewingStars(amt, t, 5f, false, 1.0, false, 70f, 250,false,-50, to.z - ExpManager.instance._starT.position.z, () => {
          if (onPrizeGiveCb != null) {
            onPrizeGiveCb();
          }
        }, isLights ? 0.25f : 1f);
      }else if (onPrizeGiveCb != null) {
        onPrizeGiveCb();
      }
      if(playSounds){
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.ExperienceVariableAmount), 0, 1);
      }
      // In lights mode the level display animates for 2 s.
      if (isLights) {
        UiManagerLights.instance.AnimateLevel(true);
        HelperMethods.CallAfterDelay(() => {
          UiManagerLights.instance.AnimateLevel(false);
        },2);
      }
    }else if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }
  }

  void GiveVIPPoints(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false) {
    if ((syncType & SyncType.Model) != 0) {
      GiveVIPPointsModel(_brain, _quantity);
    }
    if ((syncType & SyncType.View) != 0) {
      if (_view != null) {
        _view.ShowText(_quantity, " VIP");
      }
      VipManagerView.instance.AnimateVipPoints();
    }
    // The callback runs at once, whatever the sync flags are.
    if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }
  }

  void GiveMaxBet(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false) {
    SlotMachineModel model = _brain._slotMachineModel;
    // Either flag triggers the bet refresh and index reset; only a sync with neither flag skips
    // them.
    if ((syncType & (SyncType.Model | SyncType.View)) != 0) {
      GiveMaxBetModel(_brain, _quantity);

      SlotMachine.instance.ChangeBetIndex(0, dropToLowestIfOutOfRange:false);

      if (_view != null) {
        // Shows the last entry of the bet table for _expLevel + 1.
        var amts = BetAmountManager.GetBetAmountsForLevelAndTheme(_brain._xp._expLevel + 1, "");
        _view.ShowText(amts[amts.Length - 1]);
      }
    }
    if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }
  }


  void GiveKey(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false){
    // The truncated key count is used for both the animation and the model.
    int amt = (int)_quantity;
    if ((syncType & SyncType.View) != 0 && KeyManagerUI.instance != null) {
      Vector3 from = Vector3.zero;
      if (_view != null) {
        _view.ShowText(_quantity);
        from = _view.transform.position;
        from.z = 0;
      }
      Vector3 to = KeyManagerUI.instance._keyLocator.transform.position;
      to.z = from.z;

      // Computed before the model grant below, so with both flags it equals the count after the
      // grant. For example, 3 keys held plus 2 shows 5 when the animation ends.
      int val = Brain.instance._keyManager._keys + amt;
      KeyManagerUI.instance.AnimateKeys(from, to, amt, 1f, () => {
        KeyManagerUI.instance.SetKeys(val);
      });

    }
    if ((syncType & SyncType.Model) != 0){
      GiveKeyModel(_brain, amt);
    }
    if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }
  }
  /// <summary>
  /// Logs and grants nothing, but still invokes the callback.
  /// </summary>
  void GiveUnknown(Action onPrizeGiveCb, SyncType syncType, CreditBalanceModel.Giver giver, bool playSounds = false) {
    FC.Debug.LogError("Prize type not determined.");
    GiveUnknownModel(_brain, _quantity);
    if (onPrizeGiveCb != null) {
      onPrizeGiveCb();
    }
  }
}
