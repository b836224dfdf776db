// Stand-in for the game's server: the lights wheel selection's picks dealt with the record after a spin that wins free spins.
using System.Collections.Generic;

namespace GameServer
{
	public sealed partial class Spins
	{
		/// <summary>
		/// On a theme whose free spins start with the lights wheel selection, the record just added
		/// at start (the one after the spin that won free spins, resolved in summary) gets the selection's
		/// picks (field 2), drawn by the selection's weights with the game's own model, as the model
		/// draws them without a server spin.
		/// </summary>
		private static void LightsSelections(List<byte> bytes, int start, int width, SlotMachineModel model, SpinResultSummary summary)
		{
			LightsWheelSelectionFreeSpinsStart lights = model._themeConfig._themeSpecificUIObjectPrefab == null ? null : model._themeConfig._themeSpecificUIObjectPrefab.GetComponent<LightsWheelSelectionFreeSpinsStart>();
			if (lights == null || summary._freeSpins <= 0)
				return;
			SpinResultSummary current = model._currentSpinResultSummary;
			model._currentSpinResultSummary = summary;
			int[] picks;
			try
			{
				picks = new LightsWheelSelectionModel(lights._selectionPrefab._weights.text)._winningSelections;
			}
			finally
			{
				model._currentSpinResultSummary = current;
			}
			if ((bytes[start] & 8) == 0)
			{
				bytes[start] |= 8;
				bytes.Add(0);
			}
			bytes[start + 6 + width]++;
			bytes.Add(2);
			bytes.Add((byte)picks.Length);
			foreach (int pick in picks)
				bytes.Add((byte)pick);
		}
	}
}
