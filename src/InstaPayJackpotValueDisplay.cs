using UnityEngine;

/// <summary>
/// Display jackpot value based on bet size.
/// </summary>
public class InstaPayJackpotValueDisplay : MonoBehaviour
{
	public TextBoxProxy _textBox;

	public CustomInstaPayRespins.InstaPayJackpotTypes _jackpotType;

	private double _prizeBase = 0;	// Multiply this by the current bet amount to get the payout

	private void Awake()
	{
		CustomInstaPayRespins mechanic = SlotMachine.instance._model.GetCustomMechanics<CustomInstaPayRespins>();
		_prizeBase = mechanic.GetJackpotSymbolValue(_jackpotType);

		if (_prizeBase == 0)
		{
			FC.Debug.LogError("InstaPayJackpotValueDisplay.Awake: No prize base for jackpot type: "+_jackpotType);
		}

		SlotMachine.instance.OnBetAmountChange += UpdateJackpotAmount;
		// Run once on wake so the label is correct before the first bet change arrives.
		UpdateJackpotAmount(SlotMachine.instance._model._currentBetAmount);
	}

	private void OnDestroy()
	{
		SlotMachine.instance.OnBetAmountChange -= UpdateJackpotAmount;
	}

	/// <summary>
	/// Text is bet times prize base, e.g. a bet of 500 with a base of 20 shows "10,000".
	/// </summary>
	private void UpdateJackpotAmount(double betAmount)
	{
		_textBox.text = (betAmount * _prizeBase).ToString("N0");
	}

}
