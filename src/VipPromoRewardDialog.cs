/*
 * Shows the VIP promo reward and waits for the player to claim it. After the claim it plays prize
 * animations, grants coins and VIP points, marks the reward claimed and closes itself. Awake fills
 * the reward texts and disables the claim button. After the show transition, Animate enables the
 * button one second in and polls a flag that the button sets. CanHide returns false until Animate
 * finishes, so close and back attempts fail while the claim is pending or the grant is running.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VipPromoRewardDialog : WindowV2
{
    /// <summary>
    /// Holds the last dialog that ran Awake; nothing here clears it.
    /// </summary>
    public static VipPromoRewardDialog instance;

    /// <summary>
    /// The collet reward button
    /// </summary>
    public Button _claimReward;

    /// <summary>
    /// The text that tells the user how many days they have left
    /// </summary>
    public TextBoxProxy _daysLeft;

    [System.Serializable]
    public class Reward
    {
        public TreasurePrizeType _type;

        public GameObject _root;

        public TextBoxProxy _amount;

        public bool _useSprite;

        public Image _icon;

        public Projectiles _projectiles;

        public Transform _diePrefab;
    }

    [Header("Sounds")]
    public FCSoundClip _soundIntro;

    public FCSoundClip _soundGiftPrizePop;

    [Header("UI")]
    public List<Reward> _rewards = new List<Reward>();

    /// <summary>
    /// Gate for CanHide, set only at the end of Animate.
    /// </summary>
    private bool _done;

    private bool _claimTrigger;

    private void Awake()
    {
        instance = this;
        _done = false;

        _claimReward.onClick.AddListener(ClaimRewards);
        _claimReward.interactable = false;

        SetData();
    }

    public void SetData()
    {
        var vip = Brain.instance._vipManagerModel;
        var rewards = vip.GetPromoRewards();

        SetupRewards(_rewards, rewards);

        TextBoxProxy.SafeSetText(_daysLeft, vip._promoDaysLeft.ToString("N0"));
    }

    protected override void OnAfterShow()
    {
        base.OnAfterShow();

        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        FadeMusicWithLowPassFiler();
        PlaySound(_soundIntro);

        yield return new WaitForSeconds(1.0f);

        _claimReward.interactable = true;
        PlaySound(_soundGiftPrizePop);

        // Yields once per frame until ClaimRewards sets the flag; the coroutine stops if the
        // object is destroyed first.
        while (_claimTrigger == false)
        {
            yield return null;
        }

        var vip = Brain.instance._vipManagerModel;
        // Rewards are read again here rather than reused from SetData, so the grant reflects the
        // model at claim time.
        var rewards = vip.GetPromoRewards();

        // Animate the animations and collect the prizes
        List<PostPurchaseAnimator.PrizeEntry> prizesW = new List<PostPurchaseAnimator.PrizeEntry>();

        rewards.ForEach(r => prizesW.Add(new PostPurchaseAnimator.PrizeEntry(r._amount, r._type)));

        // The animation call is not awaited, so the grants below run in the same frame.
        PostPurchaseAnimator.AnimatePrizes(prizesW, GetPrizeViews(), false, true);

        foreach (VipManagerModel.PromoReward r in rewards)
        {
            // Only coin and VIP-point rewards are granted; any other type is logged as an error
            // and skipped, but PromoClaimReward still runs.
            switch (r._type)
            {
                case TreasurePrizeType.CoinVariableAmount:
                    Brain.instance._credits.AddCredits(r._amount, false);
                    break;
                case TreasurePrizeType.VIPPoints:
                    var vipRes = Brain.instance._vipManagerModel.AddPointsNoMult((float)r._amount, TrackingEventSub2.vippromo, ServerTimeManager.instance.GetServerTimeUtcNow());
                    break;
                default:
                    ZENLANIX.Debug.LogError("Reward not supported " + r._type);
                    break;
            }
        }

        vip.PromoClaimReward();
        TrackingEngine.UploadEvent(GetTrackingEvent());

        yield return _rootCg.DOFade(0f, 0.2f).WaitForCompletion();

        RemoveMusicLowPassFilter();
        // _done must be set before TryHide; otherwise CanHide refuses and the dialog stays open at
        // zero alpha.
        _done = true;
        TryHide();
    }

    public TrackingEvent GetTrackingEvent()
    {
        PromoInfo vipPromo = PromoManager.GetVipDataPromo();
        // The amounts come from the promo's first combo, not from the rewards granted in Animate,
        // and the ulong casts drop fractions.
        PromoInfo.ComboInfo cmb = vipPromo.GetCombo(0);

        TrackingEvent e = new TrackingEvent(TrackingEventCategory.collect,
                                            TrackingEventType.promo)
        {
            promo = vipPromo._id,
            asset_bundle = vipPromo._url,
            store = vipPromo._type,
            segment = vipPromo._segmentName,
            refer = "VipPromoRewardDialog",
            interaction = "collect",
            coin_source = (ulong)cmb._coinAmount,
            gem_source = (ulong)cmb._gemAmount,
            vip_exp_source = (ulong)cmb._vipPoints,

            val = 1d,
            sub3 = vipPromo._tokenName,
            sub4 = vipPromo._tokenState,
            sub5 = vipPromo._tokenName2,
            sub6 = vipPromo._tokenState2
        };

        return e;
    }

    protected override bool CanHide()
    {
        return _done;
    }

    private void SetupRewards(List<Reward> rewardViews, List<VipManagerModel.PromoReward> rewards)
    {
        foreach (VipManagerModel.PromoReward r in rewards)
        {
            Reward rv = rewardViews.Find(rtype => rtype._type == r._type);

            if (rv != null)
            {
                rv._amount.text = (rv._useSprite ? "<sprite=0>" : string.Empty) + r._amount.ToString("N0");
            }
            else
            {
                // Unlike VipPromoPanel, a reward with no matching view is reported as an error.
                ZENLANIX.Debug.LogError("Reward view not found for " + r._type);
            }
        }
    }

    private void ClaimRewards()
    {
        _claimTrigger = true;
    }

    private void FadeMusicWithLowPassFiler()
    {
        if (AudioPlayer.instance != null)
        {
            AudioPlayer.instance.FadeMusicWithLowPassFiler();
        }
    }

    private void RemoveMusicLowPassFilter()
    {
        if (AudioPlayer.instance != null)
        {
            AudioPlayer.instance.RemoveMusicLowPassFilter();
        }
    }

    private void PlaySound(FCSoundClip clip, float delay = 0.0f, float duration = 0f)
    {
        if (AudioPlayer.instance != null && FCSoundClip.IsValid(clip))
        {
            // A zero duration uses the short overload; any other duration plays in the Important
            // sound group with that length.
            if (Mathf.Approximately(duration, 0.0f))
            {
                AudioPlayer.instance.PlaySoundEffect(clip, delay);
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(clip, delay, 1f, null, null, 0f, 1f, 0f, null,
                                                     AudioPlayer.SoundGroup.Important, duration);
            }
        }
    }

    private List<PostPurchaseAnimator.PrizeView> GetPrizeViews()
    {
        List<PostPurchaseAnimator.PrizeView> rv = new List<PostPurchaseAnimator.PrizeView>();

        _rewards.ForEach(r =>
        {
            // Every configured view gets a target: coins fly to the total-credits coin target, and
            // a Pinata view flies to the bonus coin source instead.
            Vector3 to = CreditBalance.instanceTotalCredits._coinTarget.position;

            if (r._type == TreasurePrizeType.Pinata)
            {
                to = Bonus.instance._coinSource.transform.position;
            }

            rv.Add(new PostPurchaseAnimator.PrizeView()
            {
                _projectiles = r._projectiles,
                _diePrefab = r._diePrefab,
                _type = r._type,
                from = r._root.transform.position,
                to = to
            });
        });

        return rv;
    }
}
