/*
 * Plays the presentation for the random-symbols mechanic. While reels stop, it puts the P1 skin on
 * tall symbols in the full reels and sets them back to default before paylines show. When the
 * mechanic has triggered, RunView switches skins, moves two bubble effects to one point, waits for
 * a splash prefab to remove itself, drops wild bubbles onto each changed cell in random order, and
 * then swaps those cells to the wild sprite. Skins, overlay layers and bubble objects from a
 * feature stay in place until the next spin start clears them.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;

public class WildSplashView : CustomMechanicsView
{
	private SlotMachine _slotMachine;
	private CustomRandomSymbols _mechanics;
	private CustomRandomSymbolsWithConditions _crswc;

	[Header("Frame"), SerializeField]
	private string _tallAnimationSkinDefaultName;
	[SerializeField]
	private string _tallAnimationSkinP1Name;
	[SerializeField]
	private string _tallAnimationSkinP2Name;

	[Header("Bubble VFX"), SerializeField]
	private GameObject _bubbleVFXDolphin;
	[SerializeField]
	private GameObject _bubbleVFXMermaid;
	[SerializeField]
	private Vector3 _bubbleVFXDestination = Vector3.zero;
	[SerializeField]
	private float _bubbleVFXLerpTime = 1f;

	[Header("Wild Splash"), SerializeField]
	private Transform _wildSplashPrefab;
	[SerializeField]
	private FCSoundClip _wildSplashTriggerSFX;

	[Header("Wild Bubble Animation"), SerializeField]
	private Transform _wild;
	[SerializeField]
	private SymbolValue _wildReplacementAnim;
	[SerializeField]
	private float _wildOffsetY;
	[SerializeField]
	private string _wildBubbleIn;
	[SerializeField]
	private string _wildBubbleLoop;
	[SerializeField]
	private float _consequentWildsDelay = 0.5f;
	[SerializeField]
	private float _wildBubbleLerpTime = 1f;

	[Header("Wild Bubble SFX")]
	[SerializeField]
	private FCSoundClip _wildBubbleSFX;
	[SerializeField]
	private FCSoundClip _wildBubblePopSFX;
	[SerializeField]
	private float _wildBubblePopSFXDelay = 1.75f;

	private bool _firstSkinApplied;

	protected override void Init()
	{
		_slotMachine = SlotMachine.instance;
		_mechanics = _slotMachine._model.GetCustomMechanics<CustomRandomSymbols>();
		_crswc = _slotMachine._model.GetCustomMechanics<CustomRandomSymbolsWithConditions>();
		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnBeforeShowPaylineResults += OnPaylinesStart;
		_slotMachine.OnReelStop += OnReelStop;
	}

	protected override void Unload()
	{
		_slotMachine.OnSpinStart -= OnSpinStart;
		_slotMachine.OnBeforeShowPaylineResults -= OnPaylinesStart;
		_slotMachine.OnReelStop -= OnReelStop;
	}

	/// <summary>
	/// Skins switched to P1 during the current spin. OnPaylinesStart sets them back to default, and
	/// OnSpinStart reparents their P1 VFX and empties the list.
	/// </summary>
	private List<CustomSymbolAnimationSkin> _activeSkins = new List<CustomSymbolAnimationSkin>();

	private void OnSpinStart()
	{
		var skinCount = _activeSkins.Count;
		for (int i = 0; i < skinCount; i++)
		{
			_activeSkins[i].ReparentVfx(_tallAnimationSkinP1Name);
		}

		_activeSkins.Clear();

		// Returns cells that ReplaceWildAnims moved to "ReelsOverlay" to the "Symbols" layer, and
		// destroys any wild bubble objects left from the last feature.
		ClearChangedLayers();
		ClearWildSymbols();
	}

	private void OnReelStop(int reel)
	{
		// After a quick stop, skins are applied only if the mechanic has triggered.
		if (SlotMachine.instance._didQuickStop && !_mechanics._triggered)
			return;

		if (_crswc._fullReels.Contains(reel))
		{
			// Example: if reel 4 is the first full reel to stop this spin, _firstSkinApplied is
			// still false and the reel is skipped here. If reel 2 stopped first and got a skin,
			// reel 4 is skinned as usual.
			if (!_firstSkinApplied && reel == 4) //We also need to apply the skin on ReelManagerView.OnReelComplete, because if this is the last reel with multiplier, skin applies too late
				return;

			var symbols = ReelManagerView.instance.GetSymbols(reel, false);
			var count = symbols.Length;
			for (int i = 0; i < count; i++)
			{
				// Symbols with no animation object or no CustomSymbolAnimationSkin keep their
				// current look.
				var symbol = symbols[i] as ReelSymbol2D;
				if (symbol._symbolAnimation == null)
					continue;

				var skin = symbol._symbolAnimation.GetComponent<CustomSymbolAnimationSkin>();
				if (skin == null)
					continue;

				skin.ApplySkin(_tallAnimationSkinP1Name);
				_firstSkinApplied = true;    // mark as applied

				_activeSkins.Add(skin);
			}
		}
	}

	private void OnPaylinesStart()
	{
		for (int i = 0; i < _activeSkins.Count; i++)
		{
			// The P1 VFX is hidden before the default skin goes back on; the skin stays in the
			// list so that OnSpinStart can still reparent its VFX.
			_activeSkins[i].HideVfx(_tallAnimationSkinP1Name);
			_activeSkins[i].ApplySkin(_tallAnimationSkinDefaultName);
		}

		// Resetting here lets the reel 4 check in OnReelStop apply again on the next spin.
		_firstSkinApplied = false;
	}

	public override bool ShouldRun()
	{
		return _mechanics._triggered;
	}

	private List<Transform> _changedLayers = new List<Transform>();

	public override IEnumerator RunView()
	{
		yield return StartCoroutine(Animate());
	}

	private IEnumerator Animate()
	{
		//cache data
		var mermaidSymbol = default(ReelSymbol2D);
		var dolphinSymbol = default(ReelSymbol2D);
		var tallSymbolsAnimationSkin = new List<CustomSymbolAnimationSkin>(2);

		var fullReels = _crswc._fullReels;
		var reelCount = fullReels.Count;

		// Only symbols with a tall symbol attached count. Mid7 or Low2 sets the mermaid source and
		// Mid6 or Low1 the dolphin source, and a later match replaces an earlier one. Every tall
		// symbol's skin is collected, whatever its value.
		for (var i = 0; i < reelCount; i++)
		{
			var reelResult = ReelManagerView.instance.GetSymbols(fullReels[i], false);
			var reelSymbolCount = reelResult.Length;

			for (var j = 0; j < reelSymbolCount; j++)
			{
				var symbol = reelResult[j] as ReelSymbol2D;

				var tallSymbol = symbol._AttachedTallSymbol;
				if (tallSymbol != null)
				{
					if (symbol._SymbolValue == SymbolValue.Mid7 || symbol._SymbolValue == SymbolValue.Low2)
						mermaidSymbol = symbol;
					else if (symbol._SymbolValue == SymbolValue.Mid6 || symbol._SymbolValue == SymbolValue.Low1)
						dolphinSymbol = symbol;

					tallSymbolsAnimationSkin.Add(symbol._symbolAnimation.GetComponent<CustomSymbolAnimationSkin>());
				}
			}
		}

		yield return new WaitForSeconds(1f);

		var tallSymbolsAnimationSkinCount = tallSymbolsAnimationSkin.Count;
		for (int j = 0; j < tallSymbolsAnimationSkinCount; j++)
		{
			tallSymbolsAnimationSkin[j].ApplySkin(_tallAnimationSkinP2Name);
		}

		// Both effects start at their source symbols and tween to _bubbleVFXDestination over
		// _bubbleVFXLerpTime. The wait below has the same length, so they are destroyed on
		// arrival.
		var mermaidBubbleVFX = Instantiate(_bubbleVFXMermaid, mermaidSymbol.GetPosition(), Quaternion.identity);
		var dolphinVFX = Instantiate(_bubbleVFXDolphin, dolphinSymbol.GetPosition(), Quaternion.identity);

		if (FCSoundClip.IsValid(_wildSplashTriggerSFX))
			AudioPlayer.instance.PlaySoundEffect(_wildSplashTriggerSFX);
		mermaidBubbleVFX.transform.DOMove(_bubbleVFXDestination, _bubbleVFXLerpTime);
		dolphinVFX.transform.DOMove(_bubbleVFXDestination, _bubbleVFXLerpTime);

		yield return new WaitForSeconds(_bubbleVFXLerpTime);

		Destroy(mermaidBubbleVFX);
		Destroy(dolphinVFX);


		// The splash appears where the two bubbles met; the P2 skins switch back to default one
		// second later.
		var wildSplash = Instantiate(_wildSplashPrefab, _bubbleVFXDestination, Quaternion.identity);

		yield return new WaitForSeconds(1f);

		for (int j = 0; j < tallSymbolsAnimationSkinCount; j++)
		{
			tallSymbolsAnimationSkin[j].ApplySkin(_tallAnimationSkinDefaultName);
		}

		// Waits frame by frame until the splash object is destroyed, which the prefab must do
		// itself for the sequence to go on.
		while (wildSplash != null)
		{
			yield return null;
		}

		// The border bubbles run only while the wild reveal plays.
		MermaidRichesBorder.EmitBubbles(true);
		yield return StartCoroutine(PlayWildRevealAnimation());
		MermaidRichesBorder.EmitBubbles(false);

		ReplaceWildAnims();
	}

	private IEnumerator PlayWildRevealAnimation()
    {
		if (FCSoundClip.IsValid(_wildBubbleSFX))
			AudioPlayer.instance.PlaySoundEffect(_wildBubbleSFX);

		// Every cell with a non-null entry in _changedSymbols gets a wild, and the list is
		// shuffled so the reveal order changes each time.
		var wildPositions = new List<SymbolPosition>();
		int wildNumber = 0;
		for (var l = 0; l < _slotMachine._model._reelsConfig._NumReels; l++)
		{
			for (var m = 0; m < _slotMachine._model._reelsConfig._Reels[l]._NumSymbolsVisible; m++)
			{
				var changedSymbol = _mechanics._changedSymbols[l][m];
				if (changedSymbol != null)
				{
					wildPositions.Add(new SymbolPosition(l, m));
					wildNumber++;
				}
			}
		}

		HelperMethods.Shuffle(wildPositions);
		for (var i = 0; i < wildPositions.Count; ++i)
		{
			// Before a user click, each wild holds the next one back by _consequentWildsDelay;
			// after a click, the remaining wilds all start in the same frame.
			yield return StartCoroutine(CreateSymbolAnimAt(wildPositions[i]._reel, wildPositions[i]._position, !_userClicked, i));
		}

		// With the defaults (lerp 1, delay 0.5) this waits 1.5 s. The last wild has already used
		// 0.5 s of its move, so the wait ends one second after its bubble lands.
		yield return new WaitForSeconds(_wildBubbleLerpTime - _consequentWildsDelay + 1f);
    }

	private IEnumerator CreateSymbolAnimAt(int reelId, int index, bool blocking, int number)
	{
		StartCoroutine(CreateSymbolAnim(reelId, index));
		if (blocking)
		{
			yield return new WaitForSeconds(_consequentWildsDelay);
		}
	}

	/// <summary>
	/// The wild starts _wildOffsetY above the cell in local space and moves linearly onto the
	/// symbol. It then plays the "in" animation, schedules the pop sound, and after 2 s switches to
	/// the looping animation.
	/// </summary>
	private IEnumerator CreateSymbolAnim(int reelId, int index)
	{
		var symbol = ReelManagerView.instance.GetSymbols(reelId, false)[index];
		var wild = FCUtils.InstantiateAsChild(_wild, symbol.transform, true);
		var wildSkelAnimation = wild.GetComponent<SkeletonAnimation>();

		wild.localPosition = new Vector3(0f, _wildOffsetY, 0f);
		// Recorded so that ClearWildSymbols can destroy it once the real sprite replaces it, or on
		// the next spin.
		_wildInstances.Add(wild);

		wild.DOMove(symbol.transform.position, _wildBubbleLerpTime).SetEase(Ease.Linear);
		yield return new WaitForSeconds(_wildBubbleLerpTime);
		wildSkelAnimation.state.SetAnimation(0, _wildBubbleIn, false);
		StartCoroutine(PlaySFXAfterDelay(_wildBubblePopSFX, _wildBubblePopSFXDelay));

		yield return new WaitForSeconds(2f);
		wildSkelAnimation.state.SetAnimation(0, _wildBubbleLoop, true);
	}

	/// <summary>
	/// Gives each changed cell the sprite of _wildReplacementAnim and copies the cell's tall-symbol
	/// height and positions onto it so that tall layouts keep their shape. Each cell goes onto
	/// "ReelsOverlay" and is recorded for restoring at the next spin start. The bubble objects are
	/// then destroyed because the cells now show the wild.
	/// </summary>
	private void ReplaceWildAnims()
	{
		for (var l = 0; l < _slotMachine._model._reelsConfig._NumReels; l++)
		{
			var reelResult = ReelManagerView.instance.GetSymbols(l, false);
			for (var j = 0; j < reelResult.Length; j++)
			{
				var symbol = reelResult[j];
				var changedSymbol = _mechanics._changedSymbols[l][j];
				if (changedSymbol != null)
				{
					symbol.ClearData();
					var spriteData = _slotMachine._model._symbolCollectionManagerModel.GetSpriteIdForSymbolId(_wildReplacementAnim);
					spriteData.SetTallSymbolData(symbol._TallSymbolHeight, symbol._TallPos, symbol._TallPosX);
					symbol.SetSpriteData(spriteData, false);
					HelperMethods.ChangeLayersRecursively(symbol._SymbolRoot, "ReelsOverlay");
					_changedLayers.Add(symbol._SymbolRoot);
				}
			}
		}

		ClearWildSymbols();
	}

	private IEnumerator PlaySFXAfterDelay(FCSoundClip clip, float delay)
	{
		yield return new WaitForSeconds(delay);
		// An invalid clip is skipped silently after the delay.
		if (FCSoundClip.IsValid(clip))
			AudioPlayer.instance.PlaySoundEffect(clip);
	}

	private List<Transform> _wildInstances = new List<Transform>();

	private void ClearWildSymbols()
	{
		foreach (var wild in _wildInstances)
		{
			if (wild != null)
				Destroy(wild.gameObject);
		}

		_wildInstances.Clear();
	}


	private void ClearChangedLayers()
	{
		foreach (var transform in _changedLayers)
		{
			if (transform != null)
			{
				HelperMethods.ChangeLayersRecursively(transform, "Symbols");
			}
		}

		_changedLayers.Clear();
	}

	private bool _waitingForInput;
	private bool _userClicked;
	/// <summary>
	/// A click counts only while _waitingForInput is set; once counted, it makes the remaining wild
	/// reveals non-blocking.
	/// </summary>
	public void OnUserClick()
	{
		if (_waitingForInput)
			_userClicked = true;
	}
}
