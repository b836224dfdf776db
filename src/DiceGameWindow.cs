/*
 * A window that switches between a dice board game and a map of board cards. On show it reads the
 * dice save and does one of two things. If the saved board index is below 3, it spawns that board
 * and hides the map root. Otherwise it shows the map over a black click block. ShowMap and HideMap
 * slide the map with tweens and share _mapShowing and _canHideMap, so a hide is ignored until the
 * show tween has finished. The board is handed ShowMap in Init, and any asset bundle from
 * _downloadRequest is released after the window hides.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class DiceGameWindow : WindowV2 {
    public string _eventName;

    public RectTransform _mapRoot;
    public UnityEngine.UI.Image _mapClickBlock;
    public Transform _boardGameRoot;
    public CanvasGroup _boardGameCg;
    public GameObject _windowRoot;

    public TextBoxProxy[] _cardText;
    public Image[] _cardImages;
    public TextBoxProxy[] _cardRewards;
    public TextBoxProxy _finalRewardText;

    public GameObject _debugButtonRoot;

    DiceGameBoard _boardGame;
    DiceGameManager.DiceGameSave _saveData;

    bool _mapShowing;
    bool _canHideMap;

    public DownloadRequest _downloadRequest { get; set; }

    #region interface

    /// <summary>
    /// Only the card whose index equals the saved board index reacts, so Complete and Locked cards
    /// return early. LoadBoardGame does nothing if a board already exists.
    /// </summary>
    public void CardClicked(int boardIndex) {
        if (_saveData._boardIndex != boardIndex) {
            return;
        }
        LoadBoardGame(boardIndex);
        HideMap();
    }

    #endregion

    protected override void OnBeforeShow() {
        base.OnBeforeShow();
        
        _saveData = DiceGameManager.GetSave();

        // The block starts transparent and inactive, so ShowMap(true) can fade it up to 0.3 alpha
        // from zero.
        _mapClickBlock.color = new Color(0, 0, 0, 0);
        _mapClickBlock.gameObject.SetActive(false);

        //boards left - load current board
        if (_saveData._boardIndex < 3) {
            LoadBoardGame(_saveData._boardIndex);
            _windowRoot.SetActive(false);
        }
        //finished board, show map
        else {
            // The block is set opaque black here, and ShowMap(false) skips the fade, so it stays
            // black behind the map.
            _mapClickBlock.color = Color.black;
            _hideLobbyOnShow = false;
            ShowMap(false);
        }
        
        var eventConfig = DiceGameManager.GetEventConfig();
        // The loop is bounded by _cardRewards.Length, so _cardImages and _boardConfigs need at
        // least that many entries. Each reward is a sprite tag followed by the coin amount
        // formatted with N0, for example 25000 becomes "25,000".
        for (var i = 0; i < _cardRewards.Length; i++) {
            _cardImages[i].color = Color.white;
            _cardRewards[i].text = "<sprite=0>" + eventConfig._boardConfigs[i]._treasureCoinAmount.ToString("N0");
        }

        // With three cards and board index 1: card 0 is Complete in green, card 2 is Locked in
        // grey, and card 1 is Current. With index 3, all three are Complete and the guard below
        // skips Current.
        var boardIndexInt = (int)_saveData._boardIndex;
        for (var i = 0; i < boardIndexInt; i++) {
            _cardText[i].text = "Complete";
            _cardText[i].color = Color.green;
        }
        for (var i = boardIndexInt + 1; i < _cardText.Length; i++) {
            _cardText[i].text = "Locked";
            _cardImages[i].color = new Color(0.8f, 0.8f, 0.8f);
        }
        if (boardIndexInt < _cardText.Length) {
            _cardText[boardIndexInt].text = "Current";
        }
        
        var ec = DiceGameManager.GetEventConfig();
        _finalRewardText.text = ec._finalCoinReward.ToString("N0");

        // Music and auto spin are changed only when opened over the slot machine; OnBeforeHide
        // restarts the music under the same check.
        if (UiManager.instance.InSlotMachine) {
            UiManager.instance.PlayFirstMusic();
            SlotMachine.instance.SetAutoSpin(false);
        }

        _debugButtonRoot.gameObject.SetActive(DataPersister.IsAdmin);
    }
    
    protected override void OnAfterShow() {
        base.OnAfterShow();
        
    }

    /// <summary>
    /// Nulling _boardGame is needed because LoadBoardGame only instantiates when it is null;
    /// rerunning OnBeforeShow rereads the save and loads the next board or shows the map.
    /// </summary>
    public void LoadNewMap() {
        if (_boardGame != null && _boardGame.gameObject != null) {
            Destroy(_boardGame.gameObject);
        }
        _boardGame = null;
        OnBeforeShow();
    }

    /// <summary>
    /// Once a board exists, the boardIndex argument is ignored. The prefab is named
    /// "DiceGameBoard-" plus _eventName and comes from the downloaded bundle when one is loaded,
    /// otherwise from Resources.
    /// </summary>
    void LoadBoardGame(int boardIndex) {
        if (_boardGame == null) {
            //check for asset bundle
            if (_downloadRequest != null && _downloadRequest._assetBundle != null) {
                _boardGame = Instantiate(_downloadRequest._assetBundle.LoadAsset<GameObject>("DiceGameBoard-" + _eventName)).GetComponent<DiceGameBoard>();
                _boardGame._downloadRequest = _downloadRequest;
            }
            else {
                _boardGame = Instantiate(Resources.Load<DiceGameBoard>("DiceGameBoard-" + _eventName));
            }
            // The board is parented under _boardGameRoot at its local origin before Init runs.
            _boardGame.transform.SetParent(_boardGameRoot);
            _boardGame.transform.localPosition = Vector3.zero;

            _boardGame.Init(_eventName, boardIndex, this, ShowMap);
        }
    }

    protected override void OnBeforeHide() {
        base.OnBeforeHide();

        if (UiManager.instance.InSlotMachine) {
            MusicController.instance.PlayMusic();
        }
    }
    
    protected override void OnAfterHide() {
        base.OnAfterHide();

        if (_downloadRequest != null && _downloadRequest._assetBundle != null) {
            _downloadRequest.DoneWithAssetBundle(DownloadRequestSource.DiceGame);
        }
    }

    public void ShowMap() {
        ShowMap(true);
    }

    /// <summary>
    /// A second call while the map is showing returns at once. _canHideMap stays false until the
    /// 0.8 second slide to y 0 completes, so HideMap calls made during the slide do nothing.
    /// </summary>
    public void ShowMap(bool fadeClickBlock) {
        if (_mapShowing) return;
        _mapShowing = true;
        _canHideMap = false;

        _boardGameCg.interactable = false;
        
        _mapClickBlock.gameObject.SetActive(true);
        if (fadeClickBlock) {
            _mapClickBlock.DOFade(0.3f, 0.5f);
        }
        _windowRoot.SetActive(true);
        
        _mapRoot.DOAnchorPosY(0, 0.8f).SetEase(Ease.OutBack)
            .OnComplete(() => {
                _canHideMap = true;
            });
    }

    /// <summary>
    /// With no board loaded, as after all boards are finished, hiding the map closes the whole
    /// window instead.
    /// </summary>
    public void HideMap() {
        if (!_mapShowing || !_canHideMap) return;

        //first board fade in
        if(_boardGame == null) {
            TryHide();
            return;
        }

        // The map slides up to y 680 while the block fades out after a 0.3 second delay. Only when
        // the slide completes is the board made interactable again and its roll count refreshed.
        _mapShowing = false;

        _mapClickBlock.DOFade(0, 0.5f).SetDelay(0.3f);
        _mapRoot.DOAnchorPosY(680f, 0.8f).SetEase(Ease.InBack)
            .OnComplete(() => {
                _windowRoot.SetActive(false);
                _boardGameCg.interactable = true;
                _boardGame.UpdateRollsRemaining();
                _mapClickBlock.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// The bar level is raised on the save, and the board's roll display is refreshed only if a
    /// board is loaded.
    /// </summary>
    public void AddRolls() {
        DiceGameManager.DiceGameSave save = DiceGameManager.GetSave();
        save.IncreaseBarLevel();

        if(_boardGame != null) {
            _boardGame.UpdateRollsRemaining();
        }
    }

    /// <summary>
    /// The persisted dice save is replaced with a fresh one and the window closes.
    /// </summary>
    public void ResetSaveData() {
        DataPersister.instance._data._dgs = new DiceGameManager.DiceGameSave();
        TryHide();
    }
}
