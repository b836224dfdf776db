/*
 * Runs a first-time tutorial over the slot machine, made of up to four optional steps (spin,
 * level-up rewards, bet area, store gift) chosen by the flags passed to Init. Each step's enter
 * action shows a dialog and highlights a screen area. Its exit action hides only the dialog box
 * when a later step follows, or hides the whole window otherwise. A static flag blocks spinning
 * while the tutorial is up and is cleared once the window has hidden.
 */
using System;
using UnityEngine;


	public class FtueSlotMachineTutorial : TutorialBaseWindow
	{
		/// <summary>
		/// Key in the persisted date store; the bet-area step writes the current UTC time under it.
		/// </summary>
		public static string DATE_STORE_KEY = "ftueMaxBetTutorial";

		[Serializable]
		public class DialogInfo
		{
			public Vector2 _pos;
			public Vector2 _size;
			[TextArea]
			public string _text;
			public string _buttonText;
		}

		/// <summary>
		/// Static, so it is shared by every instance; it is set in Init and reset in OnAfterHide.
		/// </summary>
		public static bool	 	_blockSpin;
		/// <summary>
		/// Indexed by fixed step number (0 spin, 1 level up, 2 bet area, 3 store gift), whichever
		/// steps are enabled, so a used step needs its entry at that index.
		/// </summary>
		public DialogInfo[]		_dialogs;
		public GameObject 		_okayButton;
		public TextBoxProxy		_okayButtonText;
		public GameObject 		_spinArrow;
		public GameObject		_overlayButton;
		public GameObject		_betPlusButton;

		bool _spin;
		bool _levelUp;
		bool _betArea;
		bool _coinStoreGift;

		#region public

		public void Init(bool spin, bool levelUp, bool betArea, bool coinStoreGift) {
			_spin = spin;
			_levelUp = levelUp;
			_betArea = betArea;
			_coinStoreGift = coinStoreGift;

			// A spin-only tutorial leaves spinning unblocked, because that step itself asks for a
			// spin.
			if (_levelUp || _betArea || _coinStoreGift)
				_blockSpin = true;

			_spinArrow.SetActive(false);
			_overlayButton.SetActive(false);
			_betPlusButton.SetActive(false);

			FC.Debug.Log(string.Format("FtueSlotMachineTutorial.Init spin({0}) levelUp({1}) betArea ({2})", spin, levelUp, betArea));
			// CreateSteps reads the flags, so they must be stored before it runs.
			CreateSteps();
			EnterStep(0);
		}

		protected override void OnAfterHide() {
			base.OnAfterHide();
			_blockSpin = false;
		}

		#endregion

		#region protected

		protected override void CreateSteps() {
			base.CreateSteps();

			if (_spin) {
				_steps.Add(new TutorialStep(() => { // spin button
					ShowDialogWithInfo(_dialogs[0]);

					RectTransform rt = SlotMachine.instance._uiManagerSlotMachine._spinButtonArt.GetComponent<RectTransform>();
					RevealArea(rt, new Vector2(20, 20), true);
					_spinArrow.transform.position = rt.position + new Vector3(0, 60, 0);
					_spinArrow.SetActive(true);
				},
				
				() => {
					TryHide(false);

					// Spins only once WindowManager reports it is no longer blocked.
					HelperMethods.CallAfterCondition(()=> { // wating to close art loading screen
						SlotMachine.instance.SpinReels(true);
					}, ()=>{
						return !WindowManager.instance.IsBlocked();
					});
				}, description: "0 - spin"));
			}

			if (_levelUp) {
				_steps.Add(new TutorialStep(() => { // "LEVEL UP!" rewards screen
					ShowDialogWithInfo(_dialogs[1]);
					
					RectTransform rt = QuestRewardPopupCymerio._instance.GetBackgroundRt();						
					RevealArea(rt.position + new Vector3(0, -200, 0), rt.sizeDelta + new Vector2(52,52), true);

					_overlayButton.SetActive(true);
				}, 
									
				() => {
					_overlayButton.SetActive(false);

					// Later steps still need the window, so only the dialog box is hidden here.
					if (_betArea || _coinStoreGift)
						HideDialogueBox(false);
					else
						TryHide(false);
				}, description: "1 - level up"));
			}

			if (_betArea) {
				_steps.Add(new TutorialStep(() => { // bet area
					ShowDialogWithInfo(_dialogs[2]);

					Vector3 pos = CreditBalance.instanceBetAmount._textBox.transform.position;
					RevealArea(pos, new Vector2(500, 110), true);

					Vector3 plusPos = SlotMachine.instance._uiManagerSlotMachine._betPlus.transform.position;
					_spinArrow.transform.position = plusPos + new Vector3(-86, 0, 0);
					_spinArrow.SetActive(true);
					
					_overlayButton.SetActive(true);
					_betPlusButton.SetActive(true);

					SlotMachine.instance.SetBetButtonsNormal();
				}, 
									
				() => {
					_spinArrow.SetActive(false);
					_overlayButton.SetActive(false);

					DataPersister.instance._data._dateStore[DATE_STORE_KEY] = DateTime.UtcNow; // user saw tutorial. don't show again

					if (_coinStoreGift)
						HideDialogueBox(false);
					else
						TryHide(false);
				}, description: "2 - bet area"));
			}

			if (_coinStoreGift) {
				_steps.Add(new TutorialStep(() => { // store gift
					ShowDialogWithInfo(_dialogs[3]);

					RectTransform rt = LobbyTopBar.instance._buyButtonSingleRoot.GetComponent<RectTransform>();
					RevealArea(rt, new Vector2(20, 30), true);

					// The arrow is turned 180 degrees and placed 100 units below the buy button;
					// nothing here resets this rotation.
					_spinArrow.transform.rotation = Quaternion.Euler(0, 0, 180);
					_spinArrow.transform.position = LobbyTopBar.instance._buyButtonSingleRoot.transform.position + new Vector3(0, -100, 0);
					_spinArrow.SetActive(true);

					SlotMachine.instance.SetAutoSpin(false);
				}, 
									
				() => {
					UiManager.instance.ShowIAPScreen(false);  // buy (open iap screen)

					TryHide(false);
				}, description: "3 - store gift"));
			}
		}

		void ShowDialogWithInfo(DialogInfo info) {
			ShowDialogueBox(info._pos, info._text, resize: true, newSizeDelta: info._size);
			// The okay button is hidden when the dialog has no button text.
			_okayButton.gameObject.SetActive(info._buttonText.IsNotEmpty());
			_okayButtonText.text = info._buttonText;
		}

		#endregion

		#region callbacks

		/// <summary>
		/// Raises the bet with auto-spin off, then advances, which runs the current step's exit
		/// action.
		/// </summary>
		public void BetPlusButton() {
			SlotMachine.instance.SetAutoSpin(false);
			SlotMachine.instance.BetIncrease();
			NextStep();
		}

		#endregion
	}
