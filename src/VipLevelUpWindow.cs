/*
 * Shows the coins awarded for a VIP level-up and adds them to the balance model as soon as the
 * window is initialised. On hide, it adds the same amount to the on-screen total and plays a coin
 * burst toward the lobby balance.
 */
using UnityEngine;
using UnityEngine.UI;

public class VipLevelUpWindow : WindowV2
{
    public TextBoxProxy _creditAmountText;
    public Image _vipBadgeImage;
    private double _creditAmount;

    public void Init(VipLevelInfo vipLevel)
    {
        _creditAmount = vipLevel._vipLevelUpCoinReward;
        // The reward is base × level-tuning multiplier × package multiplier; for example 1000 × 2
        // × 1.5 gives 3000.
        _creditAmount *= LevelTuningManager.GetCoinMultiplierForLevel();
        _creditAmount *= vipLevel._coinPackageMultiplier;

        if (_vipBadgeImage != null)
        {
            _vipBadgeImage.sprite = vipLevel.GetSettings()._badge;
        }

        if (_creditAmountText != null)
        {
            _creditAmountText.text = "<sprite=0>" + _creditAmount.ToString("N0");
        }  

        Brain.instance._credits.AddCredits(_creditAmount, false,
                CreditBalanceModel.Giver.Other,
                0, false);
    }

    protected override void OnAfterHide()
    {
        base.OnAfterHide();

        // Init must have run first, because the amount added to the on-screen balance is the one
        // Init stored.
        CreditBalance.instanceTotalCredits.AddCredits(_creditAmount,
                                   false, false,
                                   CreditBalanceModel.Giver.SlotMachineWin,
                                   string.Empty,
                                   0, 2f, false, false);

        var inboxTargetPos = LobbyTopBar.instance._creditBalance.GetComponent<RectTransform>().position;
        // Zeroing z puts the coin target on the z = 0 plane.
        inboxTargetPos.z = 0;

        var coinPileController = CoinPileController.instance;  
        coinPileController.SetTarget(inboxTargetPos);

        const float oneTimeOnly = 1f;
        coinPileController.Explode(oneTimeOnly, _creditAmountText.transform.position, layer: "FSW");
    }
}
