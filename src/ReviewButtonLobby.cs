using UnityEngine;

/// <summary>
/// The lobby button that invites the player to rate the game for a coin reward; shown while the
/// current build has not been reviewed and a reward is set.
/// </summary>
public class ReviewButtonLobby : MonoBehaviour
{
    public bool ShouldShowButton()
    {
        if (DataPersister.instance == null || DataPersister.instance._data == null || TuningDataManager._data == null)
        {
            return false;
        }
        return TuningDataManager._data.incentReviewCoinAmount > 0
            && DataPersister.instance._data.lastReviewAppVersion < AppVersion.buildDateInt;
    }

    public void OnClick()
    {
        UiManager.instance.ShowReviewScreen(false);
    }
}
