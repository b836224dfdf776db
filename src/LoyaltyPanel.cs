/*
 * Shows the loyalty star card. Each filled slot reflects a star in the persisted loyaltyStars
 * count, and once that count reaches TuningData._ls, a collect button pays a coin reward and
 * subtracts _ls stars. IAPScreenV2 adds stars to persisted data and then calls Animate, which
 * flies a cloned star group into the slots and keeps _animating raised while it runs so the caller
 * can wait.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoyaltyPanel : MonoBehaviour
{
    [Serializable]
    public class Star
    {
        public Image _empty;
        public Image _fill;
    }

    public bool _animating { get; private set; }

    [SerializeField]
    private TextBoxProxy _loyalRewardAmountText;

    [SerializeField]
    private Button _collectButton;

    [SerializeField]
    private List<Star> _stars = new List<Star>();

    private void Awake()
    {
        _collectButton.onClick.AddListener(CollectButtonOnClick);
        Setup();
    }

    /// <summary>
    /// When a reward is waiting, every slot is shown filled. Otherwise the first loyaltyStars slots
    /// are filled, so 3 stars fill slots 0 to 2.
    /// </summary>
    public void Setup()
    {
        ObscuredInt data = DataPersister.instance._data.loyaltyStars;

        for (int i = 0; i < _stars.Count; i++)
        {
            if (HasLoyaltyReward())
            {
                _stars[i]._fill.gameObject.SetActive(true);
            }
            else if (i < (int)data)
            {
                _stars[i]._fill.gameObject.SetActive(true);
            }
            else
            {
                _stars[i]._fill.gameObject.SetActive(false);
            }
        }

        if (HasLoyaltyReward())
        {
            ShowCollectButton();
        }
        else
        {
            HideCollectButton();
        }

        double amount = TuningDataManager._data.GetLoyaltyStarsAmount();

        _loyalRewardAmountText.text = "<sprite=0>" + amount.ToString("N0") + " Reward!";
    }

    public void Animate(LoyaltyStar stars)
    {
        StartCoroutine(AnimateCor(stars));
    }

    /// <summary>
    /// The clone gets its own Canvas in the Popup sorting layer so the flying stars draw above
    /// other UI, while the original group is hidden and restored afterwards. Stars move one at a
    /// time, each waiting for its tween to finish before the next starts.
    /// </summary>
    private IEnumerator AnimateCor(LoyaltyStar stars)
    {
        _animating = true;

        PersistedData pd = DataPersister.instance._data;
        TuningData tuning = TuningDataManager._data;
        if (stars != null)
        {
            GameObject starsClone = GameObject.Instantiate(stars._root);
            starsClone.transform.SetParent(stars._root.transform.parent, false);
            Canvas cnv = starsClone.AddComponent<Canvas>();
            cnv.overrideSorting = true;
            cnv.sortingLayerName = "Popup";
            starsClone.transform.localPosition = stars._root.transform.localPosition;
            stars._root.SetActive(false);
            for (int i = 0; i < stars._count; i++)
            {
                Transform child = starsClone.transform.GetChild(i);
                // The count already includes the new stars, so this walks the last _count slots
                // and wraps around with the modulo. With _ls at 5, a new total of 7 and _count 3,
                // the indices are 4, 0 and 1.
                int index = ((int)pd.loyaltyStars - stars._count + i) % tuning._ls;
                Star targetStar = _stars[index];
                Tweener tw = child.DOMove(targetStar._fill.transform.position, 0.4f).OnComplete(() =>
                 {
                     targetStar._fill.gameObject.SetActive(true);
                     child.gameObject.SetActive(false);

                     targetStar._fill.transform.DOScale(1, 0.3f).From().SetEase(Ease.OutBack);
                 });

                yield return tw.WaitForCompletion();
            }

            GameObject.Destroy(starsClone);
            stars._root.SetActive(true);
        }

        if (HasLoyaltyReward())
        {
            ShowCollectButton();
        }
        else
        {
            HideCollectButton();
        }

        _animating = false;
    }

    private void CollectButtonOnClick()
    {
        if (HasLoyaltyReward() == false)
        {
            HideCollectButton();
            return;
        }

        StartCoroutine(CollectRewardCor());
    }

    /// <summary>
    /// Coins are granted and stars subtracted before saving, so the save holds both changes. The
    /// panel is rebuilt only after the reward dialog finishes.
    /// </summary>
    private IEnumerator CollectRewardCor()
    {
        TuningData tuning = TuningDataManager._data;
        double loyaltyStarsAward = tuning.GetLoyaltyStarsAmount();
        Brain.instance._credits.AddCredits(loyaltyStarsAward, false, CreditBalanceModel.Giver.Other);
        LoyaltyRewardCollected();
        DataPersister.instance.SaveData();

        TrackingEngine.UploadEvent(new TrackingEvent(
            TrackingEventCategory.collect,
            TrackingEventType.coin_store)
        {
            sub1 = TrackingEventSub1.loyalty_stamps,
            coin_source = (ulong)loyaltyStarsAward,
            cnt = 1,
            success = true,
        }, true);

        yield return UiManager.instance.ShowRewardDialog("Loyalty Reward", loyaltyStarsAward, true);

        Setup();
    }

    public bool HasLoyaltyReward()
    {
        PersistedData pd = DataPersister.instance._data;
        TuningData td = TuningDataManager._data;
        return (int)pd.loyaltyStars >= td._ls;
    }

    /// <summary>
    /// Subtracts exactly _ls, so stars above the threshold carry over: 7 stars with _ls at 5 leaves
    /// 2.
    /// </summary>
    public bool LoyaltyRewardCollected()
    {
        if (HasLoyaltyReward() == false)
            return false;

        PersistedData pd = DataPersister.instance._data;
        TuningData td = TuningDataManager._data;
        pd.loyaltyStars -= td._ls;
        return true;
    }

    private void ShowCollectButton()
    {
        _collectButton.SafeSetStatus(true);
        _collectButton.transform.localScale = Vector3.one;
        // Scale is reset first so repeated calls don't stack. The two yoyo loops grow the button
        // to 1.1 and return it once.
        _collectButton.transform.DOScale(1.1f, 0.2f).SetLoops(2, LoopType.Yoyo);
    }

    private void HideCollectButton()
    {
        _collectButton.SafeSetStatus(false);
    }
}
