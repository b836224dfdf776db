using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// this script is to used to manage the respin assist bet. Spins performed when
/// using the respin assist bet do not increase the player's level.
/// It is possible that one stolen wild can lock two different respins.
/// So if the player wants to guarantee max coin prizes they will
/// want to play the bet just before the respin assist bet.
/// Future changes to code may be required if that bet starts decreasing progress
/// towards jackpots like spins during the assist bet to increase progress towards
/// reaching a new level.
/// </summary>
public class RespinAssistBetChanger : MonoBehaviour
{
	public bool							_assistButton;
	public TextBoxProxy					_text;
	public Button						_button;
	public float						_newButtonWidth;
	private CustomInstaPayRespins		_mechanic;

	void Awake()
	{
		_mechanic = SlotMachine.instance._model.GetCustomMechanics<CustomInstaPayRespins>();
		if(_mechanic == null)
			FC.Debug.LogError("RespinAssistBetChanger.Awake: Missing CustomInstaPayRespins mechanic.");
		if(_assistButton == true)
		{
			// If the threshold amount is not itself a bet the player has unlocked, the returned
			// index maps to some other amount, so the button is disabled and widened to fit the
			// longer text.
			int newBetIndex = SlotMachine.instance._model.GetBetIndexForAmount(_mechanic._respinAssistBetThreshold);
			if(SlotMachine.instance._model.GetBetAmountForIndex(newBetIndex) != _mechanic._respinAssistBetThreshold)
			{
				_button.interactable = false;
				_text.text = "LEVEL UP TO UNLOCK THIS BET";
				RectTransform rt = _button.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2(_newButtonWidth, rt.sizeDelta.y);
			}
		}
	}
	
	public void SetBetForRespinAssist()
	{
		double currentBet = SlotMachine.instance._model._currentBetAmount;
		// Already at or above the assist bet, so leave the bet unchanged.
		if(currentBet >= _mechanic._respinAssistBetThreshold)
			return;
		SlotMachine.instance.SetBetIndexByAmount(_mechanic._respinAssistBetThreshold);
	}

	public void SetBetForRegularPlay()
	{
		double currentBet = SlotMachine.instance._model._currentBetAmount;
		// Already below the assist bet, so regular play is in effect.
		if(currentBet < _mechanic._respinAssistBetThreshold)
			return;
		int dropLastIndex = SlotMachine.instance._model.GetBetAmountIndexForBet(_mechanic._respinAssistBetThreshold);
		// The delta moves from the current index to one below the threshold's index, e.g. current
		// 7 and threshold index 5 gives -(7-4) = -3, landing on index 4.
		SlotMachine.instance.ChangeBetIndex(-((SlotMachine.instance._model._currentBetAmountIndex)-(dropLastIndex-1)), false);
	}
}
