using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the lights wheel selection when free spins are first won: the total of its prizes is paid
/// into the bank and the shown balance, and the free spins start once it hides.
/// </summary>
public class LightsWheelSelectionFreeSpinsStart : MonoBehaviour
{
	public LightsWheelSelection _selectionPrefab;

	private SlotMachine _slotMachine;

	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnStartFreeSpinsBlocking.Add(SelectionCor);
	}

	void OnDestroy()
	{
		_slotMachine.OnStartFreeSpinsBlocking.Remove(SelectionCor);
	}

	private IEnumerator SelectionCor(int spins)
	{
		LightsWheelSelection selection = Instantiate(_selectionPrefab);
		// the selection raises its total from Start, so the listener goes on before its first frame
		selection.OnSpinResultsCalculated += OnSpinResultsCalculated;
		selection.Show();
		// the free spins chain on only once the balance has counted the prizes up
		while (selection.Shown() || _slotMachine.IsCountingUp())
			yield return null;
		Destroy(selection.gameObject);
	}

	private void OnSpinResultsCalculated(double totalWinnings)
	{
		Brain.instance._credits.AddCredits(totalWinnings);
		CreditBalance.instanceTotalCredits.AddCredits(totalWinnings, false, false, CreditBalanceModel.Giver.SlotMachineWin);
		ZENLANIX.Debug.Log("LightsWheelSelection: total prizes " + totalWinnings.ToString("N0"));
	}
}
