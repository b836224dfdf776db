/*
 * Applies a free gift's reward to the player's state held by Brain and the hero-collect data. The
 * gift is first claimed through FreeGiftManager, then the goods are granted according to the prize
 * type, and finally the gift is told whether the grant succeeded. The outcome comes back as a
 * Result holding a success flag and an error message.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class GiftBoxModel
{
    private readonly Brain _brain;
    private readonly FreeGiftManager _freeGiftManager;

    public GiftBoxModel(Brain brain, FreeGiftManager freeGiftManager)
    {
        _brain = brain;
        _freeGiftManager = freeGiftManager;
    }

    /// <summary>
    /// Gifts that are already claimed are left untouched. In that case the returned Result keeps
    /// its defaults: _success false and _errorMsg null.
    /// </summary>
    public Result ProcessGift( FreeGifts gift, DateTime claimTime )
    {
        var result = new Result();
        if ( !gift.claimed )
        {
            // The manager claim happens before any goods are added, and ClaimGiftComplete runs
            // afterwards with the grant's success flag.
            _freeGiftManager.ClaimFreeGift(gift);
            result = AddGoods(gift, claimTime);
            gift.ClaimGiftComplete(result._success, true);
        }
        return result;
    }

    private Result AddGoods( FreeGifts gift, DateTime claimTime )
    {
        var result = new Result(); 
        result._success = true;

        var prizeType = (TreasurePrizeType)gift.prizeId;
        var quantity = gift.quantity;
        string extraData = string.IsNullOrEmpty(gift.extraData) ? string.Empty : gift.extraData;

        // A gift with no prize type or zero quantity counts as a success but is not marked
        // claimed, and nothing is granted.
        if (prizeType == TreasurePrizeType.None || quantity == 0)
        {
            return result;
        }
        // The gift is marked claimed before the branch runs. Only the unsupported-type branch sets
        // it back to false.
        gift.claimed = true;

        // Example: a gift whose prizeId maps to Gems with quantity 50 reaches the Gems branch,
        // adds 50 to _brain._gems, and returns success.
        if (TreasurePrizeType.CoinVariableAmount == prizeType)
        {
            _brain._credits.AddCredits(quantity, false, CreditBalanceModel.Giver.SlotMachineWin);
        }
        else if (TreasurePrizeType.ExperienceVariableAmount == prizeType)
        {
            _brain._xp.AddExperienceRaw(quantity);
        }
        else if (TreasurePrizeType.VIPPoints == prizeType)
        {
            _brain._vipManagerModel.AddPointsNoMult(quantity, TrackingEventSub2.gift, claimTime);
        }
        else if (TreasurePrizeType.Key == prizeType)
        {
            // Keys, cards, chests and fuel take an int, so quantity is cast here.
            _brain._keyManager.AddKeys((int) quantity);
        }
        else if (TreasurePrizeType.Gems == prizeType)
        {
            _brain._gems.AddCredits(quantity, false, CreditBalanceModel.Giver.SlotMachineWin);
        }
        else if (TreasurePrizeType.Cards == prizeType)
        {
            // For cards, the gift's extraData is passed through, with null replaced by an empty
            // string.
            CardManagerModel.GetRandomCards((int)quantity, extraData, true);
        }
        else if (TreasurePrizeType.ChestSilver == prizeType)
        {
            HeroCollectDataCollector.instance._pdObject.AddChest(ChestType.Silver, (int) quantity);
        }
        else if (TreasurePrizeType.ChestGold == prizeType)
        {
            HeroCollectDataCollector.instance._pdObject.AddChest(ChestType.Gold, (int) quantity);
        }
        else if (TreasurePrizeType.ChestPlatinum == prizeType)
        {
            HeroCollectDataCollector.instance._pdObject.AddChest(ChestType.Platinum, (int) quantity);
        }
        else if (TreasurePrizeType.ChestDiamond == prizeType)
        {
            HeroCollectDataCollector.instance._pdObject.AddChest(ChestType.Diamond, (int) quantity);
        }
        else if (TreasurePrizeType.Fuel == prizeType)
        {
            HeroCollectDataCollector.instance._pdObject.ModFuel((int)quantity);
        }
        else
        {
            FC.Debug.LogError("todo: add support for " + prizeType + " in FreeGiftWindow");
            // For an unsupported prize type, the player sees a generic info message, and the
            // Result carries a failure flag and an error message.
            Brain.instance.ShowGenericInfoMessage("Oops, we don't support " + prizeType + " gifts. This is either a bug, or you need to update TWDSlots to the latest version.");
            result._errorMsg = "Error: we don't support " + prizeType + " gifts.";
            result._success = false;
            gift.claimed = false;
        }

        return result;
    }

    /// <summary>
    /// The outcome of a grant. A fresh instance defaults to _success false and _errorMsg null.
    /// </summary>
    public class Result
    {
        public bool _success;
        public string _errorMsg;
    }
}
