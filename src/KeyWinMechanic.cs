using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

/// <summary>
/// This mechanic overrides the first page of debug buttons to allow us to test for guaranteed key win features. 
/// Use this to return a 10000x good jail base spin containing a key win
/// </summary>
public class KeyWinMechanic : MonoBehaviour 
{
    //Set this so we can return spins with a key barricade symbol
    public StringReference _keyWin;

	private void Start()
    {
		// Subscribed in Start and removed in OnDestroy so the button is not added again after this
		// object is gone.
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride += AddDebugButtons;
    }

    public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
    {
		// Replays the spin held in _keyWin, read when the button is pressed rather than when it is
		// added.
		buttons.Add(debug.AddButton("Key Win", new UnityAction( () =>
		{
			CudlrMelroNor.ReplaySpin(new string[] { _keyWin.Value });
		}), true, OptionsScreenDebugButtons.Visiblity.Both));
    }

	void OnDestroy()
    {
		OptionsScreenDebugButtons._debugButtonsFirstPageOverride -= AddDebugButtons;
	}

}
