/*
 * Lists bet options for a quest, each row pairing a bet index with a bonus progress level that
 * cuts the number of spins needed. Init fills the rows from QuestManager's progress levels in
 * reverse order, with the last row reflecting the current bet. A MaxBet quest shows a single row
 * at the top bet. RowSelected applies that row's bet index and closes the overview.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestSelectBets : MonoBehaviour
{
    #region sub classes

    [System.Serializable]
    public class Row
    {
        public GameObject _root;
        public TextBoxProxy _quest;
        public TextBoxProxy _bonusPercent;
        public TextBoxProxy _minBet;
        public Image _symbolImage;

        /// <summary>
        /// Stored by Fill so RowSelected can apply it.
        /// </summary>
        public int _betIndex { get; private set; }

        public void Fill(Quest quest, QuestManager.BonusProgressLevel bonusLevel, int betIndex)
        {
            _betIndex = betIndex;

            if (bonusLevel != null)
            {
                // For example, quantity 100 with base percent 1.25 gives ceil(80) = 80 spins, and
                // the label shows +25%. A base percent of 1 hides the label.
                double numSpins = System.Math.Ceiling(quest._quantity / bonusLevel._basePercent);
                _quest.text = quest.GetInstructionTextSimpleForQuantity(numSpins);

                float baseBonus = bonusLevel._basePercent - 1.0f;
                if (baseBonus == 0)
                {
                    _bonusPercent.gameObject.SetActive(false);
                }
                else
                {
                    _bonusPercent.text = string.Format("+{0:N0}%", baseBonus*100.0f);
                }
            }
            else
            {
                _quest.text = quest.GetInstructionTextSimple();
                _bonusPercent.gameObject.SetActive(false);
            }

            // betIndex must lie within _betAmounts.
            var betAmounts = SlotMachine.instance._model._betAmounts;
            var minBet = betAmounts[betIndex];
            _minBet.text = HelperMethods.ConvertToShortNumberNotation3(minBet);

            Sprite fuelSprite = quest.GetSymbolSprite();
            if (fuelSprite != null)
            {
                _symbolImage.sprite = fuelSprite;
                _symbolImage.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    #endregion


    #region public fields

    public TextBoxProxy _questLevel;
    public TextBoxProxy _questTitle;

    public Row[] _rows;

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

        var minBetIndex = SlotMachine.instance._model.GetBetIndexForAmount(_quest.GetMinBet());
        var numBetIndexes = SlotMachine.instance._model._betAmounts.Length;
        // The number of bet steps from the minimum upward. For example, 10 amounts with minimum
        // index 3 give 7.
        var numAffectedBetIndexes = numBetIndexes - minBetIndex;

        var progressLevels = QuestManager.instance._progressLevels;
        // The quest's own bonus level; its percent between the minimum and current bet sets up the
        // last row.
        var endProgressLevel = progressLevels[QuestManager.instance.GetBonusProgressLevelForQuest(_quest)];

        // The current bet index is raised to at least the minimum bet index.
        var currentBetIndex = Mathf.Max(SlotMachine.instance._model._currentBetAmountIndex, minBetIndex);
        var currentBetProgressLevel = new QuestManager.BonusProgressLevel()
        {
            _baseBetIndex = minBetIndex,
            _basePercent = endProgressLevel.GetBonusPercent(minBetIndex, currentBetIndex),
            _addPercent = endProgressLevel._addPercent
        };

        for (int i = 0; i < _rows.Length; i++)
        {
            Row row = _rows[i];

            if(_quest._type == Quest.Type.MaxBet)
            {
                if(i == 0)
                {
                    // A MaxBet quest uses the highest bet index with no bonus in its first row and
                    // hides every other row.
                    row.Fill(_quest, null, SlotMachine.instance._model._betAmounts.Length - 1);
                }
                else
                {
                    row._root.SetActive(false);
                }
                continue;
            }

            bool lastRow = (i == _rows.Length - 1);
            // Rows before the last take progress levels in reverse order. With 4 rows, row 0 uses
            // level 3 and row 2 uses level 1. progressLevels needs at least _rows.Length - 1
            // entries.
            QuestManager.BonusProgressLevel bonusLevel = (lastRow) ? currentBetProgressLevel : progressLevels[_rows.Length - 1 - i];

            // Hides a row whose bet offset reaches past the available bets. For example, with 7
            // affected indexes, an offset of 7 is hidden.
            if (bonusLevel._baseBetIndex >= numAffectedBetIndexes)
            {
                //>Row not available
                row._root.SetActive(false);
            }
            else
            {
                // Rows before the last use the minimum bet index plus the level's offset; the last
                // row uses the current bet.
                row.Fill(_quest, bonusLevel, (lastRow) ? currentBetIndex : minBetIndex + bonusLevel._baseBetIndex);
            }
        }
    }

    public void RowSelected(int index)
    {
        SlotMachine.instance.SetBetIndex(_rows[index]._betIndex);

        _overviewScreen.OnCloseClick();
    }
    
    #endregion
}
