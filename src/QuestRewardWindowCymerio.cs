/*
 * Wraps QuestRewardPopupCymerio. ShowQuestReward hands the quest to the popup, reparents the popup
 * under the quest bar at a fixed local offset, and hides this window 0.1 s later. OnBeforeHide
 * uses the quest level and the popup's _newMaxBet flag to choose which slot-machine tutorial pages
 * to request. Set forwards to the popup.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/*
 * Reskinned quest reward window
 */
public class QuestRewardWindowCymerio : WindowV2, IQuestRewardWindow, INewMachineUnlockWindow
{
    #region public fields

    [Header("Popup")]
    [SerializeField]
    private QuestRewardPopupCymerio _popup;

    #endregion


    #region private and protected fields


    private Quest _quest;

    #endregion


    #region Protected Methods

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override bool CanHide()
    {
        return true;
    }

    protected override void OnBeforeHide()
    {
        base.OnBeforeHide();

        // For example, the pick game shows after a level 1 quest, and the gift shop shows when the
        // store gift unlock level is 6 and the quest level is 5. The tutorial is requested only if
        // at least one of the three flags holds.
        bool showPickGame = (_quest._level == 1);
        bool showMaxBet = _popup._newMaxBet;
        bool showGiftShop = LevelTuningManager.GetStoreGiftUnlockLevel() == _quest._level + 1;

        if (showPickGame || showMaxBet || showGiftShop)
        {
            UiManager.instance.ShowSlotMachineTutorial(false, showPickGame, showMaxBet, showGiftShop);
        }
    }

    #endregion


    #region Public Methods

    public void ShowQuestReward(Quest quest, bool popup)
    {
        _quest = quest;
        _popup.ShowQuestReward(quest, popup);
        // Reparents the popup under the quest bar instead of this window, which TryHideCor hides
        // shortly after.
        _popup.transform.SetParent(QuestBar.instance.transform);
        _popup.transform.localPosition = new Vector3(0.0f, -510f, 2000f);
        
        //Some time is required to execute Start() in popup, and we will discard invisible window
        StartCoroutine(TryHideCor());
    }

    private IEnumerator TryHideCor()
    {
        yield return new WaitForSeconds(0.1f);
        TryHide(false);
    }

    public void Set(string themeId, bool removeButtons, string mainText = "", bool showLobbyCard = false)
    {
        _popup.Set(themeId, removeButtons, mainText, showLobbyCard);
    }

    #endregion
}
