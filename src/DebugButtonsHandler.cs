using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The actions of the debug panel's buttons (on the panel with OptionsScreenDebugButtons):
/// forcing the next spin's outcome, changing the save (level, VIP, piggy bank, bonuses, reviews,
/// promos), switching servers and debug switches. A forced outcome applies to the next spin of
/// the loaded machine.
/// </summary>
public class DebugButtonsHandler : MonoBehaviour
{
    const double PIGGY_SMALL = 100000;
    const double PIGGY_BIG = 1000000;
    const int EXTRA_SPINS = 40;
    const double DEBUG_POST_IAP_COINS = 1000000;
    const float DEBUG_POST_IAP_VIP = 100f;
    const string DEBUG_COIN_SKU = "coins1";
    const float CLOUD_SYNC_TIMEOUT = 30f;

    /// <summary>
    /// Whether the game's HUD (top and bottom bars) is shown.
    /// </summary>
    public static bool _visibleHud = true;

    public DebugUI _debugUiPrefab;

    DebugUI _debugUi;
    bool _dynamicTuningMessages;

    OptionsScreenDebugButtons Buttons
    {
        get { return GetComponent<OptionsScreenDebugButtons>(); }
    }

    #region Forced outcomes

    /// <summary>
    /// The next spin keeps being generated until check holds (for example a mechanic triggered);
    /// isDebug marks the outcome as forced from the debug panel.
    /// </summary>
    public void ForceCustom(Func<bool> check, bool isDebug = true)
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.MechanicsTrigger) { _forcedWinOverrideCheck = check, _isDebug = isDebug });
    }

    public void ForceScatters()
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.Scatter) { _isDebug = true });
    }

    /// <summary>
    /// The next spin lands count scatters.
    /// </summary>
    public void ForceScatters(int count)
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.ScattersCount) { _argInt = count, _isDebug = true });
    }

    public void ForceBonusGame()
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.Bonus) { _isDebug = true });
    }

    /// <summary>
    /// Forces the bonus game with the full pick path.
    /// </summary>
    public void ForceBonusGameFullPath()
    {
        ProgressivePickGameModel._fullGameTrigger = true;
        ForceBonusGame();
    }

    public void ForceBonusCounter()
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.BonusCounter) { _isDebug = true });
    }

    public void BigWin() { ForceWin(new ForcedWinOverride(ForcedWinType.BigWin) { _isDebug = true }); }
    public void HugeWin() { ForceWin(new ForcedWinOverride(ForcedWinType.HugeWin) { _isDebug = true }); }
    public void MegaWin() { ForceWin(new ForcedWinOverride(ForcedWinType.MegaWin) { _isDebug = true }); }
    public void EpicWin() { ForceWin(new ForcedWinOverride(ForcedWinType.EpicWin) { _isDebug = true }); }
    public void HeroicWin() { ForceWin(new ForcedWinOverride(ForcedWinType.HeroicWin) { _isDebug = true }); }
    public void IncredibleWin() { ForceWin(new ForcedWinOverride(ForcedWinType.IncredibleWin) { _isDebug = true }); }
    public void LegendaryWin() { ForceWin(new ForcedWinOverride(ForcedWinType.LegendaryWin) { _isDebug = true }); }
    public void WinOver50() { ForceWin(new ForcedWinOverride(ForcedWinType.BigWinOver50) { _isDebug = true }); }

    /// <summary>
    /// A small win: over twice the bet.
    /// </summary>
    public void WinOver2()
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.WinOverX) { _argInt = 2, _isDebug = true });
    }

    /// <summary>
    /// Two scatters on the board.
    /// </summary>
    public void WinWithScatter2X()
    {
        ForceWin(new ForcedWinOverride(ForcedWinType.ScattersCount) { _argInt = 2, _isDebug = true });
    }

    /// <summary>
    /// Plays the last board again on the next spin.
    /// </summary>
    public void ReplayLatestBoard()
    {
        ServerSpinsManager.ReplayLastSpin();
    }

    static void ForceWin(ForcedWinOverride forcedWin)
    {
        SlotMachine sm = SlotMachine.instance;
        if (sm == null || sm._model == null)
        {
            FC.Debug.LogWarning("DebugButtonsHandler: no machine to force " + forcedWin);
            return;
        }
        sm._model._nextSpinForcedWinOverride = sm._model.GetForcedWinForTheme(forcedWin);
        FC.Debug.Log("DebugButtonsHandler: next spin forced: " + sm._model._nextSpinForcedWinOverride);
    }

    #endregion

    #region Machine switches

    public void ReelEditDev()
    {
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.SetReelEditMode();
        }
    }

    /// <summary>
    /// Switches between the server's reel indexes (server spins) and the client's own.
    /// </summary>
    public void TogglePredefinedReelIndexes()
    {
        ServerSpinsManager._useServerSpinsOverride = !ServerSpinsManager._useServerSpinsOverride;
        SetLabel(Buttons != null ? Buttons._reelIndexes : null, "Server Reel Indexes: " + (ServerSpinsManager._useServerSpinsOverride ? "On" : "Off"));
    }

    public void ShowReelIndexesDebugText()
    {
        ServerSpinsManager._debugText = !ServerSpinsManager._debugText;
    }

    public void TogglePaylines()
    {
        PaylineController paylines = PaylineController.instance;
        if (paylines == null)
        {
            return;
        }
        bool show = !paylines.gameObject.activeSelf;
        if (show)
        {
            paylines.gameObject.SetActive(true);
            paylines.Show(true);
        }
        else
        {
            paylines.Hide();
            paylines.gameObject.SetActive(false);
        }
        SetLabel(Buttons != null ? Buttons._paylineButton : null, "Paylines: " + (show ? "On" : "Off"));
    }

    /// <summary>
    /// Free spins wait for a press each instead of playing on their own (or again play on).
    /// </summary>
    public void StickFreeSpins()
    {
        OptionsScreen._nonAutoFreeSpin = !OptionsScreen._nonAutoFreeSpin;
    }

    /// <summary>
    /// Drops the free spins stored for every machine and those of the loaded machine.
    /// </summary>
    public void ResetFreeSpins()
    {
        SlotMachineModel.ResetFreeSpins(DataPersister.instance._data);
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            SlotMachine.instance._model._numFreeSpins = 0;
        }
        DataPersister.instance.SaveData();
    }

    #endregion

    #region Player data

    public void IncreaseLevel()
    {
        DebugSetLevel((int)DataPersister.instance._data.xpLevel + 1);
    }

    /// <summary>
    /// Jumps to the highest level, where every bet is open.
    /// </summary>
    public void MaxLevelToUnlockBets()
    {
        ExpManagerModel xp = ExpManager.instance != null ? ExpManager.instance._model : null;
        int maxLevel = xp != null && xp._expLevels.Count > 0 ? xp._expLevels.Count : (int)DataPersister.instance._data.xpLevel;
        DebugSetLevel(maxLevel);
        if (SlotMachine.instance != null && SlotMachine.instance._model != null)
        {
            SlotMachine.instance._model.UpdateBetAmounts(false, true);
        }
    }

    /// <summary>
    /// Sets the player's level as a level change does: the level starts with no experience, the
    /// machines it reaches are unlocked, the level's listeners are told and the level's quest
    /// starts.
    /// </summary>
    public static void DebugSetLevel(int level)
    {
        if (level < 1)
        {
            level = 1;
        }
        PersistedData pd = DataPersister.instance._data;
        pd.xpLevel = level;
        pd.xpAmount = 0;
        pd.currentQuestPercent = 0;
        if (ExpManager.instance != null && ExpManager.instance._model != null)
        {
            ExpManagerModel xp = ExpManager.instance._model;
            xp.RestoreFromDataPersister(pd);
            ExpManager.instance.ResetBar(true);
            xp.OnLevelIncreased((int)pd.xpLevel);
        }
        SlotMachineLobbyConfig newTheme;
        Brain.instance._keyManager.UnlockThemesOnLevelUp(out newTheme);
        QuestManager.instance.StartQuestForLevel();
        DataPersister.instance.SaveData();
        FC.Debug.Log("DebugButtonsHandler: level set to " + pd.xpLevel);
    }

    /// <summary>
    /// Adds the points missing to the next VIP level.
    /// </summary>
    public void IncreaseVipLevel()
    {
        VipManagerModel vip = Brain.instance._vipManagerModel;
        if (vip == null || vip._vipLevels == null || vip._vipLevels.Length == 0)
        {
            return;
        }
        int level = vip.GetLevelForPoints(vip.GetTotalPoints());
        int index = Mathf.Clamp(level, 0, vip._vipLevels.Length - 1);
        float missing = Mathf.Max(1, vip._vipLevels[index]._pointsToNextLevel - vip.GetCurrentPointsForLevel());
        vip.AddPointsAndApplyMult(missing, TrackingEventSub2.none, DateTime.UtcNow, false);
    }

    public void Add100KToPiggyBank()
    {
        AddToPiggyBank(PIGGY_SMALL);
    }

    public void Add1MToPiggyBank()
    {
        AddToPiggyBank(PIGGY_BIG);
    }

    static void AddToPiggyBank(double amount)
    {
        PersistedData pd = DataPersister.instance._data;
        pd.piggyBankTotal = (double)pd.piggyBankTotal + amount;
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// Makes the hourly bonus ready: its timer started long ago.
    /// </summary>
    public void AllowHourlyBonus()
    {
        DataPersister.instance._data.chestCollectStartTime = 1;
        DataPersister.instance._data.cardCollectStartTime = 1;
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// Makes the daily bonus ready: last played yesterday.
    /// </summary>
    public void AllowDailyBonus()
    {
        DataPersister.instance._data.lastDayPlayed = DateTime.UtcNow.AddDays(-1);
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// Pretends the player has been away for a week, which earns the return bonus.
    /// </summary>
    public void GiveReturnBonus()
    {
        DataPersister.instance._data.lpd = DateTime.UtcNow.AddDays(-7);
        DataPersister.instance.SaveData();
    }

    public void Add40Spins()
    {
        DataPersister.instance._data.numSpins += EXTRA_SPINS;
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// One more consecutive day played, for the consecutive-days promo.
    /// </summary>
    public void ConsecDaysPromoDebug()
    {
        DataPersister.instance._data.daysPlayedInARow++;
        DataPersister.instance.SaveData();
    }

    public void ForcePopUpReview()
    {
        UiManager.instance.ShowReviewScreen(true);
    }

    /// <summary>
    /// Forgets every review answer, so the review flow starts over.
    /// </summary>
    public void ResetReview()
    {
        DataPersister.instance._data.lastReviewAppVersion = 0;
        DataPersister.instance._data.lastReviewScore = 0;
        DataPersister.instance._log.lastReviewAppTime = DateTime.MinValue;
        DataPersister.instance._log.currentReviewAppInterval = 0;
        DataPersister.instance._log.stopPopUpReviewThisVersion = 0;
        DataPersister.instance.SaveData();
    }

    public void ResetSymbolTutorialTimes()
    {
        ToolTipShowDataManager.SetupNewData(DataPersister.instance._log);
        DataPersister.instance.SaveData();
    }

    public static void UnlockAllThemes()
    {
        PersistedData pd = DataPersister.instance._data;
        foreach (ThemeSpecificSettings settings in GameSettings.instance._themeSpecificSettings)
        {
            if (settings != null && settings._theme != null && !string.IsNullOrEmpty(settings._theme._id))
            {
                pd.unlockedMachines.Add(settings._theme._id);
            }
        }
        DataPersister.instance.SaveData();
        if (UILobby.instance != null)
        {
            UILobby.instance.ResetTags();
        }
    }

    public void DisableAdmin()
    {
        OptionsScreen._allowAdmin = false;
        FC.Debug.Log("DebugButtonsHandler: admin tools off");
        Hide();
    }

    #endregion

    #region Purchases, promos and VIP

    public void IapFreeToggle()
    {
        IapManager._testPurchaseMode = !IapManager._testPurchaseMode;
        SetLabel(Buttons != null ? Buttons._freeIap : null, "IAP: " + (IapManager._testPurchaseMode ? "make paid" : "make free"));
    }

    /// <summary>
    /// Leaves a coin purchase unconsumed, as if the app had stopped before handing it out.
    /// </summary>
    public void BuyCoinPack()
    {
        IapManager.instance._unconsumedPurchases.Add(DEBUG_COIN_SKU);
    }

    /// <summary>
    /// Leaves the first active promo's purchase unconsumed.
    /// </summary>
    public void BuyPromoUnconsumed()
    {
        foreach (PromoInfo promo in PromoManager.GetActivePromos())
        {
            PromoInfo.ComboInfo combo = promo != null ? promo.GetCombo(0) : null;
            if (combo != null && !string.IsNullOrEmpty(combo._sku))
            {
                IapManager.instance._unconsumedPurchases.Add(combo.GetFullSku());
                return;
            }
        }
        FC.Debug.LogWarning("DebugButtonsHandler.BuyPromoUnconsumed: no active promo with a purchase");
    }

    public static void DebugPostIAPWindow()
    {
        UiManager.instance.ShowIAPPostPurchase(DEBUG_POST_IAP_COINS, DEBUG_POST_IAP_VIP, null, true);
    }

    public void ResetPromoViewTimes()
    {
        PromoManager.ClearPromoActiveTimes();
    }

    public void SetPromoTestMode()
    {
        PromoManager._testMode = !PromoManager._testMode;
    }

    /// <summary>
    /// Clears when promos were last shown and shows the next one now.
    /// </summary>
    public void ForceShowNextPromo()
    {
        PromoManager.ClearPromoActiveTimes();
        PromoManager.TriggerPromo(PromoInfo.TriggerType.Manual, PromoInfo.PromoType.None, false);
    }

    public void VipPromoBuy()
    {
        DataPersister.instance._data._vipPromoPurchaseDate = DateTime.UtcNow;
        DataPersister.instance.SaveData();
    }

    public void VipPromoReset()
    {
        DataPersister.instance._data._vipPromoPurchaseDate = DateTime.MinValue;
        DataPersister.instance._data._vipPromoClaimRewardDate = DateTime.MinValue;
        DataPersister.instance.SaveData();
    }

    /// <summary>
    /// Moves the VIP promo on by a day (purchase and last claim a day earlier).
    /// </summary>
    public void VipPromoInc()
    {
        PersistedData pd = DataPersister.instance._data;
        if (pd._vipPromoPurchaseDate.IsSet())
        {
            pd._vipPromoPurchaseDate = pd._vipPromoPurchaseDate.AddDays(-1);
        }
        if (pd._vipPromoClaimRewardDate.IsSet())
        {
            pd._vipPromoClaimRewardDate = pd._vipPromoClaimRewardDate.AddDays(-1);
        }
        DataPersister.instance.SaveData();
    }

    public void VipPromoClaimReset()
    {
        DataPersister.instance._data._vipPromoClaimRewardDate = DateTime.MinValue;
        DataPersister.instance.SaveData();
    }

    #endregion

    #region Servers and tools

    public void SetServerLocal() { SetServer(RemoteSaves.ServerType.Local); }
    public void SetServerProd() { SetServer(RemoteSaves.ServerType.Prod); }
    public void SetServerDev() { SetServer(RemoteSaves.ServerType.Dev); }
    public void SetServerStage() { SetServer(RemoteSaves.ServerType.Stage); }

    void SetServer(RemoteSaves.ServerType server)
    {
        DataPersister.instance._log.serverTypeOverride = (int)server;
        RemoteSaves.instance.SetServerType(server);
        if (Buttons != null && Buttons._server != null)
        {
            Buttons._server.text = "Server: " + RemoteSaves._server;
        }
    }

    public void SetupCUDLR()
    {
        Brain.instance.StartCoroutine(Brain.SetupCudlr(0f, Brain.instance.gameObject));
    }

    public void TrackingDebugOn()
    {
        TrackingEngine.debugLog = !TrackingEngine.debugLog;
    }

    /// <summary>
    /// While on, every spin shows in the message bar whether dynamic tuning may apply to it.
    /// </summary>
    public void ToggleDynamicTuningMsg()
    {
        _dynamicTuningMessages = !_dynamicTuningMessages;
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.OnSpinStart -= ShowDynamicTuningMessage;
            if (_dynamicTuningMessages)
            {
                SlotMachine.instance.OnSpinStart += ShowDynamicTuningMessage;
            }
        }
        SetLabel(Buttons != null ? Buttons._toggleDynTuning : null, "Dynamic Tuning\nTurn Msg " + (_dynamicTuningMessages ? "OFF" : "ON"));
    }

    void ShowDynamicTuningMessage()
    {
        if (InformationMessages.instance == null)
        {
            return;
        }
        int rules = DynamicTuningManager._tuning != null ? DynamicTuningManager._tuning.Length : 0;
        InformationMessages.instance.ShowCustomMessage(DynamicTuningManager.ShouldApplyDynamicTuning()
            ? "Dynamic tuning: " + rules + " rules may apply"
            : "Dynamic tuning: not on this spin");
    }

    void OnDestroy()
    {
        if (SlotMachine.instance != null)
        {
            SlotMachine.instance.OnSpinStart -= ShowDynamicTuningMessage;
        }
    }

    public void TestLocalNotifs()
    {
        BrainForPausing._testNotifs = true;
    }

    public void ShowDebugUI()
    {
        if (_debugUi != null)
        {
            Destroy(_debugUi.gameObject);
            _debugUi = null;
        }
        else if (_debugUiPrefab != null)
        {
            _debugUi = Instantiate(_debugUiPrefab);
        }
    }

    /// <summary>
    /// Shows or hides the HUD bars (the debug panel hides it for clean screenshots).
    /// </summary>
    public static void SetHudVisible(bool visible)
    {
        _visibleHud = visible;
        if (LobbyTopBar.instance != null)
        {
            LobbyTopBar.instance.SetUIAlpha(visible ? 1f : 0f, 0f);
        }
        if (LobbyBottomBar.instance != null)
        {
            LobbyBottomBar.instance.gameObject.SetActive(visible);
        }
        if (SlotMachine.instance != null && SlotMachine.instance._uiManagerSlotMachine != null)
        {
            SlotMachine.instance._uiManagerSlotMachine.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Closes the debug panel's windows.
    /// </summary>
    public static void Hide()
    {
        if (Sidebar.instance != null)
        {
            Sidebar.instance.TryHide(false);
        }
        if (OptionsScreen.instance != null)
        {
            OptionsScreen.instance.TryHide(false);
        }
    }

    /// <summary>
    /// Uploads the save as a start's first save, as if a Facebook account was just connected, so
    /// a newer save on the server for it comes back through the cloud sync; waits until that is
    /// settled.
    /// </summary>
    public static IEnumerator ForceCloudSyncCor()
    {
        UiManager._facebookConnectedCloudSync = 2;
        RemoteSaves._firstSave = true;
        DataPersister.instance.SaveToServer(true, true, false);
        float start = Time.realtimeSinceStartup;
        while (UiManager._facebookConnectedCloudSync != 0 && Time.realtimeSinceStartup - start < CLOUD_SYNC_TIMEOUT)
        {
            yield return null;
        }
        FC.Debug.Log("DebugButtonsHandler.ForceCloudSyncCor: " + (UiManager._facebookConnectedCloudSync == 0 ? "done" : "no answer"));
        UiManager._facebookConnectedCloudSync = 0;
    }

    static void SetLabel(DebugButton button, string text)
    {
        if (button != null)
        {
            button.SetText(text);
        }
    }

    #endregion
}
