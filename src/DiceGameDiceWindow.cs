/*
 * Popup showing how many dice rolls the player has, with a button that opens the board game.
 */
using UnityEngine;
using System.Collections;

public class DiceGameDiceWindow : WindowV2
{
    public TextBoxProxy _diceText;

    protected override void OnAfterShow()
    {
        base.OnAfterShow();

        var saveData = DiceGameManager.GetSave();
        // Singular only for exactly one roll: 1 gives "1 Roll Available", while 0 or 3 take the
        // plural.
        _diceText.text = string.Format("{0} Roll{1} Available", saveData._numDiceRolls, (int)saveData._numDiceRolls == 1 ? string.Empty : "s");
    }

    public void Launch()
    {
        AddButtonBlock("Launching dice game");
        WindowManager.instance.TryShowWindow("DiceGameWindow-PiratesBooty", null, BusyBehaviour.Queue, 100);
        TryHide(true);
    }
}
