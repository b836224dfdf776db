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
			// the dealt sequence ends with the respin's spin, which pays its alternative ratio instead of its own
			ServerSpin respin = ServerSpinsManager.UseServerSpins ? ServerSpinsManager.GetLinkedNextSpin() : null;
			if (respin != null)
			{
				respin._nextSpin = null;
				model._freeSpinPayoutIgnoreVerify += (respin._altWinRatio - respin._winRatio) * (double)model._lastBetAmount;
			}
		}
		Destroy(gameObject);
	}
}
