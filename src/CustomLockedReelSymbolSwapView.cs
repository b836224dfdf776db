/*
 * ShouldRunView and OnReelsStopBlocking walk the same cells: locked reels only, and each reel's
 * visible symbols by row. ShouldRunView is therefore true exactly when the coroutine would swap at
 * least one symbol. Both read the lock state from the model's symbol collection manager and the
 * symbols from ReelManagerView.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// On reels the model keeps locked, every visible _swapSymbol turns into _replacementSymbol after
/// the reels stop, one cell after another.
/// </summary>
public class CustomLockedReelSymbolSwapView : MonoBehaviour
{
	public SymbolValue _swapSymbol = SymbolValue.Hi_Special1;
	public SymbolValue _replacementSymbol = SymbolValue.Hi_Wild;
	public GameObject _swapVfx;
	public FCSoundClip _swapSound;
	public float _delayBetweenSwaps = 0.2f;

	public bool ShouldRunView()
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++)
		{
			if (!scmm.IsReelLocked(reel))
			{
				continue;
			}
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reel);
			for (int row = 0; row < symbols.Length; row++)
			{
				if (symbols[row]._SymbolValue == _swapSymbol)
				{
					return true;
				}
			}
		}
		return false;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
		for (int reel = 0; reel < ReelManagerView.instance._NumReels; reel++)
		{
			if (!scmm.IsReelLocked(reel))
			{
				continue;
			}
			ReelSymbol[] symbols = ReelManagerView.instance.GetSymbols(reel);
			for (int row = 0; row < symbols.Length; row++)
			{
				if (symbols[row]._SymbolValue != _swapSymbol)
				{
					continue;
				}
				if (_swapVfx != null)
				{
					// The effect copy is destroyed two seconds after it spawns, whatever
					// _delayBetweenSwaps is.
					Destroy(Instantiate(_swapVfx, symbols[row].GetPosition(), Quaternion.identity), 2f);
				}
				if (FCSoundClip.IsValid(_swapSound))
				{
					AudioPlayer.instance.PlaySoundEffect(_swapSound);
				}
				symbols[row].ClearData();
				// Only the view's symbol changes here; the model is only read, for the lock flags
				// and the replacement's sprite id.
				symbols[row].SetSpriteData(scmm.GetSpriteIdForSymbolId(_replacementSymbol), false);
				// The wait follows every swap, the last one included, so three swaps at 0.2 s take
				// 0.6 s.
				yield return new WaitForSeconds(_delayBetweenSwaps);
			}
		}
	}
}
