/*
 * Runs a help overlay on a slot machine: at start it pairs help-screen symbols found on reels 0, 2
 * and 4 with description boxes; on open it lifts those symbols to fixed help positions, fades in
 * the title, then each description in turn with any matching land animation. Closing returns the
 * symbols to their reels and layers, destroys spawned animations and restores the spin button's
 * sorting; a prior spin or a UiManager action force-closes it. The second class fades tutorial
 * symbols in after the machine intro or a window block ends, holds, fades them out and hides.
 */
using DG.Tweening;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MachineSymbolTutorial : FullScreenWindow
{
	/// <summary>
	/// One per help symbol: the reel symbol to move (null when its reel lacks it), the layer to
	/// restore it to, and whether it was sent to a help position, so only moved ones are sent back.
	/// </summary>
	public class SymbolEntry
	{
		public ReelSymbol _symbol;

		public int _startLayer;

		public bool _wasMoved;
	}

	/// <summary>
	/// Index i is the reel that carries help-screen symbol i, so _helpScreenSymbols[1] is looked
	/// for on reel 2; at most the first three help symbols can be shown.
	/// </summary>
	public static int[] REELS_WITH_HELP_SYMBOL = new int[3] { 0, 2, 4 };

	public Action OnStartShow;

	public Action OnCancel;

	[SerializeField]
	private TextBoxProxy _titleText;

	[SerializeField]
	private List<Transform> _helpItemPositions;

	public List<TextBoxProxy> _descriptions;

	public List<SymbolLandAnimator> _symbolLandAnimators;

	public tk2dButton _spinButton;

	public bool _disallowBackButtonClose;

	public string _sortingLayer;

	private bool _forceBack;

	private bool _symbolsMoved;

	private bool _titleShown;

	private bool _forceClosing;

	private List<GameObject> _runningLandAnimations = new List<GameObject>();

	public List<SymbolEntry> _symbols { get; private set; }

	/// <summary>
	/// Destroys itself when the machine is disabled. Texts are hidden and Setup runs before
	/// base.Start, and the window is recentred on the reels holder's x while keeping its own y and
	/// z.
	/// </summary>
	public override void Start()
	{
		if (!SlotMachine.instance.enabled)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		AddOnOpenCallback(OnOpen);
		AddOnCloseCallback(OnClose);
		UiManager.instance.AddOnMakeActionCallback(ForceClose);
		HideTexts();
		Setup();
		_forceBack = false;
		if (_spinButton != null)
		{
			_spinButton.ButtonDownEvent += ButtonSpinReels;
		}
		Vector3 position = base.transform.position;
		position.x = SlotMachine.instance._reelsHolder.position.x;
		base.transform.position = position;
		base.Start();
		DoneLoading();
	}

	private void HideTexts()
	{
		if (_titleText != null)
		{
			Color color = _titleText.color;
			color.a = 0f;
			_titleText.color = color;
		}
		for (int i = 0; i < _descriptions.Count; i++)
		{
			if (_descriptions[i] != null)
			{
				_descriptions[i].gameObject.SetActive(false);
			}
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (_spinButton != null)
		{
			_spinButton.ButtonDownEvent -= ButtonSpinReels;
		}
		RevertButtons();
		RemoveOnOpenCallback(OnOpen);
		RemoveOnCloseCallback(OnClose);
		UiManager.instance.RemoveOnMakeActionCallback(ForceClose);
	}

	/// <summary>
	/// If a spin already happened the tutorial closes at once. A subscribed OnStartShow replaces
	/// the built-in move, so the symbols stay put and _symbolsMoved stays false, which also keeps
	/// OnClose from moving them back.
	/// </summary>
	private void OnOpen()
	{
		if (SlotMachine.instance._didSpin)
		{
			ForceClose();
		}
		else if (!_closing)
		{
			SetupButtons();
			if (OnStartShow != null)
			{
				OnStartShow();
				
				return;
			}
			AnimationMoveToHelpPositions();
			_symbolsMoved = true;
		}
	}

	/// <summary>
	/// _closing is set first so description tweens still in flight stop spawning land animations in
	/// ShowDescription.
	/// </summary>
	private void OnClose()
	{
		_closing = true;
		RevertButtons();
		if (_symbolsMoved)
		{
			AnimationMoveToStartPositions(_forceClosing);
		}
		foreach (GameObject runningLandAnimation in _runningLandAnimations)
		{
			if (runningLandAnimation != null)
			{
				UnityEngine.Object.Destroy(runningLandAnimation);
			}
		}
		_runningLandAnimations.Clear();
		if (OnCancel != null)
		{
			OnCancel();
		}
	}

	private void ButtonSpinReels(tk2dButton source)
	{
		if (source == _spinButton)
		{
			UiManager.instance.SpinReels();
		}
	}

	/// <summary>
	/// If OnClose runs afterwards, this flag makes it restore the symbols instantly rather than
	/// tweening them back.
	/// </summary>
	private void ForceClose()
	{
		_forceClosing = true;
		HideImmediately();
		if (OnCancel != null)
		{
			OnCancel();
		}
	}

	public float HelpPositionZ()
	{
		return _helpItemPositions[0].position.z;
	}

	private void ShowTitle()
	{
		_titleShown = true;
		Color color = _titleText.color;
		color.a = 1f;
		HOTween.To(_titleText, 0.25f, new TweenParms().Prop("color", color).OnComplete(delegate
		{
			ShowDescription(0);
		}));
	}

	/// <summary>
	/// Fades in one description and, when its tween ends, the next, stopping at the last symbol
	/// entry; with animateNext false only this one is shown. A land animation is spawned only when
	/// there is one animator slot per description, since Setup adds slots only for found symbols.
	/// </summary>
	public void ShowDescription(int descriptionNumber, bool animateNext = true)
	{
		if (descriptionNumber < 0 || descriptionNumber >= _descriptions.Count)
		{
			return;
		}
		if (_descriptions[descriptionNumber] != null)
		{
			_descriptions[descriptionNumber].gameObject.SetActive(true);
			Color color = _descriptions[descriptionNumber].color;
			color.a = 1f;
			HOTween.To(_descriptions[descriptionNumber], 0.25f, new TweenParms().Prop("color", color).OnComplete(delegate
			{
				if (animateNext && descriptionNumber + 1 < _symbols.Count)
				{
					ShowDescription(descriptionNumber + 1);
				}
			}));
		}
		if (_symbolLandAnimators != null && _symbolLandAnimators.Count == _descriptions.Count && _symbolLandAnimators[descriptionNumber] != null && !_closing)
		{
			Transform transform = _symbolLandAnimators[descriptionNumber].transform.InstantiateAsChild(_symbols[descriptionNumber]._symbol.transform);
			transform.position = _helpItemPositions[descriptionNumber].position;
			HelperMethods.ChangeLayer(transform.gameObject, LayerMask.LayerToName(base.gameObject.layer));
			UITools.SetSortingLayer(_sortingLayer, transform.gameObject);
			SpriteRenderer componentInChildren = transform.GetComponentInChildren<SpriteRenderer>();
			if (componentInChildren != null)
			{
				componentInChildren.sortingLayerName = "FSW";
			}
			_runningLandAnimations.Add(transform.gameObject);
		}
	}

	/// <summary>
	/// Returns the help-symbol index shown on reelId, or -1. With two help symbols configured, reel
	/// 2 gives 1 while reel 4 gives -1, because the loop stops at the shorter list.
	/// </summary>
	public static int ContainsHelpSymbol(int reelId)
	{
		for (int i = 0; i < SlotMachine.instance._themeConfig._helpScreenSymbols.Length && i < REELS_WITH_HELP_SYMBOL.Length; i++)
		{
			if (REELS_WITH_HELP_SYMBOL[i] == reelId)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A forced restore is instant and latches _forceBack, after which every later call returns at
	/// once, so no tweened restore can follow it.
	/// </summary>
	private void AnimationMoveToStartPositions(bool forceBack = false)
	{
		if (_forceBack)
		{
			return;
		}
		if (!forceBack)
		{
			for (int i = 0; i < _symbols.Count; i++)
			{
				SymbolEntry symbolEntry = _symbols[i];
				if (symbolEntry._symbol != null && symbolEntry._wasMoved)
				{
					symbolEntry._symbol.RestorePosition(true, 0.25f, LayerMask.LayerToName(symbolEntry._startLayer));
				}
			}
			return;
		}
		_forceBack = true;
		for (int j = 0; j < _symbols.Count; j++)
		{
			SymbolEntry symbolEntry2 = _symbols[j];
			if (symbolEntry2._symbol != null && symbolEntry2._wasMoved)
			{
				symbolEntry2._symbol.RestorePosition(false, 0f, LayerMask.LayerToName(symbolEntry2._startLayer));
			}
		}
	}

	/// <summary>
	/// Builds _symbols in reel order 0, 2, 4, so entry k lines up with description k and help
	/// position k. A reel without its symbol still adds an entry with a null symbol and hides its
	/// description. Returns whether the entry count equals the configured help-symbol count.
	/// </summary>
	private bool Setup()
	{
		_symbols = new List<SymbolEntry>();
		_symbolLandAnimators = new List<SymbolLandAnimator>();
		SymbolLandAnimationContainer mechanicsView = SlotMachine.instance.GetMechanicsView<SymbolLandAnimationContainer>();
		for (int i = 0; i < ReelManagerView.instance._NumReels; i++)
		{
			int num = ContainsHelpSymbol(i);
			if (num < 0 || num >= _descriptions.Count)
			{
				continue;
			}
			TextBoxProxy obj = _descriptions[num];
			ReelSymbol helpSymbolFromReel = GetHelpSymbolFromReel(i, num);
			SymbolEntry symbolEntry = new SymbolEntry
			{
				_symbol = helpSymbolFromReel
			};
			_symbols.Add(symbolEntry);
			if (helpSymbolFromReel != null)
			{
				if (symbolEntry._symbol._AttachedTallSymbol != null)
				{
					symbolEntry._startLayer = symbolEntry._symbol._AttachedTallSymbol.gameObject.layer;
				}
				else
				{
					symbolEntry._startLayer = symbolEntry._symbol.gameObject.layer;
				}
				obj.gameObject.SetActive(true);
				Color color = obj.color;
				color.a = 0f;
				obj.color = color;
				Symbol symbolForSymbolId = SlotMachine.instance._model._symbolCollectionManagerModel.GetSymbolForSymbolId(symbolEntry._symbol._SymbolValue);
				string text = symbolForSymbolId._hint;
				// Only a wild with no hint gets generated text: a name "Joker" becomes "WILD JOKER
				// substitutes for other symbols!", while "Super Wild" already contains WILD and
				// gives "SUPER WILD substitutes for other symbols!".
				if (string.IsNullOrEmpty(text) && symbolEntry._symbol._SymbolValue == SymbolValue.Hi_Wild)
				{
					string text2 = symbolForSymbolId._name;
					text = text2.ToUpper() + " substitutes for other symbols!";
					if (!text2.ToUpper().Contains("WILD"))
					{
						text = "WILD " + text;
					}
				}
				obj.text = text;
				if (mechanicsView != null)
				{
					SymbolLandAnimator item = null;
					// Takes the first land animation for this symbol value that is not flagged to
					// be ignored; when none matches, a null slot is still added so slots stay in
					// step with found symbols.
					for (int j = 0; j < mechanicsView._animations.Count; j++)
					{
						SymbolLandAnimation.AnimationEntry animationEntry = mechanicsView._animations[j];
						if (animationEntry._symbolValue == helpSymbolFromReel._SymbolValue && !animationEntry._ignoreForMachineSymbolTutorial)
						{
							item = animationEntry._animation;
							break;
						}
					}
					_symbolLandAnimators.Add(item);
				}
			}
			else
			{
				obj.gameObject.SetActive(false);
			}
		}
		bool foundAllSymbols = _symbols.Count == SlotMachine.instance._themeConfig._helpScreenSymbols.Length;
		if (!foundAllSymbols)
		{
			List<SymbolValue> list = new List<SymbolValue>();
			for (int k = 0; k < _symbols.Count; k++)
			{
				// Entries whose _symbol is null are skipped.
				if (_symbols[k]._symbol != null)
				{
					list.Add(_symbols[k]._symbol._SymbolValue);
				}
			}
			IEnumerable<SymbolValue> source = SlotMachine.instance._themeConfig._helpScreenSymbols.Except(list);
			List<string> list2 = new List<string>();
			foreach (SymbolValue item2 in source)
			{
				list2.Add(item2.ToString());
			}
			if (!GameSettings.instance._isDorbetorOrCymerio)
			{
				string str = "MachineSymbolTutorial: did not find all symbols! " + string.Join(", ", list2.ToArray());
				FC.Debug.LogError(str);
			}
		}
		if (_symbols.Count > _descriptions.Count)
		{
			string str2 = $"MachineSymbolTutorial: More symbols than description texts! Symbols: {_symbols.Count}, Descriptions: {_descriptions.Count}.";
			FC.Debug.LogError(str2);
		}
		return foundAllSymbols;
	}

	private void AnimationMoveToHelpPositions()
	{
		for (int i = 0; i < _symbols.Count; i++)
		{
			_symbols[i]._wasMoved = true;
			MoveToHelpPosition(_symbols[i]._symbol, _helpItemPositions[i]);
		}
	}

	/// <summary>
	/// Tall symbols spanning several rows keep their current y and take only x and z from the help
	/// anchor.
	/// </summary>
	private void MoveToHelpPosition(ReelSymbol symbol, Transform helpPosition)
	{
		Vector3 position = helpPosition.position;
		if (symbol != null && symbol._AttachedTallSymbol != null && symbol._TallSymbolHeight != 1)
		{
			position = new Vector3(position.x, symbol.transform.position.y, position.z);
		}
		MoveToHelpPosition(symbol, position);
	}

	/// <summary>
	/// Every move completion tries to show the title, but _titleShown lets only the first start the
	/// title and description chain. The moved object (the tall-symbol parent when present) takes
	/// this window's layer and sorting layer; Setup saved the original layer for the way back.
	/// </summary>
	private void MoveToHelpPosition(ReelSymbol symbol, Vector3 position)
	{
		if (!(symbol == null))
		{
			symbol.MoveToPosition(position.z, position, 0.5f, delegate
			{
				if (!_titleShown)
				{
					ShowTitle();
				}
			});
			if (symbol._AttachedTallSymbol != null)
			{
				UITools.SetSortingLayer(_sortingLayer, symbol._AttachedTallSymbol.gameObject);
				HelperMethods.ChangeLayer(symbol._AttachedTallSymbol.gameObject, LayerMask.LayerToName(base.gameObject.layer));
			}
			else
			{
				UITools.SetSortingLayer(_sortingLayer, symbol.gameObject);
				HelperMethods.ChangeLayer(symbol.gameObject, LayerMask.LayerToName(base.gameObject.layer));
			}
		}
	}

	/// <summary>
	/// Puts the spin button canvas at sorting order 150 on the same sorting layer the land
	/// animation sprites use; RevertButtons restores the Default layer and the stored order, and
	/// runs on both close and destroy.
	/// </summary>
	public void SetupButtons()
	{
		UiManagerSlotMachine slotMachineUi = UiManager.instance._slotMachineUi;
		if (slotMachineUi._spinButtonCanvas != null)
		{
			slotMachineUi._spinButtonCanvas.overrideSorting = true;
			slotMachineUi._spinButtonCanvas.sortingLayerName = "FSW";
			slotMachineUi._spinButtonCanvas.sortingOrder = 150;
		}
	}

	public void RevertButtons()
	{
		UiManagerSlotMachine slotMachineUi = UiManager.instance._slotMachineUi;
		if (slotMachineUi._spinButtonCanvas != null)
		{
			slotMachineUi._spinButtonCanvas.overrideSorting = true;
			slotMachineUi._spinButtonCanvas.sortingLayerName = "Default";
			slotMachineUi._spinButtonCanvas.sortingOrder = slotMachineUi._spinButtonSortingOrder;
		}
	}

	/// <summary>
	/// Returns the first symbol on the reel whose value equals the requested help symbol, or null;
	/// cells with a _TallPos of 0 or more but no _AttachedTallSymbol are skipped.
	/// </summary>
	private ReelSymbol GetHelpSymbolFromReel(int reelId, int helpSymbolId)
	{
		if (ReelManagerView.instance == null)
		{
			return null;
		}
		ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reelId);
		if (symbols == null)
		{
			return null;
		}
		for (int i = 0; i < symbols.Length; i++)
		{
			if (symbols[i] == null)
			{
				continue;
			}
			SymbolValue symbolValue = SymbolValue.None;
			if (SlotMachine.instance != null && SlotMachine.instance._themeConfig != null && helpSymbolId >= 0 && helpSymbolId < SlotMachine.instance._themeConfig._helpScreenSymbols.Length)
			{
				symbolValue = SlotMachine.instance._themeConfig._helpScreenSymbols[helpSymbolId];
			}
			if (!(symbols[i]._SymbolValue == symbolValue))
			{
				continue;
			}
			if (symbols[i]._AttachedTallSymbol == null && symbols[i]._TallPos >= 0)
			{
				continue;
			}
			return symbols[i];
		}
		return null;
	}

	protected override bool Advance()
	{
		if (!_disallowBackButtonClose)
		{
			return base.Advance();
		}
		return true;
	}
}
public class MachineSymbolTutorialWindow : WindowV2
{
	public float _animDelay;
	public float _animTimeIn;
	public float _animHoldTime;
	public float _animTimeOut;
	public bool _noAutoHide;

	public CanvasGroup _fadeGroup;
	public TutorialSymbol[] _tutorialSymbols;
	public UnityEngine.UI.Button[] _buttons;

	private bool _canHide;
	private bool _skipAnim;

	/// <summary>
	/// Animation starts on whichever comes first, the machine intro finishing or the window block
	/// being released; Animate unsubscribes both, so it runs once.
	/// </summary>
	protected override void OnBeforeShow()
	{
		_fadeGroup.alpha = 0f;
		SlotMachine.instance.OnIntroComplete += Animate;
		WindowManager.instance.AddWindowBlockChangedCallback(WindowBlockChanged);
	}

	private void WindowBlockChanged(bool activeBlock)
	{
		if (!activeBlock)
		{
			Animate();
		}
	}

	protected override bool CanHide()
	{
		return _canHide;
	}

	private void ClearCallbacks()
	{
		SlotMachine.instance.OnIntroComplete -= Animate;
		WindowManager.instance.RemoveWindowBlockChangedCallback(WindowBlockChanged);
	}

	private void Animate()
	{
		ClearCallbacks();
		StartCoroutine(AnimateCor());
	}

	/// <summary>
	/// Waits the delay, grabs every tutorial symbol and fades in, then holds until _animHoldTime
	/// passes or SkipAnimation is called (only the skip ends it when _noAutoHide is set), then
	/// restores the symbols, fades out and hides.
	/// </summary>
	private System.Collections.IEnumerator AnimateCor()
	{
		if (_animDelay > 0f)
		{
			yield return new WaitForSeconds(_animDelay);
		}
		int i = 0;
		int count = _tutorialSymbols.Length;
		while (i < count)
		{
			_tutorialSymbols[i].GrabSymbol(_animTimeIn);
			i++;
		}
		yield return _fadeGroup.DOFade(1f, _animTimeIn).WaitForCompletion();
		// Hiding is allowed from the end of the fade-in, so CanHide lets the window close during
		// the hold.
		_canHide = true;
		float endTime = Time.time + _animHoldTime;
		while (_noAutoHide || Time.time < endTime)
		{
			if (_skipAnim)
			{
				break;
			}
			yield return null;
		}
		for (i = 0; i < _tutorialSymbols.Length; i++)
		{
			_tutorialSymbols[i].RestoreSymbol(_animTimeOut);
		}
		yield return _fadeGroup.DOFade(0f, _animTimeOut).WaitForCompletion();
		_canHide = true;
		TryHide(false);
	}

	/// <summary>
	/// The hold loop reads this flag once per frame; the buttons are made non-interactable so
	/// further presses do nothing.
	/// </summary>
	public void SkipAnimation()
	{
		_skipAnim = true;
    int i = 0;

    for (int num = _buttons.Length; i < num; i++)
		{
            _buttons[i].interactable = false;
		}
	}
}
