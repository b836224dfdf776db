/*
 * Lists a quest's reward tiers, one row per chest index. Init fills the rows the quest level has
 * unlocked, hides the rest, and shows unlock info on the first locked row that has an info object.
 * RowSelected applies the chosen tier: it sets the star index, resets progress when the tier
 * changes, and adjusts the bet. When progress would be lost, it asks for confirmation through the
 * overview screen first.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestSelect : MonoBehaviour
{
    #region sub classes

    [System.Serializable]
    public class Row
    {
        public GameObject _root;
        public TextBoxProxy _quest;
        public TextBoxProxy _coins;
        public TextBoxProxy _gems;
        public TextBoxProxy _pinata;
        public TextBoxProxy _minBet;
        public TextBoxProxy[] _unlockLevel;
        public Image _symbolImage;

        /// <summary>
        /// The row index serves as the chest index and as the index into quest._rewards and
        /// GetBetAmount. The pinata label is hidden when the tier has no pinata points.
        /// </summary>
        public void Fill(Quest quest, int index)
        {
            _quest.text = quest.GetInstructionTextSimple();
            _coins.text = HelperMethods.ConvertToShortNumberNotation3(quest._rewards[index]);
            var chestInfo = QuestManager.instance.GetChestInfo(index);
            _gems.text = chestInfo._gemReward.ToString("N0");
            _pinata.text = chestInfo._pinataPoints.ToString();
            _pinata.gameObject.SetActive((chestInfo._pinataPoints > 0));

            _minBet.text = HelperMethods.ConvertToShortNumberNotation3(quest.GetBetAmount(index));

            Sprite fuelSprite = quest.GetSymbolSprite();
            if (fuelSprite != null)
            {
                _symbolImage.sprite = fuelSprite;
                _symbolImage.transform.parent.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Label i shows the unlock level of chest startIndex + i. For example, startIndex 2 with
        /// two labels shows chests 2 and 3.
        /// </summary>
        public void FillUnlockLevels(int startIndex)
        {
            for (int i = 0; i < _unlockLevel.Length; i++)
            {
                QuestChestInfo info = QuestManager.instance.GetChestInfo(startIndex + i);
                _unlockLevel[i].text = string.Format("Unlock at level {0:N0}", info._unlockLevel);
            }
        }
    }

    #endregion


    #region public fields

    public TextBoxProxy _questLevel;
    public TextBoxProxy _questTitle;

    public Row[] _rows;
    public GameObject[] _unlockInfo;

    #endregion

    #region private and protected fields

    private Quest _quest;
    private QuestOverviewScreen _overviewScreen;

    #endregion


    #region Public Methods

    public void Init(Quest quest, QuestOverviewScreen overviewScreen)
    {
        _quest = quest;
        _questLevel.text = _quest._level.ToString();
        _questTitle.text = _quest.GetTitleText();

        _overviewScreen = overviewScreen;

        bool first = false;
        for (int i = 0; i < _rows.Length; i++)
        {
            Row row = _rows[i];
            QuestChestInfo info = QuestManager.instance.GetChestInfo(i);
            // For example, a chest with unlock level 10 and a quest at level 8 hides the row.
            if (info._unlockLevel > quest._level)
            {
                //>Row not available
                row._root.SetActive(false);
                // first makes sure only one unlock panel is shown, on the first locked row that
                // has one. _unlockInfo needs at least as many entries as _rows.
                if (!first && _unlockInfo[i] != null)
                {
                    first = true;
                    _unlockInfo[i].SetActive(true);
                    row.FillUnlockLevels(i);
                }
            }
            else
            {
                row.Fill(_quest, i);
            }
        }
    }

    public void RowSelected(int index)
    {
        // Holds the current star index; choosing a different index means switching tiers.
        var needReset = QuestManager.instance.GetStarIndex();
        
        // Applies the selection. It is run directly, or after confirmation when progress would be
        // reset.
        System.Action onStarted = () => {
            if (needReset != index)
            { 
                _quest.Reset();
            }
            DataPersister.instance._data.questSelectLastShownLevel = _quest._level;

            QuestManager.instance.SetStarIndex(index);

            // Change the bet based on the quest minimum.
            double minBet = _quest.GetBetAmount(index);
            // A bet below the tier minimum is raised to that amount; otherwise the bet drops to
            // index 0.
            if (SlotMachine.instance._model._currentBetAmount < minBet)
            {
                SlotMachine.instance.SetBetIndexByAmount(minBet);
            }
            else
            {
                // Set the bet to minimum so its bet is locked.
                SlotMachine.instance.ChangeBetIndex(0);
            }

            _overviewScreen.OnCloseClick();
        };
        
        // With progress made, choosing another tier needs confirmation, and choosing the same tier
        // just closes. With no progress, the choice is applied at once.
        if(_quest._progress>0.0)
        {
            if(needReset != index)
            {
                _overviewScreen.ShowConfirmPopup(onStarted);
            }
            else
            {
                _overviewScreen.OnCloseClick();
            }
        }
        else
        {
            onStarted();
        }
    }
    
    #endregion
}
