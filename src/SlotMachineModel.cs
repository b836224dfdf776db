/*
 * Holds one slot machine's spin state: the bet list and the allowed index range, the free and
 * special spin queues, and the results of the current spin. It raises events at each stage so
 * custom mechanics can change boards and payouts. A paid spin runs PayCreditsToSpin to charge the
 * bet or use a queued spin, then IncrementSpinCounter, then GenerateAndApplyFinalBoard. That last
 * method awards XP, builds the board through the symbol collection manager, resolves it through
 * the spin resolver into a SpinResultSummary, credits the payout, scores tournaments and queues
 * any won spins. SetupForTheme must run before spins, because bet lookups, free-spin keys and
 * landing-symbol lists all depend on _themeConfig. The counter methods update the counts on
 * _brain._pd but skip their events while spin doctor spins are being generated.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Random=UnityEngine.Random;
using Debug = FC.Debug;

using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using FC;

using LitJson;

/// <summary>
/// Init writes this instance and its new spin resolver into the Brain, so the latest model built
/// replaces any earlier one there.
/// </summary>
public class SlotMachineModel
{
   /// <summary>
   /// Base free spins for a scatter win; each scatter position beyond _scatterWinCount adds one
   /// more. With a count of 3 and 4 scatter positions, that gives 5 + 1 = 6.
   /// </summary>
   public const int FREE_SPINS = 5;

   public const int MINIGAME_PLAYS = 1;

   public const int MAX_REELS = 5;

   /// <summary>
   /// Each theme's free-spin count is stored under this prefix plus the theme id, and
   /// ResetFreeSpins finds every such key by this prefix.
   /// </summary>
   private static string NUM_FREE_SPINS_KEY_PREFIX = "num_free_spins_";

   private bool _IsFreeSpinningOrWonFreeSpins;

   public bool _isFreeSpinningOrWonFreeSpins
   {
      get
      {
         return this._IsFreeSpinningOrWonFreeSpins;
      }

      private set
      {
         this._IsFreeSpinningOrWonFreeSpins = value;
         // The screen stays awake while free spinning or while the view is auto spinning, and
         // otherwise follows the system setting. This is only recomputed when the setter runs, so
         // it reflects _view._isAutoSpinning at that moment.
         Screen.sleepTimeout = !this._IsFreeSpinningOrWonFreeSpins && !this._view._isAutoSpinning ? (int) SleepTimeout.SystemSetting : (int) SleepTimeout.NeverSleep;
      }
   }

   /// <summary>
   /// Reads and writes the counter on _brain._pd; DataPersisterOnDataLoaded copies the loaded value
   /// into it.
   /// </summary>
   public int _numSpins
   {
      get
      {
         return this._brain._pd.numSpins;
      }

      set
      {
         this._brain._pd.numSpins = value;
      }
   }

   /// <summary>
   /// HandleSpecialSymbol passes the symbol by ref, so a handler can replace the symbol that lands
   /// at that strip position.
   /// </summary>
   public event ReelSpecialSymbol OnReelSpecialSymbol;

   /// <summary>
   /// Invoked before each spin presentation.
   /// </summary>
   public event Action OnBeforeSpinStart;

   /// <summary>
   /// Invoked before reels are spun (but slightly after OnBeforeSpinStart).
   /// </summary>
   public event Action OnSpinReels;

   // Invoked before the board is generated and board-specific events are triggered.
   public event Action OnBeforeFinalBoardGeneration;

   /// <summary>
   /// Invoked before the spin results are finalized and added to the player's wallet.
   /// </summary>
   public event Action OnBeforeSpinResultsCalculation;

   /// <summary>
   /// Invoked after all board-specific events have finished.
   /// </summary>
   public event Action OnAfterFinalBoardGeneration;

   /// <summary>
   /// Invoked after attempting to apply payout on each paytable line.
   /// </summary>
   public event Action<List<PaylineResult>, SymbolSpriteData[][]> OnPreProcessSpinResults;

   /// <summary>
   /// Invoked after the final spin results are calculated.
   /// </summary>
   public event Action<List<PaylineResult>, SpinResultSummary, SymbolSpriteData[][]> OnPostProcessSpinResults;

   /// <summary>
   /// Invoked when DetermineBestResultOnPayline is called, before it's executed.  Can be used to modify the line pay payouts. 
   /// Note that you must also modify DetermineBestResultOnPayline in each spin resolver to use this feature.
   /// </summary>
   public event Action<SymbolSpriteData[][], SlotMachineSpinResolverModel.RawSpinResults> OnBeforeDetermineBestResultOnPayline;

   /// <summary>
   /// Handlers get the very board and raw-result objects the caller holds, so any edits they make
   /// in place are seen when the caller continues.
   /// </summary>
   public void InvokeDetermineBestResultOnPayline(SymbolSpriteData[][] board, SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
   {
      if (this.OnBeforeDetermineBestResultOnPayline != null)
      {
         this.OnBeforeDetermineBestResultOnPayline(board, rawSpinResults);
      }
   }

   public event ProcessPayoutDelegate OnProcessPayout;

   /// <summary>
   /// Forwards one payout-table entry and its line data to handlers; nothing happens when no
   /// handler is attached.
   /// </summary>
   public void InvokeOnProcessPayout(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data)
   {
      if (this.OnProcessPayout != null)
      {
         this.OnProcessPayout(entry, data);
      }
   }

   public void InvokeOnBeforeSpinStart()
   {
      if (this.OnBeforeSpinStart != null)
      {
         this.OnBeforeSpinStart();
      }
   }

   public event Action OnEndOfSpin;

   /// <summary>
   /// Raises OnEndOfSpin, then checks the spin's win ratio with the server-spins manager. When
   /// server spins are used, _currentSpinResultSummary must be filled, since the mechanic-data
   /// flags are read from it.
   /// </summary>
   public void RunOnEndOfSpin()
   {
      if (this.OnEndOfSpin != null)
      {
         this.OnEndOfSpin();
      }

      // A mechanic can set SKIP_RATIO_VERIFY on the summary to bypass the check, and ALT_WIN_RATIO
      // selects the alternate ratio mode in the call.
      if (ServerSpinsManager.UseServerSpins && !this._currentSpinResultSummary.GetMechanicData<bool>("SKIP_RATIO_VERIFY"))
      {
         ServerSpinsManager.VerifySpinWinRatio(this._currentSpinResultSummary.GetWinRatio(), this._currentSpinResultSummary.GetMechanicData<bool>("ALT_WIN_RATIO"));
      }
   }

   // Forcefully land a symbol on a reel.  Note that this resets every spin.
   public void AddImportantLandingSymbol(int reel, SymbolValue symbolValue)
   {
      // The reel must be below _reelsConfig._NumReels. PrepareSpin clears these lists at the start
      // of GenerateFinalBoard, so symbols only stick when added afterwards, for example from
      // OnBeforeFinalBoardGeneration. Adding a symbol twice keeps both entries.
      this._importantLandingSymbols[reel].Add(symbolValue);
   }

   public bool HasImportantLandingSymbol(int reel, SymbolValue symbolValue)
   {
      return this._importantLandingSymbols[reel].Contains(symbolValue);
   }

   /// <summary>
   /// Used to configure things before custom mechanics are loaded
   /// </summary>
   public event Action<SlotMachineThemeConfig> BeforeLoadingCustomMechanics;

   // Regular bet amounts for every level in the game, pre-filtered to this machine based on it's settings.
   public double[] _betAmounts { get; private set; }

   // Bet amounts that unlock when specific levels are achieved.
   public double[] _betAmountsForLevel { get; private set; }

   /// <summary>
   /// HandleBigWin recomputes this on every applied spin.
   /// </summary>
   public bool _gotBigWin { get; private set; }

   /// <summary>
   /// Set when any in-a-row line covers every reel, so on a 3-reel machine a 3-of-a-kind counts
   /// too.
   /// </summary>
   public bool _got5OAK { get; private set; }

   /// <summary>
   /// CustomMechanicsLoad rebuilds this list sorted by executionOrder, and it stays null until the
   /// first load.
   /// </summary>
   public List<CustomMechanics> _customMechanics { get; private set; }

   public event Action<int> _onBonusGamePlayed;

   /// <summary>
   /// The counter goes up even during spin doctor generation. Only the event and the save request
   /// are skipped then.
   /// </summary>
   public void OnBonusGamePlayed(bool increment = true)
   {
      if (increment)
      {
         this._brain._pd.bonusGamesPlayed++;
      }

      if (this.IsGeneratingSpinDoctorSpins())
      {
          return;
      }

      if (this._onBonusGamePlayed != null)
      {
         this._onBonusGamePlayed(this._brain._pd.bonusGamesPlayed);
      }

      // Unlike the regular and scatter win counters, bonus plays ask for a save.
      Brain.instance.SaveSoon();
   }

   public event Action<int> _onBonusCounter;

   /// <summary>
   /// Follows the same pattern as OnBonusGamePlayed: the counter goes up first, then the event and
   /// save are skipped during spin doctor generation.
   /// </summary>
   public void OnBonusCounter(bool increment = true)
   {
      if (increment)
      {
         this._brain._pd.bonusCounters++;
      }

      if (this.IsGeneratingSpinDoctorSpins())
      {
         return;
      }

      if (this._onBonusCounter != null)
      {
         this._onBonusCounter(this._brain._pd.bonusCounters);
      }

      Brain.instance.SaveSoon();
   }

   /// <summary>
   /// Receives the current bet index after every spin notification, including free and special
   /// spins.
   /// </summary>
   public event Action<int> _onBet;

   public event Action<SpinType,int> _onSlotMachineSpin;

   /// <summary>
   /// IncrementSpinCounter calls this for every spin type. totalPaidSpins is the count of paid
   /// spins, not of all spins.
   /// </summary>
   public void OnSlotMachineSpin(SpinType spinType, int totalPaidSpins)
   {
      if (this.IsGeneratingSpinDoctorSpins())
      {
         return;
      }

      if (this._onSlotMachineSpin != null)
      {
         this._onSlotMachineSpin(spinType, totalPaidSpins);
      }

      if (this._onBet != null)
      {
         this._onBet(this._currentBetAmountIndex);
      }
   }

   public event Action<int> _onSlotMachineWinRegular;

   /// <summary>
   /// Counts a win that did not pass the big-win threshold; no save is requested here.
   /// </summary>
   public void OnSlotMachineWinRegular(bool increment = true)
   {
      if (increment)
      {
         this._brain._pd.wins++;
      }

      if (this.IsGeneratingSpinDoctorSpins())
      {
         return;
      }

      if (this._onSlotMachineWinRegular != null)
      {
         this._onSlotMachineWinRegular(this._brain._pd.wins);
      }
   }

   public event Action<int> _onSlotMachineWinBig;

   /// <summary>
   /// GenerateAndApplyFinalBoard calls this instead of OnSlotMachineWinRegular when HandleBigWin
   /// has set _gotBigWin.
   /// </summary>
   public void OnSlotMachineWinBig(bool increment = true)
   {
      if (increment)
      {
         this._brain._pd.bigWins++;
      }

      if (this.IsGeneratingSpinDoctorSpins())
      {
         return;
      }

      if (this._onSlotMachineWinBig != null)
      {
         this._onSlotMachineWinBig(this._brain._pd.bigWins);
      }

      Brain.instance.SaveSoon();
   }

   public event Action<int> _onSlotMachineWinScatter;

   /// <summary>
   /// Called once per spin that awards free spins, however many scatter lines it has.
   /// </summary>
   public void OnSlotMachineWinScatter(bool increment = true)
   {
      if (increment)
      {
         this._brain._pd.scatterMatches++;
      }

      if (this.IsGeneratingSpinDoctorSpins())
      {
         return;
      }

      if (this._onSlotMachineWinScatter != null)
      {
         this._onSlotMachineWinScatter(this._brain._pd.scatterMatches);
      }
   }

   /// <summary>
   /// During free spins the theme can require a different scatter count. GenerateSpinResultsSummary
   /// subtracts this value from the scatter positions to find the bonus spins.
   /// </summary>
   public int _scatterWinCount
   {
      get
      {
         return this._isFreeSpinningOrWonFreeSpins ? this._themeConfig._scatterWinCountFreeSpins : this._themeConfig._scatterWinCount;
      }
   }

   public SlotMachine _view;

   public GameObject _mechanicsContainer;

   public Brain _brain;

   public ExpManagerModel _xp;

   public CreditBalanceModel _creditBalance;

   public SlotMachineSpinResolverModel _spinResolver;

   public SymbolCollectionManagerModel _symbolCollectionManagerModel;

   public SlotMachineThemeConfig _themeConfig;

   public PersistedData _data;

   public ReelsConfig _reelsConfig;

   /// <summary>
   /// One list per reel, sized in SetupForTheme and emptied at the start of each board generation.
   /// </summary>
   private List<SymbolValue>[] _importantLandingSymbols;

   /// <summary>
   /// ActivateOverridedForcedWin() uses this once and then sets it to null.
   /// </summary>
   public ForcedWinOverride _nextSpinForcedWinOverride;

   /// <summary>
   /// PayCreditsToSpin sets this, and GenerateAndApplyFinalBoard stamps it onto the spin summary.
   /// </summary>
   public SpinType _spinType;

   /// <summary>
   /// For paid spins this is the bet plus the tournament ante, and it multiplies line payouts and
   /// XP. It is not changed during free or special spins, so those pay at the bet of the spin that
   /// was last paid.
   /// </summary>
   public ObscuredDouble _lastBetAmount;

   /// <summary>
   /// XP from the latest AddExperience call; it also scales Xp_Star bonus XP and
   /// bigWinBonusXpAmount.
   /// </summary>
   public double _lastBetAmountXp;

   public double _lastBetAmountStarsXp;

   public int _amountStarsXp;

   /// <summary>
   /// Backing field for _currentBetAmountIndex. Writing it directly skips the refresh of
   /// _currentBetAmount.
   /// </summary>
   public int __currentBetAmountIndex;

   public int _currentUnfilteredBetAmountIndex;

   /// <summary>
   /// Cached by the _currentBetAmountIndex setter, and only when the index is within the list.
   /// </summary>
   public double _currentBetAmount;

   /// <summary>
   /// Set to the last bet index on every level-up and after a machine loads.
   /// </summary>
   public int _maxNormalBetIndex;

   /// <summary>
   /// Running total of a free-spin round, seeded with the triggering spin's payout in
   /// EnableFreeSpinMode.
   /// </summary>
   public double _freeSpinPayout;

   public double _freeSpinPayoutIgnoreVerify;

   public double _freeSpinXp;

   public int _freeSpinCnt;

   public int _freeSpinReTriggers;

   /// <summary>
   /// Queued special spins. PayCreditsToSpin uses these before free spins or paid spins.
   /// </summary>
   public int _numSpecialSpins;

   /// <summary>
   /// Counts special spins taken in a row; when the queue runs dry, PayCreditsToSpin resets it and
   /// the special totals.
   /// </summary>
   public int _specialSpinCount;

   public double _specialSpinPayout;

   public double _specialSpinTournamentPoints;

   public double _specialSpinXp;

   /// <summary>
   /// When set, PayCreditsToSpin returns Bonus without charging or using any queued spin.
   /// </summary>
   public bool _useBonusSpins;

   public bool _readyForLevelUp;

   /// <summary>
   /// True when the spin that used the last queued free spin won more free spins.
   /// </summary>
   public bool _retriggerOnFinalFreeSpin;

   public bool _gotFreeSpinRetrigger;

   public bool _inReelEditMode;

   /// <summary>
   /// Cache filled by GetSpinResultSummary. PrepareSpin and GenerateFinalBoard set it to null so
   /// the next request builds a fresh one.
   /// </summary>
   public SpinResultSummary _currentSpinResultSummary;

   public List<PaylineResult> _currentPaylineResults;

   public FullSpinData _currentSpinData;

   const bool _betAmountDependsOnLevel = true;

   private TournamentDataManager _tdm;

   public int __tournamentBetIndex = -1;

   /// <summary>
   /// Instantiate this machine with references to the brain and machine views.
   /// </summary>
   /// <param name="brain">Reference to the central Brain.</param>
   /// <param name="machine">Reference to this Machine's view implementation.</param>
   public SlotMachineModel(Brain brain, SlotMachine machine)
   {
      this._brain = brain;
      this._view = machine;
      this.Init();
   }

   /// <summary>
   /// The resolver is created before the symbol collection manager, and the Brain holds both this
   /// model and the resolver before CreatedSlotMachineModel is called.
   /// </summary>
   private void Init()
   {
      // set this class as the controller for SlotMachine in Brain
      this._brain._slotMachineModel = this;

      this._spinResolver = new SlotMachineSpinResolverModel(this._brain);
      this._brain._slotMachineSpinResolverModel = this._spinResolver;

      this._creditBalance = this._brain._credits;
      this._xp = this._brain._xp;

      this._symbolCollectionManagerModel = new SymbolCollectionManagerModel(this._brain, this._view, this);

      this._tdm = this._brain._tdm;

      // must have some flavour of this for automated testing to capture spins
      DataPersister.instance.AddOnDataLoadedCallback(this.DataPersisterOnDataLoaded);
      // Called after the data-loaded callback is registered and before the level-up subscription.
      this._brain.CreatedSlotMachineModel(this);

      // Level-ups refresh _maxNormalBetIndex from the bet list in force at that moment.
      this._xp._onLevelIncreased += this._xp__onLevelIncreased;
   }

   /// <summary>
   /// Keeps the loaded data for coin checks and loading, and copies its spin count into _brain._pd
   /// through _numSpins.
   /// </summary>
   private void DataPersisterOnDataLoaded(PersistedData data)
   {
      this._data = data;
      this._numSpins = data.numSpins;
   }

   /// <summary>
   /// Sets total number of free spins.
   /// </summary>
   /// <param name="freeSpins">Total number of free spins that should be in the queue.</param>
   public void SetFreeSpins(int freeSpins)
   {
      // _currentSpinResultSummary must exist here. The count is written both to the per-theme
      // store and to the current summary.
      this._numFreeSpins = freeSpins;
      this._currentSpinResultSummary._freeSpins = freeSpins;
   }

   public bool CanPayForSpin()
   {
      // Checked in order: queued free spins, special spins, the free max-bet quest, then whether
      // coins cover the bet. Any one of these is enough.
      return this._numFreeSpins > 0 || this._numSpecialSpins > 0 || QuestManager.instance.IsFreeMaxBetQuest() || !this.CheckForOutOfCoins();
   }

   /// <summary>
   /// Counts the bet plus the tournament ante against the coin balance. With a 1000 bet and a 100
   /// ante, 1099 coins returns true and 1100 returns false.
   /// </summary>
   public bool CheckForOutOfCoins(bool minBet = false)
   {
      if (QuestManager.instance.IsFreeMaxBetQuest())
      {
         return false;
      }

      // With minBet the index is 0, so the result is the first bet amount after the same clamping
      // as any other index.
      double bet = minBet ? this.GetBetAmountForIndex(0) : this.GetBetAmount();

      bet += TournamentDataManager.instance.GetBetAnteAmount(bet, true);

      bool res = this._data.numCoins < bet;

      return res;
   }

   public void DisableFreeSpinMode()
   {
      // Leaves free-spin mode only after both the free and the special queues are used up;
      // otherwise the flag stays set.
      if (this._isFreeSpinningOrWonFreeSpins && this._numFreeSpins + this._numSpecialSpins <= 0)
      {
         this._isFreeSpinningOrWonFreeSpins = false;
      }
   }

   /// <summary>
   /// Enables free spin mode if there are free spins available
   /// </summary>
   public bool EnableFreeSpinMode(bool ignoreSummary = false)
   {
      // Returns false when no free spins are queued or the mode is already on, so a second call
      // cannot reset the round's counters midway.
      if (this._numFreeSpins <= 0 || this._isFreeSpinningOrWonFreeSpins)
      {
         return false;
      }

      this._isFreeSpinningOrWonFreeSpins = true;

      // If no bet has been recorded, the current bet is used without ante to value the free spins.
      if (this._lastBetAmount == 0)
      {
         this._lastBetAmount = this.GetBetAmount();
      }

      this._freeSpinCnt = 0;
      this._freeSpinReTriggers = 0;
      // The round's total starts with the triggering spin's payout, unless ignoreSummary is set,
      // in which case it starts at 0.
      this._freeSpinPayout = ignoreSummary ? 0 : this._currentSpinResultSummary._totalPayout;
      this._freeSpinPayoutIgnoreVerify = 0;

      // In Guam-style tournaments the carried payout is scaled by the tournament points ratio
      // before being stored.
      if (TournamentDataManager.instance.GuamStyleTournamentPoints())
      {
         this._freeSpinPayout *= TournamentDataManager.instance.GetTournamentPointsRatioGuam();
      }

      // The triggering payout moves into _freeSpinCarryOver and the summary total goes to 0. It is
      // then held in _freeSpinPayout rather than counted again as this summary's own total.
      if (!ignoreSummary) {
         this._currentSpinResultSummary._freeSpinCarryOver = this._freeSpinPayout;
         this._currentSpinResultSummary._totalPayout = 0;
      }

      return true;
   }

   // Attempt to decrement free spins and payout looking for free spins first.
   public SpinType PayCreditsToSpin()
   {
      // Checked in a fixed order: bonus spins, queued special spins, then a paid spin or a free
      // spin depending on free-spin mode. Only the paid branch spends coins.
      if (this._useBonusSpins)
      {
         this._spinType = SpinType.Bonus;
         return this._spinType;
      }

      // Captured before any decrement so the view can compare the count before and after this
      // spin.
      this._view._prevNumFreeSpins = this._numFreeSpins;

      if (this._numSpecialSpins > 0)
      {
         this._numSpecialSpins--;
         this._specialSpinCount++;
         this._spinType = SpinType.Special;
         return this._spinType;
      }

      // Finished with special spins, reset some variables
      if (this._specialSpinCount > 0)
      {
         this._specialSpinCount = 0;
         this._specialSpinPayout = 0;
         this._specialSpinTournamentPoints = 0;
         this._specialSpinXp = 0;
      }

      // Outside free-spin mode every spin is paid, even when _numFreeSpins is above 0 and
      // EnableFreeSpinMode has not been called.
      if (!this._isFreeSpinningOrWonFreeSpins)
      {
         this._lastBetAmount = this.GetBetAmount();
         // The logged bet excludes the ante; the ante is then folded into _lastBetAmount, so
         // payouts and XP scale on bet plus ante.
         DataPersister.instance._log.lastBetAmount = (double)this._lastBetAmount;

         this._lastBetAmount += TournamentDataManager.instance.GetBetAnteAmount(this._lastBetAmount, true);

         ObscuredDouble totalBet = this._lastBetAmount;
         // The mechanic ante is added only to the amount charged, not to _lastBetAmount, so it
         // does not raise payouts.
         if (this.CheckMechanicAnte != null)
         {
            totalBet += this.CheckMechanicAnte(this._lastBetAmount);
         }

         // A free max-bet quest records the bet but charges nothing, feeds no piggy bank and adds
         // no winner-bonus spin.
         if (QuestManager.instance.IsFreeMaxBetQuest())
         {
            this._spinType = SpinType.Paid;
            return this._spinType;
         }

         this._creditBalance.AddCredits(-(double)totalBet, true, CreditBalanceModel.Giver.SlotMachineWin, 0, false);

         // The piggy bank gets the full charge, including any mechanic ante.
         if (Brain.instance._piggyBankModel != null)
         {
            Brain.instance._piggyBankModel.GivePiggyBankCoinsForBet(totalBet);
         }

         WinnerBonusModel.IncreaseWinnerBonusSpins();

         this._spinType = SpinType.Paid;
      }
      else
      {
         // Goes through the per-theme property, so a count that reaches 0 removes its stored key.
         this._numFreeSpins--;
         this._freeSpinCnt++;

         this._spinType = SpinType.FreeSpin;
      }

      return this._spinType;
   }

   /// <summary>
   /// Only paid spins raise the total and the per-level count, but OnSlotMachineSpin is notified
   /// for every type. Returns the paid-spin total.
   /// </summary>
   public int IncrementSpinCounter(SpinType spinType)
   {
      if (spinType == SpinType.Paid)
      {
         this._numSpins++;
         this._brain._pd._spinsThisLevel++;
      }

      this.OnSlotMachineSpin(spinType, this._numSpins);

      return this._numSpins;
   }

   /// <summary>
   /// Turns the last bet into XP, shows it on the XP view, and keeps the amount for bonus-XP
   /// scaling.
   /// </summary>
   public double AddExperience()
   {
      this._lastBetAmountXp = this._xp.AddExperienceFromBetAmount((double)this._lastBetAmount, 1);
      this._xp._view.AddExperienceToView(this._lastBetAmountXp);
      return this._lastBetAmountXp;
   }

   public float GetExpStarAmount()
   {
      // The bet index as a fraction of the top index; with 10 bet amounts, index 3 gives 3 / 9 ≈
      // 0.333.
      float balancedStarAmount = this._currentBetAmountIndex / (this._betAmounts.Length - 1f);

      return balancedStarAmount;
   }

   /// <summary>
   /// Find the bet amount index for any value such that it is equal or greater than the found bet amount.
   /// </summary>
   /// <param name="betAmount">Value to match to the list of bet amounts.</param>
   /// <param name="betAmounts">List of bet amounts to compare with the bet amount.</param>
   public int GetBetIndexForAmount(double betAmount, double[] betAmounts)
   {
      for (int i = 0, iMax = betAmounts.Length; i < iMax; i++)
      {
         double amt = betAmounts[i];
         if (betAmount <= amt || i == iMax - 1)
         {
            return i;
         }
      }

      return -1;
   }

   public int GetBetIndexForAmount(double betAmount)
   {
      return this.GetBetIndexForAmount(betAmount, this._betAmounts);
   }

   // Takes the amount given and gets the highest entry that doesnt exceeed the amount, returns the lowest amount if nothing matches.
   public double GetFlooredBetForAmount(double amount, double[] betAmounts)
   {
      // start at the end working in reverse order
      for (int i = betAmounts.Length - 1; i >= 0; i--)
      {
         // With [100, 200, 500], an amount of 350 returns 200, and 50 falls through to the
         // fallback and returns 100. The array must not be empty.
         if (amount >= betAmounts[i])
         {
            return betAmounts[i];
         }
      }

      return betAmounts[0];
   }

   // Takes the amount given and snaps it to the nearer of the two surrounding bet amounts.
   // I.e, if the min amt is 100, max is 200 an input bet amount of 150 is 50% of the way through and rounds up to 200.
   public double GetClosestBetForAmount(double amount, double[] betAmounts)
   {
      // idx is the first entry at or above the amount, so the amount lies above betAmounts[idx -
      // 1]. pct is then above 0 and capped at 1, and rounding picks the bottom or top entry, with
      // 0.5 going up.
      int idx = this.GetBetIndexForAmount(amount, betAmounts);

      if (idx == 0)
      {
         return betAmounts[0];
      }

      double max = betAmounts[idx];
      double min = betAmounts[idx - 1];
      double range = max - min;

      // With [100, 200, 500]: 120 gives pct 0.2 and returns 100. An amount of 900 gives idx 2,
      // range 300, and pct min(700 / 300, 1) = 1, so it returns 500.
      double pct = System.Math.Min((amount - min) / range, 1);
      double pctRound = System.Math.Round(pct, MidpointRounding.AwayFromZero);
      double val = (pctRound * range) + min;

      return val;
   }

   public double GetClosestBetForAmount(double amount)
   {
      return this.GetClosestBetForAmount(amount, this._betAmounts);
   }

   /// <summary>
   /// Sets the index of the current bet amount and clamps it within the valid range.
   /// </summary>
   /// <param name="index">Index of the bet amount.</param>
   /// <param name="dropToLowestIfOutOfRange">Drops to the first bet amount index if out of range.</param>
   public void SetBetIndex(int index, bool dropToLowestIfOutOfRange = false)
   {
      // The property setter updates _currentBetAmount here and again if clamping below changes the
      // index.
      this._currentBetAmountIndex = index;

      // A tournament for this theme narrows the range to the indices of its min and max bets. When
      // it has no max bet, the max index is the last bet amount.
      if (TournamentDataManager.instance.TournamentActive(true))
      {
         Tournament tournament = TournamentDataManager.instance.GetTournamentForTheme(this._themeConfig._id);
         if (tournament != null)
         {
            // Rounds up to the next bet, so a tournament minimum of 150 with [100, 200, 500] gives
            // index 1. These narrowed bounds stay until UpdateBetAmounts resets them.
            this._minBetIndex = this.GetBetIndexForAmount(tournament.minBetAmount);

            int maxIndex = this._betAmounts.Length - 1;
            int indexTourn = maxIndex;

            if (tournament.maxBetAmount > 0)
            {
               indexTourn = this.GetBetIndexForAmount(tournament.maxBetAmount);
            }

            this._maxBetIndex = indexTourn;
         }
      }

      // The new index is clamped to [_minBetIndex, _maxBetIndex]. Only an index above the max
      // takes the else branch, where dropToLowestIfOutOfRange sends it to 0.
      if (this._currentBetAmountIndex < this._minBetIndex)
      {
         this._currentBetAmountIndex = this._minBetIndex;
      }
      else
      if (this._currentBetAmountIndex > this._maxBetIndex)
      {
         if (dropToLowestIfOutOfRange)
         {
            this._currentBetAmountIndex = 0;
         }
         else
         {
            this._currentBetAmountIndex = this._maxBetIndex;
         }
      }
   }

   /// <summary>
   /// Gets the bet amount for the current bet amount index. Additional out-of-range checks are perrormed and clamped within range.
   /// </summary>
   /// <param name="dropToLowestIfOutOfRange">Whether to drop to the lowest bet or max bet when checking for out-of-range.</param>
   public double GetBetAmount(bool dropToLowestIfOutOfRange = false)
   {
      // Falls back to 1000 while no bet list is loaded. Otherwise it looks up the current index
      // through GetBetAmountForIndex, so the same clamping applies.
      if (this._betAmounts == null || this._betAmounts.Length == 0)
      {
         return 1000;
      }

      return this.GetBetAmountForIndex(this._currentBetAmountIndex);
   }

   public double GetBetAmountForIndex(int betIndex)
   {
      if (this._betAmounts == null || this._betAmounts.Length == 0)
      {
         return 1000;
      }

      double betAmount;
      // Negative indexes read entry 0, and indexes at or above _maxBetIndex read that entry;
      // _minBetIndex is not applied here. With [100, 200, 500] and a tournament max index of 1,
      // index 2 returns 200.
      if (betIndex < 0)
      {
         betIndex = 0;
         betAmount = this._betAmounts[betIndex];
      }
      else
      if (betIndex >= this._maxBetIndex)
      {
         betIndex = this._maxBetIndex;
         betAmount = this._betAmounts[betIndex];
      }
      else
      {
         betAmount = this._betAmounts[betIndex];
      }

      return betAmount;
   }

   public int _currentBetAmountIndex
   {
      get
      {
         return this.__currentBetAmountIndex;
      }

      // _betAmounts must be set before assigning, since its length is read. An index outside the
      // list is stored but leaves the previous _currentBetAmount in place.
      set
      {
         this.__currentBetAmountIndex = value;
         if (value >= 0 && value < this._betAmounts.Length)
         {
            this._currentBetAmount = this._betAmounts[value];
         }
      }
   }

   public double _minBetAmount
   {
      get
      {
         // The first entry of the whole list, not the entry at _minBetIndex; 100 when the list is
         // empty.
         return this._betAmounts.Length > 0 ? this._betAmounts[0] : 100;
      }
   }

   public double _maxBetAmount
   {
      get
      {
         return this._betAmounts.Length > 0 ? this._betAmounts[this._betAmounts.Length - 1] : 100;
      }
   }

   /// <summary>
   /// UpdateBetAmounts sets both bounds from the quest minimum and the list length, and SetBetIndex
   /// narrows them while a tournament for this theme is active.
   /// </summary>
   public int _minBetIndex { get; private set; }

   public int _maxBetIndex { get; private set; }

   /// <summary>
   /// Whether the current bet index reference is the minimum.
   /// </summary>
   /// <returns>TRUE if the current bet index is the minimum bet index; otherwise, FALSE.</returns>
   public bool IsMinBetIndex()
   {
      return this._currentBetAmountIndex == this._minBetIndex;
   }

   /// <summary>
   /// Whether the current bet index reference is the maximum.
   /// </summary>
   /// <returns>TRUE if the current bet index is the maximum bet index; otherwise, FALSE.</returns>
   public bool IsMaxBetIndex()
   {
      return this._currentBetAmountIndex == this._maxBetIndex;
   }

   internal void SetupForTheme(SlotMachineThemeConfig themeConfig)
   {
      // The order matters: the config comes first, then the server-spins hook, the resolver's
      // theme data, special reels turned off, one landing-symbol list per reel, and finally
      // InitReels on the loaded data.
      this._themeConfig = themeConfig;
      this._reelsConfig = this._themeConfig._reelsConfig;

      ServerSpinsManager.BeforeSlotMachineLoad(themeConfig);

      this._spinResolver.LoadDataNew(this._themeConfig);
      this._symbolCollectionManagerModel.UseSpecialReels(false, SlotMachineSpinResolverModel.NamedReelsType.special_reel);

      this._importantLandingSymbols = new List<SymbolValue>[this._reelsConfig._NumReels];
      for (int reel = 0; reel < this._reelsConfig._NumReels; reel++)
      {
         this._importantLandingSymbols[reel] = new List<SymbolValue>();
      }

      this._symbolCollectionManagerModel.InitReels();
   }

   /// <summary>
   /// The level argument is not read; the index follows whatever _betAmounts holds at the time.
   /// </summary>
   public void _xp__onLevelIncreased(int xpLevel)
   {
      if (this._betAmounts != null && this._betAmounts.Length > 0)
      {
         this._maxNormalBetIndex = this._betAmounts.Length - 1;
      }
   }

   public void LoadSlotMachine()
   {
      // Handlers run before any mechanic is created, so they can adjust the theme config the
      // mechanics are built from.
      if (this.BeforeLoadingCustomMechanics != null)
      {
         this.BeforeLoadingCustomMechanics(this._themeConfig);
      }

      this.CustomMechanicsLoad();

      this._view.LoadSlotMachine();
      // Needs _data from the data-loaded callback, because its xpLevel is read here.
      this._xp__onLevelIncreased(this._data.xpLevel);
   }

   public void UnloadSlotMachine()
   {
      // Mechanics unload before the view so they can still reach it while tearing down.
      this.CustomMechanicsUnload();
      this._view.UnloadSlotMachine();
   }

   public bool UpdateBetAmounts(bool nextLevel = false, bool maxLevelBets = false)
   {
      // With nextLevel the list is fetched for the level above, to preview the bets a level-up
      // would unlock.
      ObscuredInt levelForBetAmounts = this._brain._pd.xpLevel;
      if (nextLevel)
      {
         levelForBetAmounts++; // bump up a level if we want to simulate the next level up
      }

      int beforeCount = 0;
      if (this._betAmounts != null)
      {
         beforeCount = this._betAmounts.Length;
      }

      this._betAmountsForLevel = BetAmountManager.GetBetAmountsForLevelAndTheme(levelForBetAmounts, this._themeConfig._id, false);
      double[] betAmounts = maxLevelBets ? BetAmountManager.GetHighestLevelBetAmounts(this._themeConfig._id) : this._betAmountsForLevel;

      // When the manager returns null the previous list is kept. With maxLevelBets the top-level
      // list is used for the machine while _betAmountsForLevel still holds the current level's
      // list.
      if (betAmounts != null)
      {
         this._betAmounts = betAmounts;
      }

      if (BetAmountManager._smallBetsEnabled)
      {
         // Small bets go in front of the regular list. Small bets [10, 50] and level bets [100,
         // 200, 500] give [10, 50, 100, 200, 500], which shifts the indexes of the regular bets.
         List<double> append = new List<double>();
         append.AddRange(BetAmountManager._smallBets);
         append.AddRange(this._betAmounts);

         this._betAmounts = append.ToArray();
      }

      int newCount = 0;
      if (this._betAmounts == null)
      {
         Debug.LogError("Bet amounts is null");
      }
      else
      {
         newCount = this._betAmounts.Length;
      }

      // A list that shrank clamps the current index to its last entry through the property, which
      // also refreshes _currentBetAmount.
      if (this._currentBetAmountIndex >= newCount)
      {
         this._currentBetAmountIndex = newCount - 1;
      }

      // The minimum index rounds the quest's minimum bet up to a listed bet, unless the quest
      // allows betting below it.
      this._minBetIndex = QuestManager.instance.CanBetUnderQuestMin() ? 0 : this.GetBetIndexForAmount(QuestManager.instance.GetMinBet());

      // Resetting the max here also drops any tournament narrowing that SetBetIndex applied.
      this._maxBetIndex = this._betAmounts.Length - 1;

      // HACK to re-roll bet amounts for events
      if (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests() && this._betAmounts[this._minBetIndex] != QuestManager.instance.GetMinBet())
      {
         this._betAmounts = BetAmountManager.GetHighestLevelBetAmounts(this._themeConfig._id);
         int index = this.GetBetIndexForAmount(QuestManager.instance.GetMinBet());
         this._currentBetAmountIndex = index;
         this._maxBetIndex = index;
         this._minBetIndex = index;
      }

      // Returns true when the list grew, for example after a level-up unlocked bets. The count is
      // taken before the event reroll.
      if (newCount > beforeCount)
      {
         return true;
      }

      return false;
   }

   public int GetBetAmountIndexForBet(double bet)
   {
      int idx = 0;

      // Returns the last index whose amount does not exceed bet, or 0 when none does. With [100,
      // 200, 500], 350 gives 1, whereas GetBetIndexForAmount rounds up to 2.
      for (int i = 0, n = this._betAmounts.Length; i < n; i++)
      {
         if (this._betAmounts[i] <= bet)
         {
            idx = i;
         }
         else
         {
            break;
         }
      }

      return idx;
   }

   public void InitSpin()
   {
      // Clears per-spin flags before a new spin starts.
      this._symbolCollectionManagerModel._forcedWin = false;
      this._readyForLevelUp = false;
   }

   public void PrepareSpin()
   {
      // Called first by GenerateFinalBoard, so landing symbols and cached results from the last
      // spin never carry over.
      this._symbolCollectionManagerModel.NewSpin();

      for (int reel = 0; reel < this._importantLandingSymbols.Length; reel++)
      {
         this._importantLandingSymbols[reel].Clear();
      }

      this._currentSpinResultSummary = null;
      this._currentSpinData = null;
   }

   public void ReloadMechanics()
   {
      // Each mechanic is unloaded and re-initialised one at a time, so its LateInit runs before
      // the next one's Init, and the secure-random lock is not set.
      for (int i = 0; i < this._customMechanics.Count; i++)
      {
         CustomMechanics mechanic = this._customMechanics[i];
         mechanic.Unload();
         mechanic.Init(Brain.instance);
         mechanic.LateInit();
      }
   }

   public T GetCustomMechanics<T>()
      where T : CustomMechanics
   {
      // Returns the first match in execution order, or null with a log line when none exists.
      T ret = (T)this._customMechanics.Find(m => m is T); // This doesn't handle > 1 instances of the same type, but those scenarios aren't used in the game at the moment either

      if (ret == null && !this.SimulatorSkipLogs())
      {
         Debug.Log("Mechanics not found " + typeof(T));
      }

      return ret;
   }

   public CustomMechanics GetCustomMechanics(string name)
   {
      // Matches the short type name only, so two types with the same name in different namespaces
      // cannot be told apart.
      CustomMechanics ret = this._customMechanics.Find(m => m.GetType().Name == name); // This doesn't handle > 1 instances of the same type, but those scenarios aren't used in the game at the moment either

      if (ret == null)
      {
         Debug.Log("Mechanics not found " + name);
      }

      return ret;
   }

   public bool CustomMechanicsExists<T>()
      where T : CustomMechanics
   {
      return this._customMechanics.IsAny(m => m is T);
   }

   public void CustomMechanicsLoad()
   {
      this._customMechanics = new List<CustomMechanics>();
      if (this._themeConfig._customMechanicsContainer != null)
      {
         // The container prefab is copied and placed under the view. Its child components become
         // the mechanics list, and a theme with no container gets an empty list.
         this._mechanicsContainer = UnityEngine.Object.Instantiate(this._themeConfig._customMechanicsContainer);
         this._mechanicsContainer.transform.parent = this._view.transform;
         CustomMechanics[] mechanics = this._mechanicsContainer.GetComponentsInChildren<CustomMechanics>();
         for (int i = 0, n = mechanics.Length; i < n; i++)
         {
            CustomMechanics mechanic = mechanics[i];
            this._customMechanics.Add(mechanic);
         }
      }

      //sort mechanics by order
      this._customMechanics.Sort(delegate(CustomMechanics s1, CustomMechanics s2)
      {
         if (s1.executionOrder > s2.executionOrder)
         {
            return 1;
         }

         if (s1.executionOrder < s2.executionOrder)
         {
            return -1;
         }

         return 0;
      });

      // The Brain's _lockSecureRndUsage flag stays set through both passes and is cleared
      // afterwards.
      this._brain._lockSecureRndUsage = true;

      for (int i = 0, n = this._customMechanics.Count; i < n; i++)
      {
         CustomMechanics mechanic = this._customMechanics[i];
         mechanic.Init(this._brain);

         Debug.LogFormat("Found custom mechanics: {0} order={1}", mechanic.GetType().ToString(), mechanic.executionOrder);
      }

      // LateInit runs in a second pass, so each mechanic can rely on every other mechanic's Init
      // having already run.
      for (int i = 0, n = this._customMechanics.Count; i < n; i++)
      {
         CustomMechanics mechanic = this._customMechanics[i];
         mechanic.LateInit();
      }

      this._brain._lockSecureRndUsage = false;
   }

   /// <summary>
   /// Unloads all custom mechanics. Can be overridden to allow more complex logic to be executed when required.
   /// </summary>
   internal void CustomMechanicsUnload()
   {
      // unload
      for (int i = 0, n = this._customMechanics.Count; i < n; i++)
      {
         CustomMechanics mechanic = this._customMechanics[i];

         if (mechanic != null)
         {
            mechanic.Unload();
         }
      }

      if (this._mechanicsContainer != null)
      {
         GameObject.Destroy(this._mechanicsContainer);
      }
   }

   private string FinalBoardToString()
   {
      return BoardToString(this._symbolCollectionManagerModel._finalBoard);
   }

   /// <summary>
   /// Prints one line per reel, with each row's symbol name padded to 12 characters plus a space. A
   /// 10-character name such as Hi_Scatter gets 2 padding spaces and then the separator; longer
   /// names are not cut.
   /// </summary>
   public static string BoardToString(SymbolSpriteData[][] board)
   {
      if (board == null)
      {
         return "null";
      }

      StringBuilder sb = new StringBuilder();
      int cellMaxSize = 12;

      sb.AppendLine("--------------------------------");
      for (int reel = 0; reel < board.Length; reel++)
      {
         for (int row = 0; row < board[reel].Length; row++)
         {
            string s = board[reel][row]._symbolValue.ToString();
            int len = s.Length;
            int tmax = cellMaxSize - len;
            sb.Append(s);
            for (; tmax > 0; tmax--)
            {
               sb.Append(" ");
            }
            sb.Append(" ");
         }
         sb.Append("\n");
      }
      sb.Append("--------------------------------");

      return sb.ToString();
   }

   internal List<PaylineResult> GetSpinResults(SymbolSpriteData[][] board)
   {
      List<PaylineResult> resultPayLines;

      // Ways-to-pay takes priority over island pays, which takes priority over ordinary paylines.
      if (this._themeConfig._use1024Paylines)
      {
         resultPayLines = this._spinResolver.ProcessSpinResultWaysToPay(board);
      }
      else
      if (this._themeConfig._useIslandPays)
      {
         resultPayLines = this._spinResolver.ProcessSpinResultIslandPays(board);
      }
      else
      {
         resultPayLines = this._spinResolver.ProcessSpinResult(board);
      }

      // Handlers get the same list and board, so lines they add, remove or change are what gets
      // returned.
      if (this.OnPreProcessSpinResults != null)
      {
         this.OnPreProcessSpinResults.Invoke(resultPayLines, board);
      }

      return resultPayLines;
   }

   public void HandleSpecialSymbol(ref SymbolValue value, int reelId, int reelStripPos)
   {
      if (this.OnReelSpecialSymbol != null)
      {
         this.OnReelSpecialSymbol(ref value, reelId, reelStripPos);
      }
   }

   public void GenerateFinalBoard()
   {
      // The landing lists and cached results are cleared before handlers run, so
      // OnBeforeFinalBoardGeneration handlers can add landing symbols for this spin.
      this.PrepareSpin();

      if (this.OnBeforeFinalBoardGeneration != null)
      {
         this.OnBeforeFinalBoardGeneration();
      }

      this._symbolCollectionManagerModel.GenerateFinalBoardSymbols();

      if (this.OnBeforeSpinResultsCalculation != null)
      {
         this.OnBeforeSpinResultsCalculation();
      }

      // Clears any results built during the handlers above, so the summary cache cannot hand back
      // a stale summary and is rebuilt from the final board.
      this._currentPaylineResults = null;
      this._currentSpinResultSummary = null;

      if (this.OnAfterFinalBoardGeneration != null)
      {
         this.OnAfterFinalBoardGeneration();
      }
   }

   public SpinResultSummary GetSpinResultSummary(SpinType spinType, List<PaylineResult> results, SymbolSpriteData[][] board, bool forceUpdate = false)
   {
      // Returns the cached summary unless forceUpdate is set; the spin type and results passed in
      // are then ignored.
      if (this._currentSpinResultSummary != null && !forceUpdate)
      {
         return this._currentSpinResultSummary;
      }

      this._currentSpinResultSummary = this.GenerateSpinResultsSummary(spinType, results, board);

      return this._currentSpinResultSummary;
   }

   public SpinResultSummary GenerateSpinResultsSummary(SpinType spinType, List<PaylineResult> results, SymbolSpriteData[][] board)
   {
      SpinResultSummary resultsSummary = new SpinResultSummary();

      resultsSummary._spinType = spinType;

      // sum results
      for (int i = 0, n = results.Count; i < n; i++)
      {
         PaylineResult result = results[i];

         if (result._payOut > 0)
         {
            // Converts the line multiplier to coins. If the product is within float tolerance of a
            // whole number it snaps to it, so 0.3 × 1000, which gives 300.00000000000006 in
            // doubles, becomes 300.
            double rawPayout = result._payOut * this._lastBetAmount;
            int roundedPayout = Mathf.RoundToInt((float) rawPayout);
            if (Mathf.Approximately((float) rawPayout, (float) roundedPayout))
            {
               rawPayout = roundedPayout;
            }

            resultsSummary._totalPayout += rawPayout;
            // The highest line count among paying lines, used as the summary's best of-a-kind.
            resultsSummary._highestOak = Mathf.Max(resultsSummary._highestOak, result._count);
         }

         if (result._symbol == SymbolValue.Hi_Scatter)
         {
            // Each counted scatter line adds its own free spins, so two such lines add two awards.
            if (!result._awardPayoutOnly) // generate payout for delinating, but don't reward scatters.
            {
               resultsSummary._freeSpinsPaylines.Add(result);

               // With _scatterWinCount 3 and 5 scatter positions, this gives 2 extra spins, for 7
               // from this line.
               int scatters = Mathf.Max(result._symbolPositions.Length - _scatterWinCount, 0);
               resultsSummary._freeSpins += FREE_SPINS + scatters;
            }
         }
         else
         if (result._symbol == SymbolValue.Hi_Bonus)
         {
            if (!result._awardPayoutOnly)
            {
               resultsSummary._minigamePaylines.Add(result);
               // Each bonus line that is not payout-only adds one minigame play.
               resultsSummary._minigamePlays++;
            }
         }
         else
         if (result._symbol == SymbolValue.Xp_Star && !result._awardPayoutOnly)
         {
            // Only the last star line found is kept when several qualify.
            resultsSummary._bonusXp = result;
         }
      }

      if (this.OnPostProcessSpinResults != null)
      {
         // Handlers can change the summary before locked reels and the tournament key are added.
         this.OnPostProcessSpinResults(results, resultsSummary, board);
      }

      // Copied element by element, so later changes to the manager's array leave this summary as
      // it is.
      bool[] locked = this._symbolCollectionManagerModel._lockedReels;

      resultsSummary._lockedReels = new bool[locked.Length];

      for (int reel = 0, n = locked.Length; reel < n; reel++)
      {
         resultsSummary._lockedReels[reel] = locked[reel];
      }

      if (TournamentDataManager.instance.IsBettingInTournament(false))
      {
         // Stored so the tournament check later in GenerateAndApplyFinalBoard uses the key that
         // was active when the spin was scored.
         resultsSummary._tournamentKey = TournamentDataManager._data.key;
      }

      return resultsSummary;
   }

   public void GenerateAndApplyFinalBoard()
   {
      this._symbolCollectionManagerModel._forcedResult = null;

      double experienceEarnt = 0;
      // XP is given only outside the simulator, only when free spins grant XP or the machine is
      // not free spinning, and only when the _isDorbetorOrCymerio setting is off.
      if (!this.SimulatorRunning())
      {
         if (GameSettings.instance._giveXpInFreeSpins || !this._IsFreeSpinningOrWonFreeSpins)
         {
            if (!GameSettings.instance._isDorbetorOrCymerio)
            {
               experienceEarnt = this.AddExperience();
            }
         }
      }

      // The server-spins manager advances to its next spin before the board is generated.
      ServerSpinsManager.GetNextSpin();

      this.GenerateFinalBoard();

      // Raised after the board is built, so handlers can read _finalBoard.
      if (this.OnSpinReels != null)
      {
         this.OnSpinReels();
      }

      SymbolSpriteData[][] board = this._symbolCollectionManagerModel._finalBoard;

      this._currentPaylineResults = this.GetSpinResults(board);
      // GenerateFinalBoard cleared the cache, so this builds a fresh summary into
      // _currentSpinResultSummary.
      this.GetSpinResultSummary(this._spinType, this._currentPaylineResults, board);
      this._currentSpinData = new FullSpinData(this._currentSpinResultSummary, this._currentPaylineResults, board);

      this._currentSpinResultSummary._totalXp += experienceEarnt;

      if (this._currentSpinResultSummary._bonusXp != null)
      {
         // Star count times the XP from the last AddExperience call. With 3 stars and 40 XP this
         // adds 120. If XP was skipped this spin, the older value is used.
         double bonusExperience = this._currentSpinResultSummary._bonusXp._count * this._lastBetAmountXp;
         this._xp.AddExperienceRaw(bonusExperience, false);
         this._currentSpinResultSummary._totalXp += bonusExperience;
      }

      // Runs before the credit step so the right win counter is picked below.
      this.HandleBigWin();

      if (this._currentSpinResultSummary._totalPayout > 0)
      {
         // In Guam-style tournaments, payouts made during or while entering free spins are not
         // credited here and only add to the free-spin total.
         if (!TournamentDataManager.instance.GuamStyleTournamentPoints() || (!this._isFreeSpinningOrWonFreeSpins && this._currentSpinResultSummary._freeSpins <= 0))
         {
            this._creditBalance.AddCredits(this._currentSpinResultSummary._totalPayout, false, CreditBalanceModel.Giver.SlotMachineWin, 0, false);
         }

         if (this._gotBigWin)
         {
            this.OnSlotMachineWinBig();
         }
         else
         {
            this.OnSlotMachineWinRegular();
         }

         // The free and special running totals only grow on spins that pay, so XP from spins that
         // pay nothing is not added to them.
         if (this._isFreeSpinningOrWonFreeSpins)
         {
            this._view._lastFreeSpinPayout = this._freeSpinPayout;
            this._freeSpinPayout += this._currentSpinResultSummary._totalPayout;
            this._freeSpinXp += this._currentSpinResultSummary._totalXp;
         }
         else
         if (this._specialSpinCount > 0)
         {
            this._specialSpinPayout += this._currentSpinResultSummary._totalPayout;
            this._specialSpinXp += this._currentSpinResultSummary._totalXp;
         }
      }

      // Points are added when the spin's tournament key is still valid or a progressive tournament
      // runs. Progressive tournaments count the bet score only when the bet meets their minimum.
      if (TournamentDataManager.instance.IsTournamentKeyStillValid(this._currentSpinResultSummary._tournamentKey) || TournamentDataManager.instance.ProgressiveTournamentActive())
      {
         if (this._currentSpinResultSummary._totalPayout > 0)
         {
            double points = TournamentDataManager.instance.GetTournamentPointsForPayout(this._currentSpinResultSummary._totalPayout);
            this._currentSpinResultSummary._tournamentPoints = points;

            TournamentDataManager.instance.AddPointsToModel(points, false);
         }

         if (!TournamentDataManager._data.IsProgressiveTournament() || this._lastBetAmount >= TournamentDataManager._data.minBetAmount)
         {
            TournamentDataManager.instance.AddBetScore(this._lastBetAmount);
         }
      }

      this._retriggerOnFinalFreeSpin = false;
      if (this._currentSpinResultSummary._freeSpins > 0)
      {
         this.OnSlotMachineWinScatter();
         if (this._isFreeSpinningOrWonFreeSpins)
         {
            this._gotFreeSpinRetrigger = true;

            // PayCreditsToSpin has already taken this spin off the queue, so 0 means it was the
            // last one. For example, 1 left, this spin takes it to 0, a scatter adds 5 more, and
            // the flag is set.
            if (this._numFreeSpins == 0)
            {
               this._retriggerOnFinalFreeSpin = true;
            }
         }

         this._numFreeSpins += this._currentSpinResultSummary._freeSpins;
         this._freeSpinReTriggers++;
      }

      if (this._currentSpinResultSummary._specialSpins > 0)
      {
         this._numSpecialSpins += this._currentSpinResultSummary._specialSpins;
      }
   }

   public void HandleBigWin()
   {
      this._got5OAK = false;
      this._gotBigWin = false;

      // Any payout the summary marks as ignored for big wins is subtracted before the tournament
      // conversion. With a bet of 100 and a theme factor of 15, the threshold is 1500.
      double totalAwardAmount = TournamentDataManager.instance.CheckPointsToCoinsGuam(this._currentSpinResultSummary._totalPayout - this._currentSpinResultSummary._bigWinIgnoredPayout);
      if (totalAwardAmount >= this.bigWinAmount)
      {
         this._gotBigWin = true;
      }

      // _currentPaylineResults must already hold this spin's lines.
      foreach (PaylineResult pr in this._currentPaylineResults)
      {
         if (pr._match == PaylineResultMatchType.InARow && pr._count == this._reelsConfig._NumReels)
         {
            this._got5OAK = true;
            break;
         }
      }
   }

   public double bigWinBonusXpAmount
   {
      get
      {
         return this._lastBetAmountXp;
      }
   }

   public double bigWinAmount
   {
      get
      {
         return this._lastBetAmount * this._themeConfig.GetBigWinAmount(0);
      }
   }

   public bool ActivateOverridedForcedWin()
   {
      // The stored override is used once and then cleared, even when it was null.
      bool success = this.ActivateOverridedForcedWin(this._nextSpinForcedWinOverride);
      this._nextSpinForcedWinOverride = null;
      return success;
   }

   public bool ActivateOverridedForcedWin(ForcedWinOverride forcedWinOverride)
   {
      if (forcedWinOverride == null)
      {
         return false;
      }

      this._symbolCollectionManagerModel.ForceWin(forcedWinOverride, false, false, true);

      return true;
   }

   public ForcedWinOverride GetForcedWinForTheme(ForcedWinOverride forcedWin)
   {
      // The checks run in order. A theme override with the same _fromWin wins first, and a type a
      // mechanic handles is kept as it is. Bonus or scatter wins the theme cannot show become
      // None. An unknown named special spin becomes None with an error, but only while
      // ReelSpinManager is active.
      if (this._themeConfig._forcedWinOverrides != null)
      {
         for (int fw = 0, fwN = this._themeConfig._forcedWinOverrides.Length; fw < fwN; fw++)
         {
            ForcedWinOverride forcedWinTheme = this._themeConfig._forcedWinOverrides[fw];
            if (forcedWinTheme._fromWin == forcedWin._fromWin)
            {
               return forcedWinTheme;
            }
         }
      }

      if (this._symbolCollectionManagerModel._forcedWinMechanic.ContainsKey(forcedWin._fromWin))
      {
         return forcedWin;
      }

      if (forcedWin._fromWin == ForcedWinType.Bonus && !this._hasMiniGame)
      {
         return new ForcedWinOverride() { _fromWin = ForcedWinType.Bonus, _toWin = ForcedWinType.None };
      }

      if (forcedWin._fromWin == ForcedWinType.Scatter && !this._hasScatters)
      {
         return new ForcedWinOverride() { _fromWin = ForcedWinType.Scatter, _toWin = ForcedWinType.None };
      }

      if (forcedWin._fromWin == ForcedWinType.SpecialSpin && ReelSpinManager.instance.isActiveAndEnabled && !ReelSpinManager.instance.HasSpinWithName(forcedWin._argString))
      {
         Debug.LogError("Could not find spin with name " + forcedWin._argString);
         return new ForcedWinOverride() { _fromWin = ForcedWinType.SpecialSpin, _toWin = ForcedWinType.None };
      }

      return forcedWin;
   }

   public bool _hasMiniGame
   {
      get
      {
         SlotMachineThemeConfig themeCfg = this._themeConfig;
         return themeCfg.HasBonusGame();
      }
   }

   /// <summary>
   /// Scans the theme's symbol list each time it is read.
   /// </summary>
   public bool _hasScatters
   {
      get
      {
         SlotMachineThemeConfig themeCfg = this._themeConfig;
         Symbol[] symbols = themeCfg.GetSymbols();

         for (int s = 0, sMax = symbols.Length; s < sMax; s++)
         {
            if (symbols[s]._value == SymbolValue.Hi_Scatter)
            {
               return true;
            }
         }

         return false;
      }
   }

   /// <summary>
   /// Gets/sets the number of free spins left for the current machine's theme.
   /// </summary>
   public int _numFreeSpins
   {
      // Stored per theme id, so _themeConfig must be set before reading or writing this.
      get
      {
         return GetNumFreeSpins(this._brain._pd, this._themeConfig._id);
      }

      set
      {
         SetNumFreeSpins(this._brain._pd, this._themeConfig._id, value);
      }
   }

   private static string NumFreeSpinsKey(string type)
   {
      return NUM_FREE_SPINS_KEY_PREFIX + type;
   }

   /// <summary>
   /// The collection is created on demand. A count of 0 removes the key, so only counts other than
   /// 0 are stored.
   /// </summary>
   private static void SetNumFreeSpins(PersistedData pd, string type, int count)
   {
      if (pd.genericKeyValueCollection == null)
      {
         pd.genericKeyValueCollection = new GenericKeyValueCollection();
      }

      string key = NumFreeSpinsKey(type);
      pd.genericKeyValueCollection.Set(key, count);

      // remove from store if it's the default value
      if (count == 0)
      {
         pd.genericKeyValueCollection.Remove(key);
      }
   }

   /// <summary>
   /// Returns 0 when there is no collection; otherwise it returns whatever TryGetInt writes for
   /// this theme's key.
   /// </summary>
   private static int GetNumFreeSpins(PersistedData pd, string type)
   {
      int count = 0;

      if (pd.genericKeyValueCollection == null)
      {
         return count;
      }

      pd.genericKeyValueCollection.TryGetInt(NumFreeSpinsKey(type), out count);

      return count;
   }

   /// <summary>
   /// Keys are gathered first and removed afterwards, so the collection is not changed while it is
   /// being walked. Every theme's free-spin count is dropped.
   /// </summary>
   public static void ResetFreeSpins(PersistedData pd)
   {
      if (pd.genericKeyValueCollection == null)
      {
         return;
      }

      List<string> keys = new List<string>();

      // gather keys
      foreach (KeyValuePair<string, string> item in pd.genericKeyValueCollection)
      {
         string k = item.Key;

         if (k.StartsWith(NUM_FREE_SPINS_KEY_PREFIX))
         {
            keys.Add(k);
         }
      }

      // drop keys
      keys.Map(key => pd.genericKeyValueCollection.Remove(key));
   }

   /// <summary>
   /// Asks the view. While this is true, the counter methods still count but do not raise events or
   /// ask for saves.
   /// </summary>
   public bool IsGeneratingSpinDoctorSpins()
   {
      return this._view.IsGeneratingSpinDoctorSpins();
   }

   /// <summary>
   /// Returns a constant false, so the XP branch in GenerateAndApplyFinalBoard always runs its live
   /// checks.
   /// </summary>
   public bool SimulatorRunning()
   {
      return false;
   }

   public bool SimulatorAnyRunning()
   {
      return false;
   }

   /// <summary>
   /// Returns a constant false, so GetCustomMechanics&lt;T&gt; always logs missing mechanics.
   /// </summary>
   public bool SimulatorSkipLogs()
   {
      return false;
   }

   /// <summary>
   /// Only Paid raises the spin totals in IncrementSpinCounter, and Bonus skips all charging in
   /// PayCreditsToSpin.
   /// </summary>
   public enum SpinType
   {
      None,
      Paid,
      FreeSpin,
      Special,
      Bonus
   }

   public delegate void ProcessPayoutDelegate(PayoutTable.Entry entry, SlotMachineSpinResolverModel.ProcessPaylineData data);

   /// <summary>
   /// value is passed by ref so a handler can swap the symbol before it lands.
   /// </summary>
   public delegate void ReelSpecialSymbol(ref SymbolValue value, int reelId, int reelStripPos);

   // functions for modifying anything
   public event Func<double, double> CheckMechanicAnte;

#region SPIN_LOGGER

   private StringBuilder _spinLogger;

   /// <summary>
   /// Because of the Conditional attribute, calls to this are removed unless SPIN_LOGGER is defined
   /// where they are compiled.
   /// </summary>
   [System.Diagnostics.Conditional("SPIN_LOGGER")]
   public void LogAction(string msg)
   {
      this._spinLogger.AppendLine(msg);
   }

   [System.Diagnostics.Conditional("SPIN_LOGGER")]
   public void LogActionFormat(string fmt, params string[] args)
   {
      this._spinLogger.AppendLine(string.Format(fmt, args));
   }

   [System.Diagnostics.Conditional("SPIN_LOGGER")]
   public void LogSecureRandomTest(string descr)
   {
      string msg = string.Format("{0}: {1}", descr, this._brain._secureRnd.Range(0, 100).ToString());
   }

   /// <summary>
   /// Setting Length to 0 empties the builder and keeps its buffer.
   /// </summary>
   [System.Diagnostics.Conditional("SPIN_LOGGER")]
   public void SpinLoggerReset()
   {
      this._spinLogger.Length = 0;
   }

   /// <summary>
   /// Not conditional, so it can be called in any build and reads whatever the logger holds.
   /// </summary>
   public string SpinLoggerRead()
   {
      return this._spinLogger.ToString();
   }

   public void SpinLoggerPrint()
   {
   }

   #endregion
}
