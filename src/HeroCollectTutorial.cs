/*
 * Drives a first-time hero walkthrough as an ordered list of tutorial steps built in CreateSteps.
 * Each step has enter and exit callbacks that reveal one button or area, show a dialogue, and wait
 * for the player or a game condition. The flow goes from the lobby heroes button through the free
 * chest and chest opening, then a first supply run that SpeedUpSupplyRun cuts to a few seconds,
 * the reward wheel, a second run and a closing dialogue. Window references caught in earlier steps
 * are reused by later ones, so the steps depend on running in list order. The _btBlock overlay
 * goes on when a step exits and off once the next window or condition is ready, and the window can
 * only hide after the final step or DebugSkip sets _canClose.
 */
#region

using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Handles the hero collect tutorial
/// </summary>
// Avoid using tutorial window lifecycle methods from here as this uses
// the original window lifecycle and it could break other features in the tutorial
public class HeroCollectTutorial : TutorialBaseWindow
{
  /// <summary>
  /// _startDialogue, _supplyRunIntro, _speedUpDialogue, _wheelIntro and _closingDialogue are panels
  /// activated on a step's enter; on exit each is scaled to zero with DOTween over _revealScaleTime
  /// and deactivated when the tween completes.
  /// </summary>
  public Transform  _startDialogue;
  public Transform  _supplyRunIntro;
  public Transform  _speedUpDialogue;
  public Transform  _wheelIntro;
  public Transform  _closingDialogue;
  /// <summary>
  /// Active only during the free chest reminder step; its enter switches it on and its exit
  /// switches it off.
  /// </summary>
  public Transform  _dialogueBoxButton;
  /// <summary>
  /// Click-blocking overlay: enabled on many step exits and disabled once the next target is ready,
  /// so taps in between reach nothing else.
  /// </summary>
  public Transform  _btBlock;

  /// <summary>
  /// Pointer placed 60 units above the reveal area, shown only while the supply run button is first
  /// introduced.
  /// </summary>
  public GameObject _arrow;

  /// <summary>
  /// Each reference is captured when the step that first needs it enters and is reused by later
  /// steps; _heroMainWindow is set in the free chest step, and every later lobby step reads it.
  /// </summary>
  private HeroMainWindow             _heroMainWindow;
  private HeroCollectChestWindow     _collectChestWindow;
  private SupplyRunWindow            _supplyRunWindow;
  private SupplyRunWheel             _wheelWindow;
  /// <summary>
  /// Returned by CanHide; stays false until the closing step exits or DebugSkip runs.
  /// </summary>
  private bool                       _canClose;
  /// <summary>
  /// Half the supply run button's width on x, computed when that button is first revealed and added
  /// to the reveal area in later steps so the highlight lands on the same spot. Example: a 240-wide
  /// button gives (120, 0).
  /// </summary>
  private Vector2                    _supplyRunBtnOffset;






  #region Hero Collect Intro

  /// <summary>
  /// True only when the feature is unlocked, the player owns no heroes (a null or empty list),
  /// supply run slot 0 is available and the free chest can be claimed; all four must hold.
  /// </summary>
  public static bool WillShowTutorial()
  {
    HeroCollectPersistedData pd = HeroCollectDataCollector.instance._pdObject;

    return !pd.IsLocked() && (pd._ownedHeroes == null || pd._ownedHeroes.Count == 0) &&
           pd.IsSupplyRunSlotAvailable(0) && pd._freeChestModel.IsFreeChestAvailable();
  }

  protected override bool CanHide()
  {
    return _canClose;
  }

  /// <summary>
  /// Builds nineteen steps in the order they run; each _stepDescription begins with that step's
  /// index in _steps, from 0 to 18.
  /// </summary>
  protected override void CreateSteps()
  {
    base.CreateSteps();

    // 0) Start Hero Ftue
    TutorialStep start = new TutorialStep();
    start._onTutorialStepEnter = () =>
                                 {
                                   // Setup
                                   HideRevealAndDialogue(true);
                                   _startDialogue.gameObject.SetActive(true);
                                 };

    start._onTutorialStepExit = () =>
                                {
                                  _startDialogue.DOScale(Vector3.zero, _revealScaleTime).OnComplete(
                                    () => {
                                           _startDialogue.gameObject.SetActive(false);
                                         });

                                  // Make sure you are in the lobby
                                  if (UiManager.instance._parentState == UiState.SlotMachine)
                                  {
                                    // Makes the tutorial background transparent while the game
                                    // moves from the slot machine to the lobby; the next step
                                    // restores _origAlphaColor.
                                    SetAlphaOpacity(0);

                                    // Any open quest reward popup is closed before leaving the
                                    // slot machine.
                                    if(QuestRewardPopupCymerio._instance != null)
                                    {
                                        QuestRewardPopupCymerio._instance.CloseClicked();
                                    }

                                    // ShowLobby is deferred until the slot machine reports Idle,
                                    // so a spin in progress finishes first.
                                    HelperMethods.CallAfterCondition(() =>
                                                                     {
                                                                       UiManager.instance.ShowLobby();
                                                                     },
                                                                     () =>
                                                                       SlotMachine.instance._state ==
                                                                       SlotMachine.State.Idle);
                                  }
                                };
    start._stepDescription = "0 - Start Hero Ftue.";
    _steps.Add(start);

    // 1) Reveal lobby heroes button
    TutorialStep revealLobbyHeroes = new TutorialStep();
    revealLobbyHeroes._onTutorialStepEnter = () =>
                                             {
                                               // Waits until the lobby is the parent state and the
                                               // back-to-lobby loading screen is gone, so the
                                               // reveal happens only after the transition started
                                               // by the previous step.
                                               HelperMethods.CallAfterCondition(() =>
                                                                                {
                                                                                  // Re-show background since this is first time player
                                                                                  // in lobby after coop
                                                                                  _alphaImage.color = _origAlphaColor;

                                                                                  // Reveal button
                                                                                  Button heroesButton = LobbySideBar.instance._heroesButton.GetComponent<Button>();
                                                                                  RevealButton(heroesButton, new Vector2(10, 10), false, null, true);

                                                                                  // Show tooltip
                                                                                  Vector3 offset = new Vector3(210, 0, 0);
                                                                                  // The tooltip sits 210 units to the right of the
                                                                                  // reveal area.
                                                                                  ShowDialogueBox(_revealArea.position + offset, "Tap Here to access your Heroes");
                                                                                },
                                                                                () => UiManager.instance._parentState ==
                                                                                      UiState.Lobby &&
                                                                                      !UiManager.instance.IsShowingBackToLobbyLoading());
                                             };
    revealLobbyHeroes._onTutorialStepExit = () => { HideRevealAndDialogue(false); };
    revealLobbyHeroes._stepDescription = "1 - Reveal lobby heroes button";
    _steps.Add(revealLobbyHeroes);

    // 2) Reveal "Reward" button
    TutorialStep revealFreeChestButton = new TutorialStep();
    revealFreeChestButton._onTutorialStepEnter = () =>
                                                 {
                                                   // First read of HeroMainWindow.instance, after the
                                                   // heroes button from the previous step. _inTutorial
                                                   // stays true until the closing step's exit clears
                                                   // it.
                                                   _heroMainWindow = HeroMainWindow.instance;
                                                   _heroMainWindow._inTutorial = true;

                                                   Button button = _heroMainWindow._freeChestButtonTf.GetComponent<Button>();
                                                   // RedeemTutorialFreeChest is handed to RevealButton
                                                   // together with the free chest button.
                                                   RevealButton(button, new Vector2(0, 40), true, _heroMainWindow.RedeemTutorialFreeChest, true);

                                                   Vector3 offset = new Vector3(0, -130, 0);
                                                   ShowDialogueBox(_revealArea.position + offset,
                                                                   "Collect your <color=yellow>FREE DAILY</color> chest!\nLet's see what you got!");
                                                 };
    revealFreeChestButton._onTutorialStepExit = () =>
                                                {
                                                  HideRevealAndDialogue(false);

                                                  // Block clicking buttons until window opens
                                                  _btBlock.gameObject.SetActive(true);
                                                };
    revealFreeChestButton._stepDescription = "2 - Reveal free chest button";
    _steps.Add(revealFreeChestButton);

    // 3) Show granted chest window
    TutorialStep showGrantedChest = new TutorialStep();
    showGrantedChest._onTutorialStepEnter = () =>
                                            {
                                              ChestGrantWindow chestWindow = ChestGrantWindow.instance;
                                              // Reads ChestGrantWindow.instance, so this step
                                              // relies on the grant window being open by the time
                                              // the free chest step has exited.
                                              RevealButton(chestWindow._closeButton, new Vector2(), false);

                                              // The overlay set by the previous exit is removed
                                              // after a fixed 2-second delay, not on a condition.
                                              HelperMethods.CallAfterDelay(() => { _btBlock.gameObject.SetActive(false); }, 2);
                                            };
    showGrantedChest._onTutorialStepExit = () => { };
    showGrantedChest._stepDescription = "3 - Show chest grant window. Give chest";
    _steps.Add(showGrantedChest);

    // 3) Instruct to open chest
    TutorialStep revealOpenChest = new TutorialStep();
    // The only step here with an extra exit delay, set to 1.5 seconds.
    revealOpenChest._extraExitDelay = 1.5f;
    revealOpenChest._onTutorialStepEnter = () =>
                                           {
                                             // Targets chest slot 0, where the granted Silver
                                             // Chest is expected.
                                             Button collectButton = _heroMainWindow._chestButtons[0]._rootTf.GetComponent<Button>();
                                             RevealButton(collectButton, new Vector2(0, 40), false, null, false);

                                             Vector3 offset = new Vector3(0, -130, 0);
                                             ShowDialogueBox(_revealArea.position + offset, "You received a\nSilver Chest\nTap it to find out what's inside!");
                                           };
    revealOpenChest._onTutorialStepExit = () =>
                                          {
                                            HideRevealAndDialogue(true);

                                            // The background is made fully transparent while the
                                            // chest opening window plays.
                                            SetAlphaOpacity(0);
                                          };
    revealOpenChest._stepDescription = "4 - Instruct to open chest";
    _steps.Add(revealOpenChest);

    // 4) Reveal collect hero + pop-up
    TutorialStep revealCollectReward = new TutorialStep();
    revealCollectReward._onTutorialStepEnter = () =>
                                               {
                                                 _collectChestWindow = HeroCollectChestWindow.instance;
                                                 // The chest window gets _isTutorial at entry and
                                                 // _progressedTutorial from the skip button's
                                                 // callback.
                                                 _collectChestWindow._isTutorial = true;

                                                 Button skipButton = _collectChestWindow._skipButton.GetComponent<Button>();
                                                 RevealButton(skipButton, new Vector2(), true, () => { _collectChestWindow._progressedTutorial = true; }, false);

                                                 Vector3 offset = new Vector3(250, 0, 0);
                                                 // The dialogue is placed 250 units to the right of
                                                 // the hero root, with an explicit 275 by 230 size.
                                                 ShowDialogueBox(_collectChestWindow._heroRoot.position + offset, "Congratulations! Your hero leveled up! With each level up you'll be rewarded with credits, fuel, and your hero will grow stronger", true, new Vector2(275, 230));
                                               };
    revealCollectReward._onTutorialStepExit = () =>
                                              {
                                                HideRevealAndDialogue(true);

                                                // Block clicking buttons until window opens
                                                _btBlock.gameObject.SetActive(true);
                                              };
    revealCollectReward._stepDescription = "5 - Opening chest - hero level-up";
    _steps.Add(revealCollectReward);

    // 5) Reveal fuel grant + pop-up
    TutorialStep revealArtifactPiece = new TutorialStep();
    revealArtifactPiece._onTutorialStepEnter =
      () =>
      {
        // Two independent waits: the dialogue appears once the fuel icon is active in the
        // hierarchy, and the blocker is removed once the close button is; either may fire first.
        HelperMethods.CallAfterCondition(() =>
                                         {
                                           Button closeButton = _collectChestWindow._closeButton.GetComponent<Button>();
                                           RevealButton(closeButton, new Vector2(), false);

                                           Vector3 offset = new Vector3(250, 0, 0);
                                           ShowDialogueBox(_collectChestWindow._heroRoot.position + offset, "Chests can also contain FUEL!\nFuel allows your heroes to go on a Supply Run", true, new Vector2(260, 210));
                                         },
                                         () => _collectChestWindow._fuelIcon.gameObject.activeInHierarchy);

        HelperMethods.CallAfterCondition(() => { _btBlock.gameObject.SetActive(false); },
                                         () => _collectChestWindow._closeButton.activeInHierarchy);
      };
    revealArtifactPiece._onTutorialStepExit = () => { HideRevealAndDialogue(false); };
    revealArtifactPiece._stepDescription = "6 - Opening chest - fuel grant";
    _steps.Add(revealArtifactPiece);

    // 6) Send user back
    TutorialStep sendUserBack = new TutorialStep();
    sendUserBack._onTutorialStepEnter = () =>
                                        {
                                          // Block clicking buttons until window opens
                                          _btBlock.gameObject.SetActive(true);

                                          // Waits for _collectChestWindow to compare equal to
                                          // null, which for a UnityEngine.Object happens once it
                                          // has been destroyed, so the reminder shows only after
                                          // the chest window is gone.
                                          HelperMethods.CallAfterCondition(() =>
                                                                           {
                                                                             _alphaImage.color = _origAlphaColor;

                                                                             // Highlights the free chest button again with the
                                                                             // same 40-unit vertical offset, this time through
                                                                             // RevealArea on its transform instead of
                                                                             // RevealButton.
                                                                             RevealArea((RectTransform)_heroMainWindow._freeChestButtonTf, new Vector2(0, 40));
                                                                             Vector3 offset = new Vector3(0, -130, 0);
                                                                             _dialogueBoxButton.gameObject.SetActive(true);
                                                                             ShowDialogueBox(_revealArea.position + offset, "Come back every day to collect your <color=yellow>FREE CHEST</color>!");

                                                                             // Unblock clicking buttons
                                                                             _btBlock.gameObject.SetActive(false);
                                                                           },
                                                                           () => _collectChestWindow == null);
                                        };
    sendUserBack._onTutorialStepExit = () =>
                                       {
                                         HideRevealAndDialogue(true);
                                         _dialogueBoxButton.gameObject.SetActive(false);
                                       };
    sendUserBack._stepDescription = "7 - Reminder for free chest";
    _steps.Add(sendUserBack);

    // 7) Reveal Supply Run button
    TutorialStep instructSupplyRun = new TutorialStep();
    instructSupplyRun._onTutorialStepEnter = () =>
                                             {
                                               _supplyRunIntro.gameObject.SetActive(true);

                                               RectTransform supplyRunButton = _heroMainWindow._supplyRunButtonRoot.GetComponent<RectTransform>();
                                               _supplyRunBtnOffset = new Vector2(supplyRunButton.rect.width / 2, 0);
                                               // The reveal area is shifted by half the button
                                               // width, and the shift is kept in
                                               // _supplyRunBtnOffset because later steps target the
                                               // same button and must apply the same offset.
                                               RevealArea(supplyRunButton, new Vector2(), true);
                                               _revealArea.anchoredPosition += _supplyRunBtnOffset;

                                               _arrow.transform.position = _revealArea.position + new Vector3(0, 60, 0);
                                               _arrow.SetActive(true);
                                               // Tapping the revealed area opens supply run slot 0,
                                               // the slot WillShowTutorial requires to be
                                               // available.
                                               _revealAreaButton.onClick.AddListener(() => { _heroMainWindow.ShowSupplyRunWindow(0); });
                                             };
    instructSupplyRun._onTutorialStepExit = () =>
                                            {
                                              _supplyRunIntro.DOScale(Vector3.zero, _revealScaleTime).OnComplete(
                                                                                                                 () => {
                                                                                                                         _supplyRunIntro.
                                                                                                                         gameObject.SetActive
                                                                                                                         (false);
                                                                                                                       });
                                              HideRevealAndDialogue();

                                              _arrow.SetActive(false);

                                              // Block clicking buttons until window opens
                                              _btBlock.gameObject.SetActive(true);
                                            };
    instructSupplyRun._stepDescription = "8 - Instruct to supply run button";
    _steps.Add(instructSupplyRun);

    // 8) Reveal slot 1 of supply run - start run here
    TutorialStep revealFirstRun = new TutorialStep();
    revealFirstRun._onTutorialStepEnter = () =>
                                          {
                                            // Assumes the window was opened by the previous step's
                                            // listener; _canClose stays false until the confirm
                                            // step's exit sets it back to true and closes the
                                            // window.
                                            _supplyRunWindow = SupplyRunWindow.instance;
                                            _supplyRunWindow._canClose = false;

                                            // The target is the first child of the first button
                                            // group's root, which is slot 0.
                                            Button button = _supplyRunWindow._buttonGroups[0]._rootTf.GetChild(0).GetComponent<Button>();
                                            RevealButton(button, new Vector2(), false);

                                            // The dialogue and the removal of _btBlock wait a
                                            // fixed 0.3 seconds after entry.
                                            HelperMethods.CallAfterDelay(() =>
                                                                         {
                                                                           Vector3 offset = new Vector3(0, -150, 0);
                                                                           ShowDialogueBox(_revealArea.position + offset, "Your hero is ready for a Supply Run.\nTap to Begin!", true, new Vector2(275, 145));

                                                                           // Unblock clicking buttons
                                                                           _btBlock.gameObject.SetActive(false);
                                                                         },
                                                                         0.3f);
                                          };
    revealFirstRun._onTutorialStepExit = () => { HideRevealAndDialogue(); };
    revealFirstRun._stepDescription = "9 - Supply Run Window - Select Hero";
    _steps.Add(revealFirstRun);

    // 9) Reveal confirm button
    TutorialStep revealConfirmButton = new TutorialStep();
    // Reuses the _supplyRunWindow reference caught in the previous step.
    revealConfirmButton._onTutorialStepEnter = () => { RevealButton(_supplyRunWindow._confirmButton, new Vector2(50, 50), false, null, false); };
    revealConfirmButton._onTutorialStepExit = () =>
                                              {
                                                HideRevealAndDialogue();
                                                // Closing is re-enabled first, then the window is
                                                // closed from here rather than by the player.
                                                _supplyRunWindow._canClose = true;
                                                _supplyRunWindow.Close();
                                              };
    revealConfirmButton._stepDescription = "10 - Supply Run Window - Confirm Hero Selection";
    _steps.Add(revealConfirmButton);

    // 10) Reveal start supply run button - Use Token
    TutorialStep revealSpeedUp = new TutorialStep();
    revealSpeedUp._onTutorialStepEnter = () =>
                                         {
                                           RectTransform supplyRunButton = _heroMainWindow._supplyRunButtonRoot.GetComponent<RectTransform>();
                                           RevealArea(supplyRunButton, new Vector2());
                                           _revealArea.anchoredPosition += _supplyRunBtnOffset;

                                           // Tapping the area calls SpeedUpSupplyRun, which moves
                                           // the active run's end time to three seconds from
                                           // server now.
                                           _revealAreaButton.onClick.AddListener(SpeedUpSupplyRun);

                                           Vector3 offset = new Vector3(0, 150, 0);
                                           // The speed-up panel is placed 150 units above the
                                           // revealed button.
                                           _speedUpDialogue.position = _revealArea.position + offset;
                                           _speedUpDialogue.gameObject.SetActive(true);
                                         };
    revealSpeedUp._onTutorialStepExit = () =>
                                        {
                                          _speedUpDialogue.DOScale(Vector3.zero, _revealScaleTime).OnComplete(
                                                                                                              () => {
                                                                                                                      _speedUpDialogue.gameObject.
                                                                                                                      SetActive(false);
                                                                                                                    });
                                          // Only HideDialogueBox is called here, not
                                          // HideRevealAndDialogue as in the other exits.
                                          HideDialogueBox();

                                          // Block clicking buttons until time is up
                                          _btBlock.gameObject.SetActive(true);
                                        };
    revealSpeedUp._stepDescription = "11 - Speed Up Supply Run";
    _steps.Add(revealSpeedUp);

    // 11) Reveal collect button - Wait for time up so it doesn't use normal server time
    TutorialStep revealCollectSupplyRun = new TutorialStep();
    revealCollectSupplyRun._onTutorialStepEnter = () =>
                                                  {
                                                    // The listener is registered at entry, before the
                                                    // condition below is met and the area is revealed.
                                                    _revealAreaButton.onClick.AddListener(() =>
                                                                                          {
                                                                                            // Block clicking buttons until reward is collected
                                                                                            _btBlock.gameObject.SetActive(true);
                                                                                          });

                                                    // SupplyRunComplete of the slot 0 model, looked up
                                                    // once at entry, is passed as the condition method
                                                    // itself and polled until it returns true; after
                                                    // SpeedUpSupplyRun that is about three seconds.
                                                    HelperMethods.CallAfterCondition(() =>
                                                                                     {
                                                                                       RectTransform supplyRunButton =
                                                                                         _heroMainWindow._supplyRunButtonRoot.GetComponent<RectTransform>();
                                                                                       RevealArea(supplyRunButton, new Vector2(), false);
                                                                                       _revealArea.anchoredPosition += _supplyRunBtnOffset;

                                                                                       // Show tooltip
                                                                                       Vector3 offset = new Vector3(0, 120, 0);
                                                                                       ShowDialogueBox(_revealArea.position + offset, "Your hero has returned. Let's find out what they brought back!");

                                                                                       // Unblock clicking buttons
                                                                                       _btBlock.gameObject.SetActive(false);
                                                                                     },
                                                                                     HeroCollectDataCollector.instance._pdObject._supplyRunModels[0].SupplyRunComplete);
                                                  };
    revealCollectSupplyRun._onTutorialStepExit = () =>
                                                 {
                                                   HideRevealAndDialogue(true);

                                                   // Reopens slot 0's supply run window; the next step
                                                   // reads SupplyRunWheel.instance half a second after
                                                   // entry.
                                                   _heroMainWindow.ShowSupplyRunWindow(0);
                                                 };
    revealCollectSupplyRun._stepDescription = "12 - Collect Supply Run";
    _steps.Add(revealCollectSupplyRun);

    // 12) Supply Run Wheel - Introduce wheel
    TutorialStep introduceWheel = new TutorialStep();
    introduceWheel._onTutorialStepEnter = () =>
                                          {
                                            // After 0.5 seconds the wheel instance is captured and
                                            // flagged for the tutorial, and _btBlock, left on by
                                            // the previous exit, is cleared.
                                            HelperMethods.CallAfterDelay(() =>
                                                                         {
                                                                           _wheelWindow = SupplyRunWheel.instance;
                                                                           _wheelWindow._isTutorial = true;

                                                                           _wheelIntro.gameObject.SetActive(true);

                                                                           // Unblock clicking buttons
                                                                           _btBlock.gameObject.SetActive(false);
                                                                         },
                                                                         0.5f);
                                          };
    introduceWheel._onTutorialStepExit = () =>
                                         {
                                           _wheelIntro.DOScale(Vector3.zero, _revealScaleTime).OnComplete(
                                                                                                          () => {
                                                                                                                  _wheelIntro.gameObject.SetActive(false);
                                                                                                                });
                                         };
    introduceWheel._stepDescription = "13 - Supply Run Wheel - Introduce wheel";
    _steps.Add(introduceWheel);

    // 13) Supply Run Wheel - Reveal spin button
    TutorialStep revealSpinButton = new TutorialStep();
    revealSpinButton._onTutorialStepEnter = () =>
                                            {
                                              // Prevent tutorial from skipping
                                              SetAlphaOpacity(0);

                                              // Uses the spin button of the wheel captured in the
                                              // previous step.
                                              Button spinButton = _wheelWindow._spinButton.GetComponent<Button>();
                                              RevealButton(spinButton, new Vector2(), false, null, false);
                                            };
    revealSpinButton._onTutorialStepExit = () =>
                                           {
                                             HideRevealAndDialogue(false);

                                             // Block clicking buttons while the wheel spins
                                             _btBlock.gameObject.SetActive(true);
                                           };
    revealSpinButton._stepDescription = "14 - Supply Run Wheel - Spin Wheel";
    _steps.Add(revealSpinButton);

    // 14) Supply Run Window - Wait for wheel window to close, show collect button
    TutorialStep revealSpinReward = new TutorialStep();
    revealSpinReward._onTutorialStepEnter = () =>
                                            {
                                              // Re-read from SupplyRunWindow.instance, since the
                                              // earlier reference was closed at the confirm step.
                                              _supplyRunWindow = SupplyRunWindow.instance;

                                              // The listeners run in the order added: first
                                              // collect the reward, then close the window once the
                                              // reward root is no longer active in the hierarchy.
                                              _revealAreaButton.onClick.AddListener(_supplyRunWindow.CollectRewardButton);
                                              _revealAreaButton.onClick.AddListener(() =>
                                                                                    {
                                                                                      HelperMethods.CallAfterCondition(() => {
                                                                                                                         _supplyRunWindow.Close();
                                                                                                                       },
                                                                                                                       () => !_supplyRunWindow._rewardRoot.gameObject.activeInHierarchy);
                                                                                    });

                                              // The reward is revealed only after the wheel has
                                              // been destroyed (Unity null) and the reward root's
                                              // scale equals Vector3.one.
                                              HelperMethods.CallAfterCondition(() =>
                                                                               {
                                                                                 RevealArea((RectTransform)_supplyRunWindow._rewardRoot);

                                                                                 // Unblock clicking buttons
                                                                                 _btBlock.gameObject.SetActive(false);
                                                                               },
                                                                               () => _wheelWindow == null && _supplyRunWindow._rewardRoot.localScale == Vector3.one);
                                            };
    revealSpinReward._onTutorialStepExit = () => { HideRevealAndDialogue(); };
    revealSpinReward._stepDescription = "15 - Supply Run Window - Collect Spin Reward";
    _steps.Add(revealSpinReward);

    // 15) Reveal supply run button - Start another at slot 2
    TutorialStep instructStartAnotherRun = new TutorialStep();
    instructStartAnotherRun._onTutorialStepEnter = () =>
                                                   {
                                                     // Restores the background that was made transparent
                                                     // at the spin step.
                                                     _alphaImage.color = _origAlphaColor;

                                                     RectTransform supplyRunButton = _heroMainWindow._supplyRunButtonRoot.GetComponent<RectTransform>();
                                                     RevealArea(supplyRunButton, new Vector2(), true);
                                                     _revealArea.anchoredPosition += _supplyRunBtnOffset;
                                                     // Opens slot 0 again; in the next step the player
                                                     // picks the hero without guidance.
                                                     _revealAreaButton.onClick.AddListener(() =>
                                                                                           {
                                                                                             _heroMainWindow.ShowSupplyRunWindow(0);
                                                                                           });

                                                     Vector3 offset = new Vector3(0, 120, 0);
                                                     ShowDialogueBox(_revealArea.position + offset, "Tap to start your next Supply Run!");
                                                   };
    instructStartAnotherRun._onTutorialStepExit = () => { HideRevealAndDialogue(); };
    instructStartAnotherRun._stepDescription = "16 - Start Another Supply Run";
    _steps.Add(instructStartAnotherRun);

    // 16) Unguided - Wait for supply run window to close, close this step
    TutorialStep finishStartAnotherRun = new TutorialStep();
    finishStartAnotherRun._onTutorialStepEnter = () =>
                                                 {
                                                   // This causes a leak, shows black ftue background on lobby return
                                                   _alphaImage.enabled = false;

                                                   _supplyRunWindow = SupplyRunWindow.instance;
                                                   // NextStep runs when the supply run window hides,
                                                   // moving to the closing step without any revealed
                                                   // target.
                                                   _supplyRunWindow.AddOnHideCallback(cb => { NextStep(); });
                                                 };
    finishStartAnotherRun._onTutorialStepExit = () =>
                                                {
                                                  // Fix leak
                                                  _alphaImage.enabled = true;

                                                  HideRevealAndDialogue();
                                                };
    finishStartAnotherRun._stepDescription = "17 - Unguided - Hero Selection";
    _steps.Add(finishStartAnotherRun);

    // Closing step; its exit is the only place among the steps that sets _canClose.
    TutorialStep close = new TutorialStep();
    close._onTutorialStepEnter = () =>
                                 {
                                   // Setup
                                   _closingDialogue.gameObject.SetActive(true);
                                 };

    close._onTutorialStepExit = () =>
                                {
                                  // Close
                                  _closingDialogue.DOScale(Vector3.zero, _revealScaleTime).OnComplete(
                                    () => {
                                            _closingDialogue.gameObject.SetActive(false);
                                          });

                                  // Ends the hero window's tutorial mode and lets CanHide succeed.
                                  _heroMainWindow._inTutorial = false;
                                  _canClose = true;
                                };
    close._stepDescription = "18 - Closing dialogue";

    _steps.Add(close);
  }

  /// <summary>
  /// Acts only when slot 0 has an active run: its end becomes server UTC now plus 3 seconds, so
  /// SupplyRunComplete turns true shortly after. Otherwise nothing changes.
  /// </summary>
  public void SpeedUpSupplyRun()
  {
    if (HeroCollectDataCollector.instance._pdObject._supplyRunModels[0]._data._activeSupplyRun)
      HeroCollectDataCollector.instance._pdObject._supplyRunModels[0]._data._timeRunEnd =
        ServerTimeManager.instance.GetServerTimeUtcNow() + new TimeSpan(0, 0, 3);
  }

  #region Debug Commands

  /// <summary>
  /// _canClose is set before TryHide so CanHide lets the window close at once, skipping the
  /// remaining steps.
  /// </summary>
  public override void DebugSkip()
  {
    _canClose = true;
    TryHide();
  }

  #endregion

  #endregion
}
