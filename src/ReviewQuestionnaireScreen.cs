using System;

/// <summary>
/// Asks after a big win whether the player enjoys the game: yes leads to the rating screen, no to
/// the feedback mail. It is offered when the game has not been reviewed in this build and the
/// review interval has passed; _showing is set by the flow while it waits for the answer.
/// </summary>
public class ReviewQuestionnaireScreen : WindowV2
{
    public static bool _showing;

    public static bool ShouldShowReviewQuestionnaireScreen()
    {
        if (_showing || DataPersister.instance == null || DataPersister.instance._data == null || DataPersister.instance._log == null)
        {
            return false;
        }
        PersistedData pd = DataPersister.instance._data;
        PersistedDataLog pl = DataPersister.instance._log;
        if (pd.lastReviewAppVersion >= AppVersion.buildDateInt || pl.stopPopUpReviewThisVersion >= AppVersion.buildDateInt)
        {
            return false;
        }
        // Never asked before, or the interval (in days) since the last time has passed.
        return pl.lastReviewAppTime == DateTime.MinValue
            || pl.lastReviewAppTime.ToLocalTime().AddDays(pl.currentReviewAppInterval) < DateTime.Now;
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
