/*
 * Shows the free-spin banner whose count matches the current spin result. ShowCor first runs
 * PlaySymbolsAnimations, which picks the matching Entry, spawns its animation on a Hi_Scatter
 * symbol and prepares the spins label. Then it turns on the background and only the matching
 * banner root. A retrigger (more free spins won) swaps label, skin and hide animation, and hides
 * by itself after a delay instead of enabling the screen button. Hide plays the entry's hide
 * animation and clears _shown once it has run.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StaticFreeSpinStartScreenFairyGrove : StaticFeatureStartScreen
{
	/// <summary>
	/// One banner per free-spin count; _freeSpins is matched against the spin result, and the
	/// retrigger fields are used only when _retrigger is set.
	/// </summary>
	[System.Serializable]
	public class Entry
	{
		public int _freeSpins;

		public Transform _root;

		public Transform _animationPrefab;

		public Transform _spinsLabel;

		public Transform _spinsLabelRetrigger;

		public string _retriggerSkin;

		public string _hideAnimName;

		public string _retriggerHideAnimName;

		public float _showAnimTime;

		public float _hideAnimTime;
	}

	public List<Entry> _banners = new List<Entry>();

	public Transform _background;

	public Transform _startVFX;

	public float _startDelay = 0.5f;

	public bool _textIsSpine;

	public CanvasGroup _button;

	public Button _screenButton;

	public float _retriggerHideDelay = 1f;

	private SlotMachine _sm;

	/// <summary>
	/// Only set in the non-Spine path, from the spawned animation's "spins-count" child.
	/// </summary>
	private Transform _spinsCount;

	/// <summary>
	/// Set by PlaySymbolsAnimations and read later by Hide for its animation names and timing.
	/// </summary>
	private Entry _currentBanner;

	private Transform _animRoot;

	/// <summary>
	/// Only assigned in the Spine-text path; Hide uses it to choose between playing a hide
	/// animation and closing at once.
	/// </summary>
	private SkeletonAnimation _anim;

	private bool _retrigger;

	public override void Show(bool autoDestroy = false)
	{
		_sm = SlotMachine.instance;
		_shown = true;
		// Show only ever sets this to true; it changes labels, skin and closing behaviour for the
		// rest of the screen's life.
		if (_sm.WonMoreFreeSpins(null))
		{
			_retrigger = true;
		}
		// Reparents onto the reels holder and resets the local transform so the screen sits
		// exactly over the reels.
		base.transform.parent = SlotMachine.instance._reelsHolder;
		base.transform.localPosition = Vector3.zero;
		base.transform.localScale = Vector3.one;
		base.transform.localRotation = Quaternion.identity;
		// Stays off until PlaySymbolsAnimations enables it, unless this is a retrigger.
		_screenButton.interactable = false;
		StartCoroutine(ShowCor());
	}

	public IEnumerator ShowCor()
	{
		SpinResultSummary spinResult = _sm._model._currentSpinResultSummary;
		// In the non-Spine path this returns only after _animRoot is destroyed, which Hide does.
		yield return StartCoroutine(PlaySymbolsAnimations(spinResult._freeSpins));
		yield return new WaitForSeconds(_startDelay);
		FCUtils.SafeSetStatus(_background, status: true);
		foreach (Entry banner in _banners)
		{
			if (banner._freeSpins == spinResult._freeSpins)
			{
				FCUtils.SafeSetStatus(banner._root, status: true);
				// The spins-count sprite taken from the animation is moved into the banner and
				// slides to the static label's position over 0.7s. The static label is hidden.
				if (_spinsCount != null)
				{
					_spinsCount.parent = banner._root;
					banner._spinsLabel.gameObject.SetActive(value: false);
					_spinsCount.DOLocalMove(banner._spinsLabel.localPosition, 0.7f);
				}
			}
			else
			{
				FCUtils.SafeSetStatus(banner._root, status: false);
			}
		}
		// Retriggers close themselves after _retriggerHideDelay instead of waiting for the button.
		if (_retrigger)
		{
			yield return new WaitForSeconds(_retriggerHideDelay);
			Hide();
		}
		FCUtils.SafeSetStatus(_startVFX, status: true);
	}

	public override void Hide()
	{
		_screenButton.interactable = false;
		if (_animRoot != null)
		{
			UnityEngine.Object.Destroy(_animRoot.gameObject);
		}
		if (_anim != null)
		{
			// Plays once on track 0; _shown is cleared only after _hideAnimTime seconds, so the
			// screen still reports as shown while it animates out.
			string animationName = (_retrigger ? _currentBanner._retriggerHideAnimName : _currentBanner._hideAnimName);
			_anim.state.SetAnimation(0, animationName, loop: false);
			_button.DOFade(0f, 0.3f);
			HelperMethods.CallAfterDelay(delegate
			{
				_shown = false;
			}, _currentBanner._hideAnimTime, useUnscaledTime: false);
		}
		else
		{
			_shown = false;
		}
	}

	public void Advance()
	{
	}

	private IEnumerator PlaySymbolsAnimations(int numFS)
	{
		Transform animPrefab = null;
		// The first entry whose count matches wins; it supplies the prefab and becomes
		// _currentBanner.
		foreach (Entry banner in _banners)
		{
			if (banner._freeSpins == numFS)
			{
				animPrefab = banner._animationPrefab;
				_currentBanner = banner;
				break;
			}
		}
		// Scans reels left to right and each reel from its last symbol backwards, stopping at the
		// first Hi_Scatter found.
		ReelSymbol symbolPosition = null;
		int n = ReelManagerView.instance._NumReels;
		for (int i = 0; i < n; i++)
		{
			bool found = false;
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(i);
			for (int k = symbols.Length - 1; k >= 0; k--)
			{
				ReelSymbol2D reelSymbol2D = symbols[k] as ReelSymbol2D;
				if (reelSymbol2D._SymbolValue == SymbolValue.Hi_Scatter)
				{
					symbolPosition = reelSymbol2D;
					found = true;
					break;
				}
			}
			if (found)
			{
				break;
			}
		}
		_animRoot = FCUtils.InstantiateAsChild(animPrefab, symbolPosition.transform);
		if (_textIsSpine)
		{
			Transform label = (_retrigger ? _currentBanner._spinsLabelRetrigger : _currentBanner._spinsLabel);
			label.gameObject.SetActive(value: true);
			SkeletonAnimation bgAnim = _animRoot.GetComponentInChildren<SkeletonAnimation>();
			if (_retrigger)
			{
				bgAnim.skeleton.SetSkin(_currentBanner._retriggerSkin);
			}
			FCSymbolMask bgMask = bgAnim.maskProvider;
			if (bgMask != null)
			{
				// Mask id comes from the scatter's reel. The second id repeats it when masks
				// overlap, otherwise it is 255.
				bool overlappingMasks = SlotMachine.instance._themeConfig._overlappingMasks;
				int maskIdForReel = FCSymbolMask.GetMaskIdForReel(symbolPosition._ReelId, overlappingMasks);
				bgMask.SetUniqueId(maskIdForReel, overlappingMasks ? maskIdForReel : 255);
			}
			// The label starts on the background animation and, after _showAnimTime, slides back
			// to its local origin over 0.7s.
			label.position = bgAnim.transform.position;
			_anim = label.GetComponentInChildren<SkeletonAnimation>();
			yield return new WaitForSeconds(_currentBanner._showAnimTime);
			label.DOLocalMove(Vector3.zero, 0.7f);
			// Only a first award becomes tappable and fades the button in; a retrigger is closed
			// by ShowCor's timer.
			if (!_retrigger)
			{
				_screenButton.interactable = true;
				_button.DOFade(1f, 0.3f);
			}
			yield break;
		}
		yield return new WaitForSeconds(2.5f);
		_screenButton.interactable = true;
		// Non-Spine path: the "spins-count" child moves to the svUI layer and under this screen at
		// sorting order 4. This lets it outlive _animRoot and lets ShowCor move it into the
		// banner.
		Transform transform = HelperMethods.FindDeepChild(_animRoot, "spins-count");
		if (transform != null)
		{
			_spinsCount = transform;
			HelperMethods.ChangeLayer(transform.gameObject, "svUI");
			transform.parent = base.transform;
			transform.GetComponent<SpriteRenderer>().sortingOrder = 4;
		}
		while (_animRoot != null)
		{
			yield return null;
		}
	}
}
