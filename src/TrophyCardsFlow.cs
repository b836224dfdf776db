/*
 * Shows a trophy-card window when cards were granted this spin and holds the flow until no window
 * is showing.
 */
using System.Collections;
using FC;
using UnityEngine;

public class TrophyCardsFlow : FlowMechanics {
    public override bool ShouldRun() {
        return CardManagerModel.GotRandomSpinCards || CardManagerModel.GotTutorialCards;
    }

    public override IEnumerator ReelsHaveStopped() {
        // Tutorial cards take precedence. Otherwise random spin cards pick the spin grant type,
        // and anything else the free-card type.
        if (CardManagerModel.GotTutorialCards) {
            UiManager.instance.ShowTrophyCardTutorialWindow(false);
        }
        else {
            UiManager.instance.ShowTrophyCardGrantWindow(CardManagerModel.GotRandomSpinCards ? TrophyCardGrantWindow.GrantType.SpinCards : TrophyCardGrantWindow.GrantType.FreeCards);
        }

        // Waits on any window, not only the one opened here.
        while (WindowManager.instance.IsShowingWindow()) {
            yield return null;
        }
    }
}
