/*
 * Runs a dig-for-treasure bonus round: Init restores how many digs remain from the saved pick list
 * and spawns one clickable node per position, then each click runs a coroutine that spends a dig,
 * decides between the one-off chest jackpot and a coin prize, pays credits, saves the pick and
 * animates the shovel and the node's reveal. When digs run out, a jackpot or no-jackpot summary is
 * shown. Closing or hiding that summary either closes the window or loads a new map, depending on
 * the saved board index. Saved picks and rewards are shared with GetCoinReward, so prize amounts
 * already won are not dealt again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Random = System.Random;


public class DiceGameBonus : MonoBehaviour
{
    public DiceGameBonusNode _nodePrefab;
    public Transform[] _nodePositions;
    public Image[] _shovelsRemaining;
    public TextBoxProxy _chestRewardText;
    public TextBoxProxy _digsRemainingText;
    public Transform _shovelRoot;
    public float _shovelRevealDelay;
    public Animator _bonusAnimator;
    public Animator _shovelAnimator;
    public Sprite _chestPrizeSprite;

    public CanvasGroup _jackpotRoot;
    public TextBoxProxy _jackpotText;

    public CanvasGroup _completeNoJackpotCg;
    public TextBoxProxy _completeNoJackpotText;
    public TextBoxProxy _nodesRemaining;

    public FCSoundClip _normalWin;
    public FCSoundClip _jackpotWin;

    /// <summary>
    /// Digs left in the current round; DoPick decrements it before each reveal, and zero ends the
    /// round.
    /// </summary>
    private int _picksLeft;
    private Action _onBonusComplete;
    private Button[] _prizeButtons;
    private DiceGameManager.DiceGameSave _saveData;
    private DiceGameBoard.DiceGameBoardConfig _boardConfig;
    private DiceGameWindow _window;
    private bool _gotJackpot;
    /// <summary>
    /// Sum of every credit paid during this bonus, shown on whichever summary panel appears.
    /// </summary>
    private double _totalCoinReward = 0;

    /// <summary>
    /// Audio source handed back by the win sound callback, kept so HideJackpotScreen can fade it
    /// out.
    /// </summary>
    private AudioSource _winSource;

    public void Init(DiceGameBoard.DiceGameBoardConfig boardConfig, DiceGameWindow window, Action onBonusComplete)
    {
        _saveData = DiceGameManager.GetSave();
        // Saved picks count in threes, so a resumed round continues where it stopped, e.g. 4 saved
        // picks gives 3 - 1 = 2 digs, while 0 or 3 saved picks gives a full 3.
        _picksLeft = 3 - (_saveData._bonusGamePicks.Count % 3);
        _boardConfig = boardConfig;
        _window = window;
        _chestRewardText.text = "<sprite=0>" + boardConfig._treasureCoinAmount.ToString("N0");
        _onBonusComplete = onBonusComplete;
        _digsRemainingText.text = _picksLeft + " DIGS REMAINING";
        _shovelRoot.gameObject.SetActive(false);

        for (int i = 0; i < _shovelsRemaining.Length; i++)
        {
            _shovelsRemaining[i].gameObject.SetActive(i < _picksLeft);
        }

        List<Button> buttons = new List<Button>();
        
        for (int i = 0; i < _nodePositions.Length; i++)
        {
            DiceGameBonusNode node = Instantiate(_nodePrefab);
            node.transform.SetParent(_nodePositions[i]);
            node.transform.localPosition = Vector3.zero;
            // Nodes whose index is already in the saved pick list start with their mound hidden.
            node.Init(this, i, _saveData._bonusGamePicks.Contains(i));

            Button button = node.GetComponentInChildren<Button>();
            
            if (button != null)
            {
                buttons.Add(button);
            }
        }

        _prizeButtons = buttons.ToArray();
    }

    public void PrizeClicked(DiceGameBonusNode node)
    {
        StartCoroutine(PrizeRevealCor(node));
    }

    private IEnumerator PrizeRevealCor(DiceGameBonusNode node)
    {
        // Buttons stay locked for the whole reveal so a second click cannot start a parallel
        // coroutine.
        SetButtonStatus(false);
        
        DoPick();

        // Counted after DoPick but before this pick is saved, e.g. 12 positions with 2 saved picks
        // gives 10.
        int numPrizesLeft = _nodePositions.Length - _saveData._bonusGamePicks.Count;
        bool jackpot = false;

        // Range with int bounds excludes the upper value, so this is a 1-in-numPrizesLeft chance,
        // forced once 4 or fewer prizes remain; the jackpot can be won only once per bonus.
        if (!_gotJackpot && (UnityEngine.Random.Range(0, numPrizesLeft) == 0 || numPrizesLeft <= 4))
        {
            jackpot = true;
            _gotJackpot = true;
            Brain.instance._credits.AddCredits(_boardConfig._treasureCoinAmount, true,
                CreditBalanceModel.Giver.SlotMachineWin);
            _totalCoinReward += _boardConfig._treasureCoinAmount;
            _saveData.IncreaseBoardIndex(_boardConfig._treasureCoinAmount);

            // Once the board index reaches 3, the event's final reward is paid on top and a
            // completion event is tracked.
            if ((int) _saveData._boardIndex >= 3)
            {
                DiceGameManager.DiceGameConfig eventConfig = DiceGameManager.GetEventConfig();
                Brain.instance._credits.AddCredits(eventConfig._finalCoinReward, true,
                    CreditBalanceModel.Giver.SlotMachineWin);
                _totalCoinReward += eventConfig._finalCoinReward;
                
                _saveData.SendTrackingEvent(te =>
                {
                    te.interaction = "dice game complete";
                    te.coin_source = (ulong) eventConfig._finalCoinReward;
                });
            }
        }
        else
        {
            double coinReward = GetCoinReward();

            Brain.instance._credits.AddCredits(coinReward, true, CreditBalanceModel.Giver.SlotMachineWin);
            _totalCoinReward += coinReward;

            node.SetCoinReward(coinReward);
            
            _saveData.SendTrackingEvent(te =>
            {
                te.interaction = "dig";
                te.coin_source = (ulong) coinReward;
            });

            // Picks are saved only before the jackpot is found, so later digs in the same round
            // are not recorded.
            if (!_gotJackpot)
            {
                // save state
                _saveData._bonusGamePicks.Add(node._prizeIndex);
                _saveData._bonusGameRewards.Add(coinReward);

                // On the last dig of a round without the jackpot, the saved board is reset.
                if (_picksLeft == 0)
                {
                    _saveData.ResetBoard(6);
                }
            }
        }

        yield return new WaitForSeconds(0.25f);
        
        _shovelRoot.position = node.transform.position;
        _shovelRoot.gameObject.SetActive(true);
        _shovelAnimator.SetTrigger("Dig");
        
        yield return new WaitForSeconds(_shovelRevealDelay);

        yield return node.RevealPrize(jackpot ? _chestPrizeSprite : null);

        // setup next pick
        if (_picksLeft > 0)
        {
            SetButtonStatus(true);
        }
        else 
        {
            yield return new WaitForSeconds(1f);
            OnPicksComplete();
        }
    }

    private void SetButtonStatus(bool status)
    {
        foreach (Button _btn in _prizeButtons)
        {
            _btn.interactable = status;
        }
    }

    private void DoPick()
    {
        _picksLeft--;
        _digsRemainingText.text = _picksLeft + " DIGS REMAINING";
        // Digs are removed from the end, so the shovel icon at the new count fades out, e.g. going
        // from 3 to 2 fades index 2.
        _shovelsRemaining[_picksLeft].DOFade(0, 0.3f);
    }

    private double GetCoinReward()
    {
        // Each saved reward cancels one matching configured amount, so a duplicated amount in the
        // config can still be dealt once per copy, e.g. config 100, 100, 500 with saved 100 leaves
        // 100 and 500.
        List<double> allRewards = _boardConfig._bonusCoinRewards.ToList();
        List<CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble> pickedRewards = _saveData._bonusGameRewards.ToList();

        // remove used rewards
        for (int i = allRewards.Count - 1; i >= 0; i--)
        {
            bool next = false;
            
            for (int j = pickedRewards.Count - 1; j >= 0; j--)
            {
                if (allRewards[i] == pickedRewards[j])
                {
                    allRewards.RemoveAt(i);
                    pickedRewards.RemoveAt(j);
                    next = true;
                    break;
                }
            }

            if (next)
            {
                continue;
            }
        }

        // One of the amounts that remain is chosen uniformly at random.
        double _reward = allRewards[UnityEngine.Random.Range(0, allRewards.Count)];
        return _reward;
    }

    private void OnPicksComplete()
    {
        if (_gotJackpot)
        {
            _jackpotText.text = "<sprite=0>" + _totalCoinReward.ToString("N0");

            _jackpotRoot.gameObject.SetActive(true);
            _jackpotRoot.DOFade(1, 0.3f);

            AudioPlayer.instance.PlaySoundEffect(_jackpotWin, 0, 1, s =>
            {
                _winSource = s;
            });
        }
        else
        {
            // The no-jackpot panel shows how many positions were never dug.
            int _remaining = _nodePositions.Length - _saveData._bonusGamePicks.Count;
            _nodesRemaining.text = _remaining.ToString();
            
            _completeNoJackpotText.text = "<sprite=0>" + _totalCoinReward.ToString("N0");

            _completeNoJackpotCg.gameObject.SetActive(true);
            _completeNoJackpotCg.DOFade(1, 0.3f);

            AudioPlayer.instance.PlaySoundEffect(_normalWin, 0, 1, s =>
            {
                _winSource = s;
            });
        }
    }

    public void CloseBonus()
    {
        gameObject.SetActive(false);
        // The callback runs before destruction, while this object still exists.
        _onBonusComplete();
        Destroy(gameObject);
    }

    public void HideJackpotScreen()
    {
        if (_winSource != null && _winSource.isPlaying)
        {
            _winSource.DOFade(0, 0.5f);
        }
        
        // At board index 3 or more the whole window is hidden; otherwise a new map is loaded and
        // this bonus is destroyed.
        if ((int) _saveData._boardIndex >= 3)
        {
            _window.TryHide(true);    
        }
        else
        {
            _window.LoadNewMap();
            Destroy(gameObject);
        }
    }
}
