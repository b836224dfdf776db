/*
 * Plays the reveal animations chosen by HospitalWildReveal, with ShouldRun and RunView preferring
 * the collection reveal over the credit reveal. Overlays are spawned as children of the matching
 * reel symbols and kept in _anims, which OnResetForSpin destroys before the next spin. The credit
 * reveal opens symbols one by one, then sends each credit prize along a curved trail into the
 * last-win display. The collection reveal sends trails to the collection progress bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class HospitalWildRevealView : CustomMechanicsView
{
    private HospitalWildReveal _mechanic;
    private SlotMachine _sm;

    public GameObject _creditRevealAnim;
    public GameObject _scatterRevealAnim;
    public GameObject _collectionRevealAnim;
	public GameObject _creditCollectVfx;
    public GameObject _collectionTrailVfx;
    public GameObject _trailStartVfx;

    /// <summary>
    /// One range per reel, indexed by reel id, giving the curve strength of each credit trail.
    /// </summary>
    public FloatRange[] _trailPowerRange;

	public FCSoundClip _coinDoorAnimationSoundClip;
	public FCSoundClip _scatterDoorAnimationSoundClip;
	public FCSoundClip _heartDoorAnimationSoundClip;

	public FCSoundClip _creditTrailStartSound;
	public FCSoundClip _coinCollectSound;

	private float _reelSoundVolume;

    public float _startDelay = .25f;
    public float _revealDelay = 2f;
    public float _coinToBarTime = .5f;
    public Color _highlightColor = Color.red;

    /// <summary>
    /// Overlays for the current spin in spawn order; CreditsReveal relies on this order matching
    /// its symbol list.
    /// </summary>
    private List<GameObject> _anims = new List<GameObject>();

    protected override void Init()
    {
        base.Init();

        _mechanic = SlotMachine.instance._model.GetCustomMechanics<HospitalWildReveal>();
        _sm = SlotMachine.instance;
        _sm.OnResetForSpin += OnResetForSpin;
		_reelSoundVolume = GameSettings.instance._soundSettings._reelStopVolume;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        _sm.OnResetForSpin -= OnResetForSpin;
    }

    public override bool ShouldRun()
    {
        return _mechanic._doCollectionReveal || _mechanic._doCreditReveal;
    }

    void OnResetForSpin()
    {
        for (int i = 0; i < _anims.Count; ++i)
        {
            Destroy(_anims[i]);
        }
        _anims.Clear();
    }

    public override IEnumerator RunView()
    {
        if (ShouldRun())
        {
            if (_mechanic._doCollectionReveal)
            {
                yield return CollectionReveal();
            }
            else if (_mechanic._doCreditReveal)
            {
                yield return CreditsReveal();
            }
        }
    }

    void TrailToCoinBox(double prizeAmount, Vector3 startPos, int reelId, int s)
    {
        if (_trailStartVfx != null)
        {
            var burst = Instantiate(_trailStartVfx);
            burst.transform.position = startPos;
        }

        // The trail launches _coinToBarTime after the burst and takes the same time again to reach
        // the win display, where the prize is credited on arrival.
        HelperMethods.CallAfterDelay(() =>
        {
            var trail = Instantiate(_creditCollectVfx);
            trail.transform.position = startPos;

			AudioPlayer.instance.PlaySoundEffect(_creditTrailStartSound);
			
			float ang = UnityEngine.Random.Range(_trailPowerRange[reelId]._min,_trailPowerRange[reelId]._max);
            HelperMethods.DOCurvedMove2D(trail.transform, SlotMachine.instance._uiManagerSlotMachine._xPaysY.transform.position, ang, _coinToBarTime).OnComplete(() =>
            {
                CreditBalance.instanceLastWin.AddCredits(prizeAmount, true);
				AudioPlayer.instance.PlaySoundEffect(_coinCollectSound);
				Destroy(trail.gameObject, 1);
            });
        }, _coinToBarTime);

    }

    void DestroyAnimations()
    {
        for (int j = 0; j < _anims.Count; ++j)
        {
            // Fades the overlays rather than destroying them; destruction waits for
            // OnResetForSpin.
            _anims[j].GetComponent<RevealOverlayAnimation>().FadeAnimation();
        }
    }

    IEnumerator CollectionReveal()
    {
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            if (_mechanic._collectionPositions.Contains(symbol._VisibleSymbolPosition))
            {
                var symbolTransform = symbol.transform;
                var anim = FCUtils.InstantiateAsChild(_collectionRevealAnim.transform, symbolTransform);
                _anims.Add(anim.gameObject);

                var pos = anim.localPosition;
                // A z of -50 keeps the overlay in front of the symbol.
                pos.z = -50;
                anim.localPosition = pos;
            }
        });
		
		if(FCSoundClip.IsValid(_heartDoorAnimationSoundClip))
		{
			AudioPlayer.instance.PlaySoundEffect(_heartDoorAnimationSoundClip);
		}

        // Lets the door animation play before any trail leaves.
        yield return new WaitForSeconds(3);

        if (_collectionTrailVfx != null)
        {
            for (int i = 0; i < _anims.Count; ++i)
            {
                var trail = Instantiate(_collectionTrailVfx);
                trail.transform.position = _anims[i].transform.position;
                // Each trail updates the progress bar when it arrives, so the bar steps once per
                // collected symbol; without the trail effect it is updated a single time.
                HelperMethods.DOCurvedMove2D(trail.transform, CollectionBonusProgressBarView._instance._progressBar._track.transform.position, 0f, .8f).OnComplete(() =>
                {
                    Destroy(trail.gameObject, 1);
                    CollectionBonusProgressBarView._instance.CollectSymbolAndUpdateProgressBar();
                });
            }
        }
        else
        {
            CollectionBonusProgressBarView._instance.CollectSymbolAndUpdateProgressBar();
        }

        DestroyAnimations();

        yield return new WaitForSeconds(1);
    }

    IEnumerator CreditsReveal()
    {
        var scatterPositions = _mechanic._scatterPositions;
        var creditPositions = _mechanic._creditPositions;
        var isScatter = new List<bool>();
        var symbols = new List<ReelSymbol>();
        // Both lists are filled in reel traversal order, and isScatter[i] describes symbols[i].
        ReelManagerView.instance.ForEachSymbol((symbol, reelId, s) =>
        {
            if (scatterPositions.Contains(symbol._VisibleSymbolPosition))
            {
                symbols.Add(symbol);
                isScatter.Add(true);
            }
            else if (creditPositions.Contains(symbol._VisibleSymbolPosition))
            {
                isScatter.Add(false);
                symbols.Add(symbol);
            }
        });

        for (int i = 0; i < symbols.Count; ++i)
        {
            var symbol = symbols[i];
            var symbolTransform = symbol.transform;
            // Spawning a credit overlay runs its HospitalWildRevealCreditText, which takes the
            // next prize amount.
            var anim = FCUtils.InstantiateAsChild(isScatter[i] ? _scatterRevealAnim.transform : _creditRevealAnim.transform, symbolTransform);

            var pos = anim.localPosition;
            pos.z = -50;
            anim.localPosition = pos;
            _anims.Add(anim.gameObject);

            if (_mechanic.ScatterTriggered)
            {
                // On a scatter trigger the symbol's own animation is suppressed.
                symbol.SetIgnoreAnimation(true);
            }

            if (FCSoundClip.IsValid(isScatter[i] ? _scatterDoorAnimationSoundClip : _coinDoorAnimationSoundClip))
            {
				AudioPlayer.instance.PlaySoundEffect(isScatter[i] ? _scatterDoorAnimationSoundClip : _coinDoorAnimationSoundClip);
			}

			// Symbols open one at a time, _revealDelay apart, and each is then framed with a
			// highlight win box.
			yield return new WaitForSeconds(_revealDelay);

            var winBox = Instantiate(GameSettings.instance._footprint.fxPaylineWinBox, anim.transform);
            winBox.transform.localPosition = new Vector3(0, 0, -150);
            HelperMethods.ChangeLayersRecursively(winBox.transform, "ReelsOverlay");
            winBox.SetFrameSize(SlotMachine.instance._themeConfig._SymbolSize);
            winBox.SetFrameColor(_highlightColor);
        }

        // The last-win display is reset so the trails count up only the credit prizes.
        InformationMessages.instance.ForceLastWinCountUp(false);
        CreditBalance.instanceLastWin.Reset();
        _sm._uiManagerSlotMachine.SetInformationMessagesAlpha(1);

        for (int i = 0; i < symbols.Count; ++i)
        {
            var symbol = symbols[i];

            if (!isScatter[i])
            {
                // _anims[i] pairs with symbols[i] only if _anims was empty when this reveal began,
                // which OnResetForSpin ensures.
                var prize = _anims[i].GetComponent<HospitalWildRevealCreditText>().GetPrizeAmount();
                TrailToCoinBox(prize, symbol.GetPosition(), symbol._ReelId, symbol._VisibleSymbolPosition._position);
                yield return new WaitForSeconds(1);
            }
        }

        yield return new WaitForSeconds(1);

        // When scatters trigger free spins, the overlays stay visible.
        if (!_mechanic.ScatterTriggered)
        {
            DestroyAnimations();
            yield return new WaitForSeconds(2);
        }
    }

}
