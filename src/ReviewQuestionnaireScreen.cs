using System;

/// <summary>
/// Asks after a big win whether the player enjoys the game: yes leads to the rating screen, no to
/// the feedback mail. It is offered when ReviewScreen's pop-up gate lets it (the tuning's review
/// version, level and incentive, this build not reviewed, the interval passed); _showing is set by
/// the flow while it waits for the answer.
/// </summary>
public class ReviewQuestionnaireScreen : WindowV2
{
    public static bool _showing;

    public static bool ShouldShowReviewQuestionnaireScreen()
    {
        // The automatic pop-up's own gate: tuning, level, incentive, this build and the interval.
        return !_showing && ReviewScreen.ShouldShowPopUpReviewScreen();
    }

    protected override void OnBeforeShow()
    {
        base.OnBeforeShow();
        // The rating screen shares the prefab; the questions show only when this is shown as a window.
        _root.gameObject.SetActive(true);
    }

    public void YesPressed()
    {
        TryHide();
        UiManager.instance.ShowReviewScreen(true);
    }

    public void NoPressed()
    {
        TryHide();
        OptionsScreen.SendFeedback(null, "Review Questionnaire Feedback");
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();
        if (DataPersister.instance != null && DataPersister.instance._log != null)
        {
            DataPersister.instance._log.lastReviewAppTime = DateTime.UtcNow;
        }
        _showing = false;
    }
}
