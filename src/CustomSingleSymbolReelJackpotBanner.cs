using System.Collections;
using UnityEngine;

/// <summary>
/// The grand jackpot banner of the jackpot respins: it pays _prizeMultiplier times the bet,
/// counts the prize up on its credit display with the count-up loop sound, and destroys itself.
/// Themes with their own banner override PlayAnimationCor.
/// </summary>
public class CustomSingleSymbolReelJackpotBanner : MonoBehaviour
{
	public FCSoundClip _countUpLoop;
	public CreditBalance _creditBalance;
	public double _prizeMultiplier;
	public float _countUpTime = 3f;
	public float _showTime = 2f;

	public virtual IEnumerator PlayAnimationCor()
	{
		SlotMachineModel model = SlotMachine.instance._model;
		double winnings = _prizeMultiplier * model._lastBetAmount;
		if (winnings > 0)
		{
			Brain.instance._credits.AddCredits(winnings, false, CreditBalanceModel.Giver.SlotMachineWin);
			model._currentSpinResultSummary._totalPayout += winnings;
		}

		if (FCSoundClip.IsValid(_countUpLoop))
		{
			AudioPlayer.instance.PlaySoundEffect(_countUpLoop, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important, _countUpTime);
		}
		if (_creditBalance != null)
		{
			_creditBalance.gameObject.SetActive(true);
			_creditBalance.Reset();
			_creditBalance.AddCredits(winnings, false, false, CreditBalanceModel.Giver.SlotMachineWin, "", 0, _countUpTime);
		}

		yield return new WaitForSeconds(_countUpTime + _showTime);
		Destroy(gameObject);
	}
}
