/*
 * Node that grants a weighted random coin prize. The amount is chosen and credited at roll time,
 * then shown when the player lands.
 */
using UnityEngine;

public class DiceGameBoardNodePrize : DiceGameBoardNode {
    public FCSoundClip _prizeSound;
    private double _coinReward;

    public override void OnPlayerLandModel(DiceGameBoard board, DiceGameManager.DiceGameSave saveData) {
        base.OnPlayerLandModel(board, saveData);
        // Kept in a field so that OnPlayerLand shows the same amount that was credited.
        _coinReward = board._boardConfig._prizeWeights.GetRandomItem();
        Brain.instance._credits.AddCredits(_coinReward, true, CreditBalanceModel.Giver.SlotMachineWin, 0d, false);
        saveData.SendTrackingEvent(te => {
            te.interaction = "node prize";    
            // The ulong cast drops any fractional part of the reward.
            te.coin_source = (ulong) _coinReward;
        });
    }

    public override void OnPlayerLand(DiceGameBoard board, DiceGameBoardPlayer player) {
        base.OnPlayerLand(board, player);

        board.GiveCoinReward(_coinReward);

        AudioPlayer.instance.PlaySoundEffect(_prizeSound);
    }
}
