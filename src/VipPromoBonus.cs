/*
 * Polls about every two seconds and asks UiManager to show the VIP promo reward. It only asks when
 * the game and IAP tuning data are loaded, the promo is active and the VIP model says a reward can
 * be claimed.
 */
using ZENLANIX;
using UnityEngine;

public class VipPromoBonus : MonoBehaviour
{
    private void Awake()
    {
        DataPersister.instance.AddOnDataLoadedCallback(DataLoaded);
    }

    private void DataLoaded(PersistedData data)
    {
    }

    private float _lastCheck;
    private void Update()
    {
        float timeNow = Time.unscaledTime;

        // Unscaled time keeps the poll running while the time scale is paused or slowed;
        // _lastCheck starts at 0, so the first check comes after two seconds.
        if (timeNow - _lastCheck > 2f)
        {
            CheckForPromoReward();

            _lastCheck = timeNow;
        }        
    }

    public void CheckForPromoReward()
    {
        if (!Brain.FullyLoaded || IapManager.instance == null || !IapManager.instance._gotTuningData)
        {
            return;
        }

        VipManagerModel vipManager = Brain.instance._vipManagerModel;

        if (vipManager._promoActive == false)
        {
            return;
        }

        if (vipManager.PromoCanClaimReward() == true)
        {
            ShowRewardDialog();
        }
    }

    private void ShowRewardDialog()
    {
        if (Brain.FullyLoaded && IapManager.instance._gotTuningData)
        {
            UiManager.instance.ShowVipPromoReward();
        }
    }
}
