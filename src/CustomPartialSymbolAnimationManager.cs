using System.Collections;
using UnityEngine;

/// <summary>
/// After the reels stop, plays the animation of every visible symbol listed in _symbols (whether
/// or not it won) and holds the flow for _animationTime.
/// </summary>
public class CustomPartialSymbolAnimationManager : MonoBehaviour
{
	public SymbolValue[] _symbols = new SymbolValue[0];
	public float _animationTime = 1f;

	public bool ShouldRunView()
	{
		bool found = false;
		ReelManagerView.instance.ForEachSymbol(symbol =>
		{
			found |= System.Array.IndexOf(_symbols, symbol._SymbolValue) >= 0;
		});
		return found;
	}

	public IEnumerator OnReelsStopBlocking()
	{
		PaylineController.PaylineAnimationState state = new PaylineController.PaylineAnimationState();
		ReelManagerView.instance.ForEachSymbol(symbol =>
		{
			if (System.Array.IndexOf(_symbols, symbol._SymbolValue) >= 0)
			{
				symbol.PlaySymbolAnim(null, state);
			}
		});
		yield return new WaitForSeconds(_animationTime);
	}
}
