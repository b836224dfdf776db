/*
 * Fills a VIP promo panel once, on Awake. If the promo is already active it shows the purchased
 * layout with the days left; otherwise it shows the available layout with the full duration and
 * the store price. Both layouts take reward amounts from the VIP model, matched by prize type. The
 * purchase button opens the VIP promo through PromoManager and then closes the nearest enclosing
 * window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VipPromoPanel : MonoBehaviour
{
    [System.Serializable]
    public class Reward
    {
        public TreasurePrizeType _type;

        public GameObject _root;

        public TextBoxProxy _amount;

        public bool _useSprite;

        public Image _icon;
    }

    [System.Serializable]
    public class AvailablePanel
    {
        public GameObject _root;

        public TextBoxProxy _daysLeft;
        public TextBoxProxy _price;

        public Button _purchaseButton;

        /// <summary>
        /// Prepended directly to the store price string, so keep its trailing space.
        /// </summary>
        public string _pricePrefix = "Only ";

        public List<Reward> _rewards = new List<Reward>();
    }

    [System.Serializable]
    public class PurchasedPanel
    {
        public GameObject _root;

        public TextBoxProxy _daysLeft;
        public List<Reward> _rewards = new List<Reward>();
    }

    [SerializeField]
    private AvailablePanel _availablePanel;

    [SerializeField]
    private PurchasedPanel _purchasedPanel;

    private void Awake()
    {
        _availablePanel._purchaseButton.onClick.AddListener(OnPurchase);

        Init();
    }

    private void Init()
    {
        var vip = Brain.instance._vipManagerModel;
        var rewards = vip.GetPromoRewards();

        // Setup purchased panel
        if (vip._promoActive == true)
        {
            // The panel being set up is passed first and the other panel second.
            FCUtils.SafeSetStatusInv(_purchasedPanel._root, _availablePanel._root);

            TextBoxProxy.SafeSetText(_purchasedPanel._daysLeft, vip._promoDaysLeft.ToString("N0"));

            // Setup rewards
            SetupRewards(_purchasedPanel._rewards, rewards);
        }
        // Setup available panel
        else
        {
            FCUtils.SafeSetStatusInv(_availablePanel._root, _purchasedPanel._root);

            // Whole days of the promo duration, formatted with group separators; for example, 30.0
            // days becomes "30".
            TextBoxProxy.SafeSetText(_availablePanel._daysLeft, vip._promoDuration.TotalDays.ToString("N0"));
            TextBoxProxy.SafeSetText(_availablePanel._price,  _availablePanel._pricePrefix + GetVipPromoPrice());

            // Setup rewards
            SetupRewards(_availablePanel._rewards, rewards);
        }
    }

    private void SetupRewards(List<Reward> rewardViews, List<VipManagerModel.PromoReward> rewards)
    {
        foreach (VipManagerModel.PromoReward r in rewards)
        {
            // Each reward fills the first view of the same type; rewards without a view are
            // skipped silently, and views without a reward keep their existing text.
            Reward rv = rewardViews.Find(rtype => rtype._type == r._type);

            if (rv != null)
            {
                // For example, 12500 with _useSprite set becomes the sprite tag followed by
                // "12,500" under a culture that groups digits with commas.
                rv._amount.text = (rv._useSprite ? "<sprite=0>" : string.Empty) + r._amount.ToString("N0");
            }
        }
    }

    private void OnPurchase()
    {
        var vipPromo = PromoManager.GetVipDataPromo();

        if (vipPromo != null)
        {
            PromoManager.DownloadAndShowPromo(vipPromo);

            // Try to find a WindowV2 and close it
            Transform p = transform.parent;

            // Walks up the parents and tries to hide only the nearest WindowV2; if that window
            // refuses to hide, no ancestor further up is tried.
            while (p != null)
            {
                WindowV2 w = p.GetComponent<WindowV2>();

                if (w != null)
                {
                    w.TryHide();
                    break;
                }

                p = p.parent;
            }            
        }
    }

    private string GetVipPromoPrice()
    {
        var vipPromo = PromoManager.GetVipDataPromo();

        if (vipPromo == null)
        {
            return string.Empty;
        }
        else
        {
            // Uses the price of the promo's first combo; when no VIP promo exists, the empty
            // string leaves only the prefix on screen.
            return IapManager.instance.GetPriceForSku(vipPromo._comboInfo[0].GetFullSku());
        }
    }
}
