using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pinball controls and counters: flipper buttons or the plunger button with its power bar
/// (by mode), the coins won, the free spins and the multiplier. Buttons report being held
/// through the status flags.
/// </summary>
public class PinballUI : MonoBehaviour
{
	public enum Mode
	{
		Plunger,
		Flipper,
	}

	public CreditBalance _creditBalance;
	public GameObject _flipperControls;
	public GameObject _plungerControls;
	public Image _powerBar;
	public TextBoxProxy _freeSpinsText;
	public TextBoxProxy _multiplierText;

	public bool _leftStatus { get; private set; }
	public bool _rightStatus { get; private set; }
	public bool _plungerButtonStatus { get; private set; }

	private Mode _mode = Mode.Plunger;

	public void SetMode(Mode mode)
	{
		_mode = mode;
		if (_flipperControls != null)
		{
			_flipperControls.SetActive(mode == Mode.Flipper);
		}
		if (_plungerControls != null)
		{
			_plungerControls.SetActive(mode == Mode.Plunger);
		}
		if (mode == Mode.Flipper)
		{
			_plungerButtonStatus = false;
		}
		else
		{
			_leftStatus = false;
			_rightStatus = false;
		}
	}

	public void SetPower(float normalized)
	{
		if (_powerBar != null)
		{
			_powerBar.fillAmount = Mathf.Clamp01(normalized);
		}
	}

	public void SetFreeSpins(double freeSpins)
	{
		TextBoxProxy.SafeSetText(_freeSpinsText, freeSpins.ToString("N0"));
	}

	public void SetMulitplier(double multiplier)
	{
		TextBoxProxy.SafeSetText(_multiplierText, "x" + multiplier.ToString("0.##"));
	}

	public void SetLeftPressed(bool pressed)
	{
		_leftStatus = pressed && _mode == Mode.Flipper;
	}

	public void SetRightPressed(bool pressed)
	{
		_rightStatus = pressed && _mode == Mode.Flipper;
	}

	public void SetPlungerPressed(bool pressed)
	{
		_plungerButtonStatus = pressed && _mode == Mode.Plunger;
	}
}
