/*
 * Runs one board of a dice event, from building the nodes to the player's hops, bonus entry and
 * the roll-count display. Init loads the save, turns each node slot into a node of the right kind
 * and places the player. A roll click updates the save model right away through DoRoll and the
 * landing node's OnPlayerLandModel, then fires animator triggers. Animation events are expected to
 * call the die-face and RollDice methods. RollDice starts the visible hop, and OnPlayerDoneMoving
 * runs the landing effects and either starts the bonus or shows the dice again. _rollBlock stays
 * set from the roll click until landing, and while it is set the close and tutorial actions are
 * ignored.
 */
using System;
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

public class DiceGameBoard : MonoBehaviour {
    [Serializable]
    public class NodePrefabConfig {
        public Transform _nodePosition;
        public DiceGameBoardNodeConfig _config;
    }
    
    [Serializable]
    public class DiceGameBoardConfig {
        public int[] _prizeIndexes;
        public WeightedItems<double> _prizeWeights;
        public double[] _bonusCoinRewards;
        public double _treasureCoinAmount;

        public DiceGameBoardConfig() {
            _prizeWeights = new WeightedItems<double>();
        }
    }

    /// <summary>
    /// One entry per board slot, in path order; the last entry is always the final node.
    /// </summary>
    public NodePrefabConfig[] _nodeConfig;
    public DiceGameBoardNode _nodePrefab;
    public DiceGameBoardNodePrize _nodePrizePrefab;
    public DiceGameBoardNodeFastForward _nodeFastForwardPrefab;
    public DiceGameBoardNode _nodeFinalPrefab;
    /// <summary>
    /// Node the player jumps to after the bonus game finishes.
    /// </summary>
    public int _finalNodeFastForwardIndex;

    public DiceGameBoardPlayer _player;
    public TextBoxProxy _chestRewardText;
    public TextBoxProxy _topBarRewardText;
    public TextBoxProxy _rollsRemaining;
    public TextBoxProxy _coinRewardtext;
    public GameObject _noRollsTip;

    public GameObject[] _diceNumbers;
    public float _showDiceDelay;

    public bool _debugLogs;
    public int _testBoardIndex;

    public FCSoundClip _soundDieRoll;
    public FCSoundClip _soundMove;
    public FCSoundClip _soundBonusStart;
    public FCSoundClip _soundBonusComplete;

    private DiceGameBoardNode[] _nodes;
    private bool _playerMoving;
    private string _eventName;
    private DiceGameManager.DiceGameSave _saveData;
    private Action _closeAction;
    private DiceGameWindow _window;

    /// <summary>
    /// Save index before the current roll; hops start here because the save already holds the
    /// destination.
    /// </summary>
    private int _startNodeIndex;
    /// <summary>
    /// Face of the current roll, used as 1 to 6 by ShowRealDieSide and added to _startNodeIndex by
    /// RollDice.
    /// </summary>
    private int _nextDieRoll;
    private bool _rollBlock;
    private static Action<TrackingEvent> cbf;

    public DiceGameBoardConfig _boardConfig { get; private set; }
    public Animator _animator { get; private set; }
    public DownloadRequest _downloadRequest { get; set; }

    public void Init(string eventName, int boardIndex, DiceGameWindow window, Action closeAction) {
        _animator = GetComponent<Animator>();
        
        _eventName = eventName;
        _window = window;
        _closeAction = closeAction;
        LoadSave();
        _nodes = new DiceGameBoardNode[_nodeConfig.Length];

        var config = DiceGameManager.GetEventConfig();
        _boardConfig = config._boardConfigs[boardIndex];
        
        // The checks run in order: last slot, then prize list, then fast-forward config. An index
        // that is in _prizeIndexes and also has a fast-forward config becomes a prize node.
        for (int i = 0; i < _nodeConfig.Length; i++) {
            NodePrefabConfig nodeConfig = _nodeConfig[i];
            
            DiceGameBoardNode prefab = _nodePrefab;
            if (i == _nodeConfig.Length - 1) {
                prefab = _nodeFinalPrefab;
            }
            else if (_boardConfig._prizeIndexes.Contains(i)) {
                prefab = _nodePrizePrefab;
            }
            else if (nodeConfig._config is DiceGameBoardNodeFastForwardConfig) {
                prefab = _nodeFastForwardPrefab;
            }
            
            DiceGameBoardNode node = Instantiate(prefab);
            node.Init(i, nodeConfig._nodePosition, nodeConfig._config);
            _nodes[i] = node;
        }

        _player.Init(_saveData, _nodes);

        // A fresh save (board 0, node 0) opens the tutorial, and a save already on the last node
        // goes straight to the bonus state.
        if (_saveData._boardIndex == 0 && _saveData._nodeIndex == 0) {
            ShowTutorial();
        }
        else if (_saveData._nodeIndex == _nodes.Length - 1) {
            _animator.SetTrigger("ToBonus");
        }

        _topBarRewardText.text = _boardConfig._treasureCoinAmount.ToString("N0");
    }

    private void Start() {
        GetComponent<RectTransform>().sizeDelta = Vector2.zero;
    }

    private void LoadSave() {
        _saveData = DiceGameManager.GetSave();    
        UpdateRollsRemaining();
    }

    public void UpdateRollsRemaining() {
        // Pluralizes the label, so 1 gives "1 roll remaining" and 0 gives "0 rolls remaining". At
        // 0 the no-rolls tip is also shown.
        _rollsRemaining.text = $"{_saveData._numDiceRolls} roll{(_saveData._numDiceRolls == 1 ? string.Empty : "s")} remaining";
        _animator.SetInteger("NumRolls", _saveData._numDiceRolls);
        _noRollsTip.SetActive(_saveData._numDiceRolls == 0);
    }

    public void MovePlayerToNode(int targetIndex) {
        if (!_playerMoving) {
            StartCoroutine(MovePlayerToNodeCor(targetIndex));
        }
        else {
            ZENLANIX.Debug.LogError("DiceGameBoard error: player already moving");
        }
    }

    /// <summary>
    /// Single jump that skips the nodes in between, used for fast-forward warps and the post-bonus
    /// move. It sets _playerMoving so that the landing code in progress knows a move has started.
    /// </summary>
    public void MovePlayerToNodeDirect(int targetIndex, float jumpPower, float jumpTime, float delay) {
        _playerMoving = true;
        _player.transform.DOCurvedMove2D(_nodes[targetIndex].transform.position, jumpPower, jumpTime)
            .SetDelay(delay)
            .SetEase(Ease.InOutCirc)
            .OnComplete(() => OnPlayerDoneMoving(targetIndex));
    }

    private IEnumerator MovePlayerToNodeCor(int targetIndex) {
        _playerMoving = true;
        Transform playerT = _player.transform;        
        // Hops one node at a time and waits for each tween. Each hop uses the jump settings of the
        // node it leaves. If targetIndex is not greater than _startNodeIndex, no hop runs and the
        // landing happens at once.
        for (int i = _startNodeIndex; i < targetIndex; i++) {
            DiceGameBoardNode thisNode = _nodes[i];
            DiceGameBoardNode nextNode = _nodes[i + 1];
            AudioPlayer.instance.PlaySoundEffect(_soundMove);
            yield return playerT.DOCurvedMove2D(nextNode.transform.position, thisNode._config._jumpPower, thisNode._config._jumpTime)
                .SetDelay(0.1f)
                .SetEase(Ease.InOutQuad)
                .WaitForCompletion();
        }

        OnPlayerDoneMoving(targetIndex);
    }

    private void OnPlayerDoneMoving(int index) {
        _playerMoving = false;
        _rollBlock = false;
        DiceGameBoardNode node = _nodes[index];
        // A fast-forward node's OnPlayerLand calls MovePlayerToNodeDirect, which sets
        // _playerMoving again. The check below then skips the dice prompt until the warp lands.
        node.OnPlayerLand(this, _player);
        UpdateRollsRemaining();

        // Reads the save rather than index, because the save index was already moved on at roll
        // time.
        if (_saveData._nodeIndex == _nodes.Length - 1) {
            Log("Final node reached, starting bonus game");
            _animator.SetTrigger("ToBonus");
        }
        else if(!_playerMoving){
            StartCoroutine(CallAfterDelay(_showDiceDelay, () => {
                _animator.SetTrigger("DiceShow");
            }));
        }
    }

    private IEnumerator CallAfterDelay(float delay, Action cb) {
        yield return new WaitForSeconds(delay);
        cb();
    }

    public void StartBonusGame() {
        AudioPlayer.instance.PlaySoundEffect(_soundBonusStart);
        DiceGameBonus bonus;
        // Uses the downloaded asset bundle when one is present, otherwise falls back to Resources.
        // Both look up the name "DiceGameBonus-" plus the event name.
        if (_downloadRequest != null && _downloadRequest._assetBundle != null) {
            bonus = Instantiate(_downloadRequest._assetBundle.LoadAsset<GameObject>("DiceGameBonus-" + _eventName)).GetComponent<DiceGameBonus>();
        }
        else {
            bonus = Instantiate(Resources.Load<DiceGameBonus>("DiceGameBonus-" + _eventName));
        }
        // Puts the bonus beside the board under the same parent, at local origin.
        bonus.transform.SetParent(transform.parent);
        bonus.transform.localPosition = Vector3.zero;
        bonus.Init(_boardConfig, _window, OnBonusGameComplete);
        _saveData.SendTrackingEvent(te => te.interaction = "start bonus");
    }

    public void GiveCoinReward(double coinReward) {
        _coinRewardtext.text = $"<sprite=0>{coinReward:N0}";
        _animator.SetTrigger("CoinReward");
    }

    private void OnBonusGameComplete() {
        AudioPlayer.instance.PlaySoundEffect(_soundBonusComplete);
        // The jump back uses the settings of the node the player is on, with a 1 s delay.
        DiceGameBoardNode node = _nodes[_saveData._nodeIndex];
        MovePlayerToNodeDirect(_finalNodeFastForwardIndex, node._config._jumpPower, node._config._jumpTime, 1f);
    }

    public void RollButtonClicked() {
        // Ignores clicks while a roll is in progress or when no rolls are left.
        if (_rollBlock || _saveData._numDiceRolls <= 0) {
            return;
        }

        _rollBlock = true;
        _startNodeIndex = _saveData._nodeIndex;
        // DoRoll updates the save's node index and returns the face value. The node at the new
        // index then applies its model effects, such as a prize or a fast-forward, before any
        // animation plays.
        _nextDieRoll = _saveData.DoRoll(_nodes.Length - 1);
        _nodes[_saveData._nodeIndex].OnPlayerLandModel(this, _saveData);
        _animator.SetTrigger("DiceExit");
    }

    public void PlayDieRollSound() {
        AudioPlayer.instance.PlaySoundEffect(_soundDieRoll);
    }

    public void ShowRandomDieSide() {
        int rnd = UnityEngine.Random.Range(0, 6);
        // Assumes _diceNumbers holds at least six faces, with index 0 showing 1.
        for (int i = 0; i < 6; i++) {
            _diceNumbers[i].SetActive(i == rnd);
        }
    }

    public void ShowRealDieSide() {
        for (int i = 0; i < 6; i++) {
            // A roll of 4 activates _diceNumbers[3].
            _diceNumbers[i].SetActive(i == _nextDieRoll - 1);
        }
    }

    public void RollDice() {
        Log("dice roll: " + _nextDieRoll);
        // Clamped to the final node: with 20 nodes, start 17 and a roll of 5, min(19, 22) gives
        // 19.
        int targetIndex = Mathf.Min(_nodes.Length - 1, _startNodeIndex + _nextDieRoll);
        MovePlayerToNode(targetIndex);
        // Clears triggers that may still be pending so they don't replay on the next roll.
        _animator.ResetTrigger("CoinRewardExit");
        _animator.ResetTrigger("DiceExit");
    }

    public void HideBoardGame() {
        if (_rollBlock) {
            return;
        }

        _closeAction();
    }

    public void TutorialExitButtonClicked() {
        _animator.SetTrigger("TutorialExit");
    }

    public void ShowTutorial() {
        if (_rollBlock) {
            return;
        }
        _animator.SetTrigger("Tutorial");
    }

    public void CloseWindow() {
        if (_rollBlock) {
            return;
        }

        _window.TryHide(true);
    }

    public void Log(string message) {
        message = $"DiceGame({_eventName}): {message}";
        // With _debugLogs on, messages go out at error level; otherwise at normal log level.
        if (_debugLogs) {
            ZENLANIX.Debug.LogError(message);
        }
        else {
            ZENLANIX.Debug.Log(message);
        }
    }
}
