/*
 * Shows one credit prize on a reveal overlay: on Start it takes the mechanic's next prize amount,
 * writes it in short number notation, and keeps the value for the view's collect trail.
 */
using UnityEngine;

public class HospitalWildRevealCreditText : MonoBehaviour
{
    private HospitalWildReveal _mechanic;

    public TextBoxProxy _textBox;

    private double _prizeAmount;

	private bool _initialized;

	void Start()
	{
		_mechanic = SlotMachine.instance._model.GetCustomMechanics<HospitalWildReveal>();

		if(!_initialized)
		{
			SetCreditText();
		_initialized = true;
		}
	}

	private void OnDestroy()
	{
		SlotMachine.instance.OnReelsStopped -= SetCreditText;
	}

	private void SetCreditText()
	{
        var amount = _mechanic.GetNextPrizeAmount();
        _prizeAmount = amount;
        string str = HelperMethods.ConvertToShortNumberNotation3(amount, false);
		_textBox.text = str;
	}

    public double GetPrizeAmount()
    {
        return _prizeAmount;
    }
}
