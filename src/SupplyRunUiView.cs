/*
 * Drives a row of supply-run slot buttons from the hero-collect persisted data, showing each slot
 * as locked, open, on a timer or ready to collect. Button i corresponds to
 * _pd._supplyRunModels[i]. SetupSupplyRunButtons rebuilds every state once tuning data is
 * available, on VIP and quest level-ups, and whenever Update sees a running timer reach zero.
 * Clicks either show an unlock tooltip or open the supply-run window, first opening the hero main
 * window if this view is not inside one.
 */
using System;
using UnityEngine;

public class SupplyRunUiView : MonoBehaviour
{
    public SupplyRunButton[]    _supplyRunButtons;

    [TextArea]
    public string               _vipToolTipText;

    private bool                _initialized;
    private HeroCollectPersistedData _pd;
    private HeroCollectTuning _heroCollectTuning;

    void Awake()
    {
        // The collector singleton must already hold its persisted data and tuning objects when
        // this view wakes.
        _pd = HeroCollectDataCollector.instance._pdObject;
        _heroCollectTuning = HeroCollectDataCollector.instance._tuningObject;
        
        // Buttons are first set up only after tuning data has arrived, either right away or from
        // the download callback.
        if (!TuningDataManager.instance._tuningDataDownloaded)
        {
            TuningDataManager.instance.AddOnGotTuningDataCallback(data =>
            {
                SetupSupplyRunButtons();
            });
        }
        else
        {
            SetupSupplyRunButtons();
        }

        // The optional int parameter lets the same method serve as the handler for both events;
        // its value is ignored. Both subscriptions are removed in OnDestroy.
        Brain.instance._vipManagerModel._onVipLevelUp += SetupSupplyRunButtons;
        QuestManager.instance.OnQuestCompleteLevelUp  += SetupSupplyRunButtons;
    }

    void OnDestroy()
    {
        Brain.instance._vipManagerModel._onVipLevelUp -= SetupSupplyRunButtons;
        QuestManager.instance.OnQuestCompleteLevelUp  -= SetupSupplyRunButtons;
    }

    void Update()
    {
        // Nothing is read from the models until the first setup has assigned every button a state.
        if (!_initialized) return;
        
        for (int i = 0; i < _supplyRunButtons.Length; i++)
        {
            if (_supplyRunButtons[i]._buttonStatus != SupplyRunButton.ButtonStatus.Timer) continue;
            
            // Only timer buttons are read here, and the Timer state is set only for slots that
            // have a model, so index i exists.
            TimeSpan timeLeft = _pd._supplyRunModels[i]._data._timeRunEnd - ServerTimeManager.instance.GetServerTimeUtcNow();
                
            if (timeLeft.TotalSeconds>0f)
            {   
                // Example: 1 h 5 m 9 s shows as "01:05:09". TimeSpan.Hours excludes whole days, so
                // a run longer than 24 hours shows only the remaining hours past full days.
                _supplyRunButtons[i]._timerText.text = $"{timeLeft.Hours:D2}:{timeLeft.Minutes:D2}:{timeLeft.Seconds:D2}";
            }
            else // Timer is done, refresh buttons
            {
                // Rebuilding re-evaluates every slot, including this one, against its run's
                // completion.
                SetupSupplyRunButtons();
            }
        }
    }

    public void SetupSupplyRunButtons(int level = 0)
    {
        for (int i = 0; i < _supplyRunButtons.Length; i++)
        {
            bool available = i < _pd._supplyRunModels.Count;
            
            // A locked feature, or a slot index beyond the model count, shows Locked. Otherwise an
            // inactive run is Open, a complete one is Collect, and a running one is Timer.
            if (_pd.IsLocked()
                || !available)
            {
                _supplyRunButtons[i].SetButtonStatus(SupplyRunButton.ButtonStatus.Locked);
            }
            else if (available)
            {
                if (!_pd._supplyRunModels[i]._data._activeSupplyRun)
                {
                    _supplyRunButtons[i].SetButtonStatus(SupplyRunButton.ButtonStatus.Open);
                }
                else if (_pd._supplyRunModels[i].SupplyRunComplete())
                {
                    _supplyRunButtons[i].SetButtonStatus(SupplyRunButton.ButtonStatus.Collect);
                }
                else
                {
                    _supplyRunButtons[i].SetButtonStatus(SupplyRunButton.ButtonStatus.Timer);
                }
            }
        }

        _initialized = true;
    }

    public void SupplyRunButtonClicked(int modelIndex)
    {
        SupplyRunButton.ButtonStatus  s = _supplyRunButtons[modelIndex]._buttonStatus;

        switch (s)
        {
            case SupplyRunButton.ButtonStatus.Locked:
                // VIP slots show the configured text; other slots show the unlock level from
                // tuning.
                if (_supplyRunButtons[modelIndex]._vipSlot)
                {
                    _supplyRunButtons[modelIndex].ShowToolTip(_vipToolTipText);
                }
                else
                {
                    _supplyRunButtons[modelIndex].ShowToolTip($"Unlocks at\nLEVEL {_heroCollectTuning.UnlockLevel()}");
                }

                LobbyBottomBar.instance.AnimateLock((_supplyRunButtons[modelIndex]._lockImg));

                break;

            case SupplyRunButton.ButtonStatus.Open:
            case SupplyRunButton.ButtonStatus.Collect:
                // Outside a HeroMainWindow, the collectable card window is requested first, and
                // the supply-run window is opened on it 0.25 seconds after it is created.
                var heroWindow = GetComponentInParent<HeroMainWindow>();
                if (heroWindow == null)
                {
                    WindowManager.instance.TryShowWindow(UiManager.instance._footprint.collectableCardWindow,
                        v2 =>
                        {
                            heroWindow = v2.GetComponent<HeroMainWindow>();
                            HelperMethods.CallAfterDelay(() =>
                            {
                                heroWindow.ShowSupplyRunWindow(modelIndex);
                            }, 0.25f);
                        }, BusyBehaviour.ForceShow, 1);
                }
                else
                {
                    heroWindow.ShowSupplyRunWindow(modelIndex);
                }

                break;
            // Clicks on a running timer are ignored.
            case SupplyRunButton.ButtonStatus.Timer:
                break;
        }
    }

    [Serializable]
    public class SupplyRunButton
    {
        public ButtonStatus _buttonStatus;
        public Transform    _lockedTf;
        public Transform    _lockImg;
        public Transform    _openTf;
        public Transform    _timerTf;
        public TextBoxProxy _timerText;
        public Transform    _collectTf;
        public Transform    _toolTip;
        public bool         _overrideToolTipSize;
        public Vector2      _toolTipSizeOverride;
        public bool         _vipSlot;

        public void SetButtonStatus(ButtonStatus status)
        {
            // Exactly one of the four state objects is active after this call.
            _buttonStatus = status;
            _lockedTf.gameObject.SetActive(      _buttonStatus == ButtonStatus.Locked);
            _openTf  .gameObject.SetActive(      _buttonStatus == ButtonStatus.Open);
            _timerTf .gameObject.SetActive(      _buttonStatus == ButtonStatus.Timer);
            _collectTf.gameObject.SetActive(     _buttonStatus == ButtonStatus.Collect);
        }

        public void ShowToolTip(string text)
        {
            string toolTipID = $"supply-run-unlock";
            if (_vipSlot)
            {
                // VIP slots use a separate tooltip id, so VIP and regular tooltips are kept
                // distinct.
                toolTipID += "-vip";
            }

            SmallTooltipBox.SetupAndShow(toolTipID, text, go =>
            {
                // The tooltip keeps its local layout under _toolTip. The optional size override
                // applies to the first RectTransform found on it or its children.
                go.transform.SetParent(_toolTip, false);

                if (_overrideToolTipSize)
                {
                    var rect = go.GetComponentInChildren<RectTransform>();
                    rect.sizeDelta = _toolTipSizeOverride;
                }
            });
        }

        public enum ButtonStatus
        {
            Locked,
            Open,
            Timer,
            Collect
        } 
    }
}
