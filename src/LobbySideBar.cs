/*
 * Runs the lobby's heroes side bar as a singleton holding a lock icon and an available-chests
 * badge. Once tuning data arrives, it waits for the free chest model. It then refreshes the badge
 * and refreshes it again on chest added or removed, a free chest becoming available, or a quest
 * level-up.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class LobbySideBar : MonoBehaviour
{
    public Transform _heroesButton;
    HeroCollectDataCollector _heroDataCollector;
    public GameObject _availableChestsIcon;
    TextBoxProxy _availableChestsText;
    public Transform _heroesLockIcon;
    public Transform _heroesTooltipParent;
    public static LobbySideBar instance;

    private void Awake()
    {
        // A later copy destroys its whole GameObject, keeping the first instance.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Takes the collector's static instance during Awake, so it must already exist by then.
        _heroDataCollector = HeroCollectDataCollector.instance;
        _availableChestsText = _availableChestsIcon.GetComponentInChildren<TextBoxProxy>();
        _availableChestsIcon.SetActive(false);
        TuningDataManager.instance.AddOnGotTuningDataCallback(OnGotTuningDataCallback);
    }
    void OnGotTuningDataCallback(TuningData data)
    {
        StartCoroutine(OnGotTuningCor());
    }

    IEnumerator OnGotTuningCor()
    {
        while (!_heroDataCollector._pdObject._freeChestModel._initialized)
        {
            yield return null;
        }
        RefreshAvailableChestsIcon();
        _heroDataCollector._pdObject.OnChestAdded += RefreshAvailableChestsIcon;
        _heroDataCollector._pdObject.OnChestRemoved += RefreshAvailableChestsIcon;
        _heroDataCollector._pdObject.OnFreeChestBecameAvailable += RefreshAvailableChestsIcon;
        // The level value is ignored; a level-up may change the chest state.
        QuestManager.instance.OnQuestCompleteLevelUp += (int level) =>
        {
            RefreshAvailableChestsIcon();
        };
    }

    public void RefreshAvailableChestsIcon()
    {
        // While locked, only the lock shows; the chest badge keeps its state, hidden since Awake.
        if (_heroDataCollector._pdObject.IsLocked())
        {
            _heroesLockIcon.gameObject.SetActive(true);
            return;
        }
        else
        {
            _heroesLockIcon.gameObject.SetActive(false);
        }

        int count = 0;
        // The badge shows when chests are available, and its text gets the count from the out
        // parameter.
        _availableChestsIcon.SetActive(_heroDataCollector._pdObject.HasChestsAvailable(out count));
        _availableChestsText.text = count.ToString();
    }

    public void ShowHeroCollectWindow()
    {
        //pressing it from outside/hidden
        if (_heroDataCollector != null && TuningDataManager.instance._tuningDataDownloaded)
        {
            // Locked: tooltip plus lock wiggle; unlocked: forces the collectable card window open.
            if (_heroDataCollector._pdObject.IsLocked())
            {
                ShowTooltip();
                AnimateLock(_heroesLockIcon);
                return;
            }

            UiManager.instance.ShowCollectableCardWindow(BusyBehaviour.ForceShow);
        }
    }

    void ShowTooltip()
    {
        SmallTooltipBox.SetupAndShow("card-unlock", "Unlocks at\nLEVEL " + _heroDataCollector._tuningObject.UnlockLevel(), (GameObject go) =>
        {
            go.transform.SetParent(_heroesTooltipParent, false);
        });
    }

    public void AnimateLock(Transform lockT)
    {
        if (lockT != null)
        {
            float rotationTime = 0.1f;
            DOTween.Kill(lockT.GetInstanceID());
            // Same 0.7 s wiggle as the bottom bar, keyed by instance ID so presses restart it.
            DOTween.Sequence().Append(lockT.DORotate(new Vector3(0, 0, 20), rotationTime)).
                   Append(lockT.DORotate(new Vector3(0, 0, -20), rotationTime).SetLoops(5, LoopType.Yoyo)).
                   Append(lockT.DORotate(new Vector3(0, 0, 0), rotationTime)).SetId(lockT.GetInstanceID());
        }
    }

}
