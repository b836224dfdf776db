/*
 * Adds two debug-menu buttons while a bonus instance exists: one makes the bonus due in three
 * seconds, and the other also sets the collect step to 3. Subscription starts in Awake and ends in
 * OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public partial class HourlyStepBonus
{
    private void DebugAwake()
    {
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }

    private void DebugOnDestroy()
    {
        OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
    }

    private void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
        buttons.Add(debug.AddButton("Lower hourly collect time", LowerHourlyCollectTime));
        buttons.Add(debug.AddButton("Set bonus step to 3", SetBonusStep3));
    }

    private void LowerHourlyCollectTime()
    {
        this.SetNextCollectTime(true);
        DebugButtonsHandler.Hide();
    }

    private void SetBonusStep3()
    {
        this.SetNextCollectTime(true);
        // Goes through the step setter, so the slot fills refresh at once.
        this._collectStep = 3;
        DebugButtonsHandler.Hide();
    }
}
