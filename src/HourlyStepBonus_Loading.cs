/*
 * The Loading state shows the loading object and, about once a second, checks that tuning data,
 * server time and saved data are all available before choosing Ready or Waiting.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public partial class HourlyStepBonus : MonoBehaviour
{
    private void StateLoadingAwake()
    {
        this._stateUpdate.Add(State.Loading, StateLoadingUpdate);
        this._stateEnter.Add(State.Loading, StateLoadingEnter);
        this._stateExit.Add(State.Loading, StateLoadingExit);
    }

    private void StateLoadingUpdate()
    {
        // The unscaled time, cut down to whole seconds, must pass the last checked second, so the
        // readiness checks run at most once per second.
        if (this._prevUpdateSec >= (uint)Time.unscaledTime)
        {
            return;
        }

        if (TuningDataManager.instance != null && TuningDataManager.instance._tuningDataDownloaded &&
            ServerTimeManager.instance != null && ServerTimeManager.instance._hasServerTime &&
            DataPersister.instance != null && DataPersister.instance._loadedData)
        {
            this._lastCollectTime = HelperMethods.ConvertFromUnixTimestamp(DataPersister.instance._data.chestCollectStartTime);
            this.SetNextCollectTime();
            this.BonusState = this.IsBonusReady() ? State.Ready : State.Waiting;
        }

        this._prevUpdateSec = (uint)Time.unscaledTime;
    }

    private void StateLoadingEnter()
    {
        this._loadingObject.SetActive(true);
    }

    private void StateLoadingExit()
    {
        this._loadingObject.SetActive(false);
    }
}
