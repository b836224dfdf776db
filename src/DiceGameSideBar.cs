/*
 * Slot-machine side bar whose bar fills with paid bets and awards dice rolls. Awake reads the
 * shared save and config and subscribes to machine events. Each paid spin adds its bet to bar
 * progress, and after a non-free spin sequence a full bar queues the dice window, whose close
 * callback raises the bar level and grants a roll. OnDestroy unsubscribes and releases the bundle
 * the manager passed in.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiceGameSideBar : MonoBehaviour
{
    public ProgressBarControl _progressBar;
    public TextBoxProxy _progressText;
    public RectTransform _root;

    public Vector2 _finalPos;

    private DiceGameManager.DiceGameConfig _configData;

    private DiceGameManager.DiceGameSave _saveData;

    public RectTransform _tooltipRoot;
    private bool _tooltipShowing;
    private bool _tooltipBlock;

    public DownloadRequest _downloadRequest {get;set;}

    private void Awake()
    {
        // The save and config are shared objects, so progress written here is the persisted
        // progress.
        _saveData = DiceGameManager.GetSave();
        _configData = DiceGameManager.GetEventConfig();

        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance.OnEndOfSpinSequenceDone += SlotMachineOnSpinDone;
        SlotMachine.instance.OnIntroComplete += OnMachineIntroComplete;
        SlotMachine.instance.OnBeforeDisable += OnMachineDisable;

        UpdateProgressBar();

        _tooltipRoot.gameObject.SetActive(false);
		// Tooltip starts hidden and shrunk, matching the hidden scale ToggleTooltip animates from.
		_tooltipRoot.localScale = new Vector3(.01f, .01f, 1); 
    }

    private void OnDestroy()
    {
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnEndOfSpinSequenceDone -= SlotMachineOnSpinDone;
        SlotMachine.instance.OnIntroComplete -= OnMachineIntroComplete;
        SlotMachine.instance.OnBeforeDisable -= OnMachineDisable;

        // Releases only a bundle that was actually loaded.
        if(_downloadRequest != null && _downloadRequest._assetBundle != null)
        {
            _downloadRequest.DoneWithAssetBundle(DownloadRequestSource.DiceGame, true);
        }
    }

    private void OnMachineIntroComplete()
    {
        // Extra left shift on very wide screens, taken from _finalPos without changing it, so a
        // later intro does not shift it again.
        Vector2 finalPos = _finalPos;
        if (LetterboxWidescreen.IsSuperWidescreen)
        {
            finalPos.x -= 60;
        }
        
        _root.DOAnchorPos(finalPos, .5f);
    }

    private void OnMachineDisable()
    {
        gameObject.SetActive(false);
    }

    private void OnSpinStart()
    {
        if (SlotMachine.instance._model._spinType == SlotMachineModel.SpinType.Paid)
        {
            // Only paid spins count, adding the current bet to the persisted progress.
            _saveData._barBetProgress = _saveData._barBetProgress + SlotMachine.instance._model._currentBetAmount;
        }

        UpdateProgressBar();
    }

    private void SlotMachineOnSpinDone()
    {
        // Free spins postpone the check until a paid spin sequence ends.
        if (SlotMachine.instance._isFreeSpinningOrWonFreeSpins)
        {
            return;
        }

        double threshold = _configData.GetTuningForBarLevel(_saveData._barTuningLevel);
        float progress = (float)((double)_saveData._barBetProgress / threshold);
        if(progress >= 1)
        {
            // Level and bar advance only when the dice window closes, so the bar stays full while
            // the window is queued.
            System.Action<WindowV2> completeCb = delegate (WindowV2 window)
            {
                _saveData.IncreaseBarLevel();
                UpdateProgressBar();
            };

            if(_downloadRequest != null && _downloadRequest._assetBundle != null)
            {
                string windowName = "DiceGameDiceWindow-" + _configData._eventId;
                GameObject diceWindow = _downloadRequest._assetBundle.LoadAsset<GameObject>(windowName);
                WindowManager.instance.TryShowWindow(
                    new WindowRequest(diceWindow, windowName, 1000, completeCb), 
                    BusyBehaviour.Queue);
            }
            else
            {
                // Without a loaded bundle, falls back to a window looked up by fixed name.
                WindowManager.instance.TryShowWindow("DiceGameDiceWindow-PiratesBooty", completeCb, BusyBehaviour.Queue, 0);
            }
        }
    }

    private void UpdateProgressBar()
    {
        double threshold = _configData.GetTuningForBarLevel(_saveData._barTuningLevel);
        // Progress is clamped for display: 750 bet against a 1000 threshold gives 0.75 and
        // "75.00%", while 1200 shows "100.00%".
        float progress = (float)((double)_saveData._barBetProgress / threshold);
        if(progress >= 1)
        {
            progress = 1;
        }
        
        _progressBar.SetValue(progress, false);

        _progressText.text = (progress * 100).ToString("N2") + "%";
    }

    public void ToggleTooltip()
	{
		// Clicks during the 0.35-second tween are ignored until OnComplete clears the block.
		if (_tooltipBlock) {
			return;
		}

		_tooltipBlock = true;

		_tooltipShowing = !_tooltipShowing;

		Vector3 scale = _tooltipShowing ? Vector3.one : new Vector3(.01f, .01f, 1);

		// Activated before both animations so the shrink is visible, then hidden only once it
		// ends.
		_tooltipRoot.gameObject.SetActive (true);
		_tooltipRoot.DOScale(scale, 0.35f).SetEase (Ease.InCubic).OnComplete (() => {
			_tooltipBlock = false;
			_tooltipRoot.gameObject.SetActive (_tooltipShowing);
		});
	}

    public void ViewButtonClicked()
    {
        if (SlotMachine.instance.IsSpinningOrEndOfSpin)
        {
            return;
        }

        // Blocked while a spin or its end sequence is running.
        DiceGameManager.ShowDiceGame();        
    }
}
