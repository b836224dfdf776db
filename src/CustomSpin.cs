using System;
using System.Collections.Generic;

/// <summary>
/// A hand-made spin for testing: the stop position of every reel. Its debug button makes the next
/// spin stop there.
/// </summary>
[Serializable]
public class CustomSpin
{
	public string _name;
	public int[] _reelPositions = new int[0];

	public void AddDebugButtons(OptionsScreenDebugButtons debug, DebugButtonsHandler h, List<DebugButton> buttons)
	{
		buttons.Add(debug.AddButton("Force " + _name, () =>
		{
			SymbolCollectionManagerModel scmm = SlotMachine.instance._model._symbolCollectionManagerModel;
			for (int reel = 0; reel < _reelPositions.Length && reel < scmm._lastFinalBoardPositions.Length; reel++)
			{
				scmm.SetReelPos(reel, _reelPositions[reel], false);
			}
		}, true, OptionsScreenDebugButtons.Visiblity.Both));
	}
}
