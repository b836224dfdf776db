using System;
using UnityEngine;

/// <summary>
/// The end of the pinball game: coins won and the free spins earned; closing hands over to the
/// game to finish.
/// </summary>
public class PinballResultsUI : MonoBehaviour
{
	public TextBoxProxy _coinsText;
	public TextBoxProxy _freeSpinsText;

	private Action _onClose;
	private bool _closed;

	public void Show(PinballGame game, int totalFreeSpins, Action onClose)
	{
		_onClose = onClose;
		_closed = false;
		gameObject.SetActive(true);
		TextBoxProxy.SafeSetText(_coinsText, ((double)game.result._coins).ToString("N0"));
		TextBoxProxy.SafeSetText(_freeSpinsText, totalFreeSpins.ToString("N0"));
	}

	public void Close()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;
		gameObject.SetActive(false);
		if (_onClose != null)
		{
			_onClose();
		}
	}
}
