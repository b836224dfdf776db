/*
 * Flow step that shows the review questionnaire after the reels stop, then holds the flow until
 * the screen clears its _showing flag. It fires after a big win outside free spins, a big
 * bonus-game payout, or a free-spin total above the big-win amount once free spins end.
 */
using System.Collections;
using UnityEngine;

public class ReviewPopupFlow : FlowMechanics, IRequireSlotMachine {
    public SlotMachine _slotMachine { get; set; }

    public override void Init(SlotMachineFlow flow) {
        base.Init(flow);
        _slotMachine = _flow._slotMachine;
    }

    /// <summary>
    /// The free max-bet quest and active tournaments suppress the popup. Even when a win qualifies,
    /// the screen's own ShouldShow check has the final say.
    /// </summary>
    public override bool ShouldRun() {
        if (QuestManager.instance.IsFreeMaxBetQuest()) {
            return false;
        }

        if (TournamentDataManager.instance.TournamentActive(true)) {
            return false;
        }

        if (_slotMachine._model._gotBigWin && !_slotMachine._isFreeSpinningOrWonFreeSpins ||
            _slotMachine._bonusGameWinnings >= _slotMachine._model.bigWinAmount && !_slotMachine._isFreeSpinningOrWonFreeSpins ||
            _slotMachine._model._freeSpinPayout > _slotMachine._model.bigWinAmount && _slotMachine._doneFreeSpinning) {
            return ReviewQuestionnaireScreen.ShouldShowReviewQuestionnaireScreen();
        }

        return false;
    }

    public override IEnumerator ReelsHaveStopped() {
        ReviewQuestionnaireScreen._showing = true;
        UiManager.instance.ShowReviewQuestionnaireScreen();
        while (ReviewQuestionnaireScreen._showing) {
            yield return null;
        }
    }
}
