/*
 * Shows the value one collected symbol adds, the last bet divided by the trigger count in short
 * notation, refreshing on Start and on each later enable.
 */
using UnityEngine;
using DG.Tweening;

public class CustomBonusFromSymbolsTextValue : MonoBehaviour
{
	public TextBoxProxy _text;
	
	private CustomBonusFromSymbols _mechanics;
	
	private void Start()
	{
		_mechanics = SlotMachine.instance._model.GetCustomMechanics<CustomBonusFromSymbols>();
		SetText();
	}
	
	private void OnEnable()
	{
		// On first activation OnEnable runs before Start, so _mechanics is still unset here.
		if(_mechanics == null)
		{
			return;
		}
		
		SetText();
	}
	
	private void SetText()
	{
		_text.text = HelperMethods.ConvertToShortNumberNotation3((double)SlotMachine.instance._model._lastBetAmount/_mechanics._pointsForTrigger, false);
	}
}
