/*
 * Compares the model's lock flags with the ones it saw on the previous call to find the reels that
 * became locked on this stop. On each stop OnReelsStopBlocking must run before ShowBannerBlocking.
 * It fills _newlyLocked, plays the flights and the lock sound, then updates the reel lock visuals;
 * the banner step only reads that list.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shows reels getting locked by symbols: when the model locks a reel, a copy of _flyingObject
/// flies from every _triggerSymbol on the board to it (MaracasFly part), then a banner shows
/// (Banner part).
/// </summary>
public class CustomSymbolsLockingReelsView : MonoBehaviour
{
	public SymbolValue _triggerSymbol = SymbolValue.Hi_Special1;
	public GameObject _flyingObject;
	public float _flyTime = 0.6f;
	public GameObject _banner;
	public float _bannerTime = 2f;
	public FCSoundClip _lockSound;

	/// <summary>
	/// Lock flags from the previous call, one per reel; the array starts empty.
	/// </summary>
	private bool[] _lastLocked = new bool[0];
	private List<int> _newlyLocked = new List<int>();

	private void FindNewlyLocked()
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		// When the reel count changes, the memory restarts as all false, so every reel that is
		// locked now counts as newly locked.
		if (_lastLocked.Length != scmm._lockedReels.Length)
		{
			_lastLocked = new bool[scmm._lockedReels.Length];
		}
		_newlyLocked.Clear();
		// For example, last [false, true, false] and now [true, true, false] give [0].
		for (int reel = 0; reel < scmm._lockedReels.Length; reel++)
		{
			if (scmm._lockedReels[reel] && !_lastLocked[reel])
			{
				_newlyLocked.Add(reel);
			}
			_lastLocked[reel] = scmm._lockedReels[reel];
		}
	}

	public IEnumerator OnReelsStopBlocking()
	{
		FindNewlyLocked();
		if (_newlyLocked.Count == 0)
		{
			yield break;
		}

		List<SymbolPosition> sources = SlotMachineSpinResolverModel.GetSymbolPositions(_triggerSymbol, SlotMachine.instance._model._symbolCollectionManagerModel._finalBoard);
		for (int i = 0; i < _newlyLocked.Count; i++)
		{
			Vector3 target = ReelManagerView.instance.GetReelPosition(_newlyLocked[i]);
			// One flight runs per trigger symbol per newly locked reel, so two symbols and one
			// reel give two copies. With no _flyingObject nothing flies, but the sound, the wait
			// and the lock update still happen.
			for (int s = 0; s < sources.Count && _flyingObject != null; s++)
			{
				GameObject flying = Instantiate(_flyingObject, ReelManagerView.instance.GetVisibleSymbol(sources[s]).GetPosition(), Quaternion.identity);
				// flying is declared inside the loop, so each OnComplete destroys its own copy.
				flying.transform.DOMove(target, _flyTime).OnComplete(() => Destroy(flying));
			}
		}
		if (FCSoundClip.IsValid(_lockSound))
		{
			AudioPlayer.instance.PlaySoundEffect(_lockSound);
		}
		yield return new WaitForSeconds(_flyTime);
		// The lock visuals update only after the flights have had _flyTime to land.
		ReelManagerView.instance.UpdateReelLocks();
	}

	public IEnumerator ShowBannerBlocking()
	{
		if (_newlyLocked.Count == 0 || _banner == null)
		{
			yield break;
		}
		_banner.SetActive(true);
		yield return new WaitForSeconds(_bannerTime);
		_banner.SetActive(false);
	}
}
