using UnityEngine;

/// <summary>
/// Offered when free spins are won: keep the free spins, or trade them for a single respin on
/// the bonus reels. The dialog removes itself once the player has chosen.
/// </summary>
public class BonusChoiceDialog : MonoBehaviour
{
	public TextBoxProxy _freeSpinsText;

	private bool _chosen;

	void Start()
	{
		var model = SlotMachine.instance._model;
		TextBoxProxy.SafeSetText(_freeSpinsText, model._currentSpinResultSummary._freeSpins.ToString());
	}

	public void ChooseFreeSpins()
	{
		if (_chosen)
		{
			return;
		}
		_chosen = true;
		Destroy(gameObject);
	}

	/// <summary>
	/// The spin's free spins become one respin that runs on the bonus reels.
	/// </summary>
	public void ChooseRespins()
	{
		if (_chosen)
		{
			return;
		}
		_chosen = true;
		var model = SlotMachine.instance._model;
		var respins = model.GetCustomMechanics<SingleSymbolReelRespinsBase>();
		if (respins != null)
		{
			respins._useBonusRespinReels = true;
			model._currentSpinResultSummary._freeSpins = 1;
			model._numFreeSpins = 1;
			// the respin's spin pays its alternative ratio instead of its own; the dealt sequence goes on with the
			// free spins its board wins (they are the ones dealt after it, on the same board) and ends with them
			ServerSpin respin = ServerSpinsManager.UseServerSpins ? ServerSpinsManager.GetLinkedNextSpin() : null;
			if (respin != null)
			{
				model._freeSpinPayoutIgnoreVerify += (respin._altWinRatio - respin._winRatio) * (double)model._lastBetAmount;
				System.Action end = null;
				end = () =>
				{
					if (model._numFreeSpins > 0)
						return;
					ServerSpinsManager.GetCurrentSpin()._nextSpin = null;
					model.OnEndOfSpin -= end;
				};
				model.OnEndOfSpin += end;
			}
		}
		Destroy(gameObject);
	}
}
