using System.Collections;
using UnityEngine;

/// <summary>
/// The upgrade wheel: each round gets its slices and target from CustomUpgradeWheelView, spins
/// onto the target and then releases the view for the next round. Landing on the upgrade (Respin)
/// slice leads to another round; any other slice ends the wheel, which then removes itself.
/// </summary>
public class BonusUpgradeWheel : BonusWheelBaseV2
{
	public float _roundHoldTime = 1f;
	public float _finalHoldTime = 2f;

	private BonusWheelPrize[] _prizes;

	public void SetSlicePrizes(BonusWheelPrize[] prizes)
	{
		if (_slices != null)
		{
			for (int i = 0; i < _slices.Count; i++)
			{
				if (_slices[i] != null)
				{
					Destroy(_slices[i].gameObject);
				}
			}
		}
		_prizes = prizes;
		SetSlicePrizes(prizes, SlotMachine.instance._model._lastBetAmount);
	}

	/// <summary>
	/// Sets the slice this round lands on and spins the round.
	/// </summary>
	public new void SetTargetSlice(int targetSliceIndex)
	{
		base.SetTargetSlice(targetSliceIndex);
		StartCoroutine(RoundCor(targetSliceIndex));
	}

	private IEnumerator RoundCor(int target)
	{
		yield return StartCoroutine(DoSpin());
		bool upgrade = _prizes != null && target >= 0 && target < _prizes.Length && _prizes[target]._type == BonusWheelPrizeType.Respin;
		yield return new WaitForSeconds(upgrade ? _roundHoldTime : _finalHoldTime);
		CustomUpgradeWheelView._blockRound = -1;
		if (!upgrade)
		{
			Destroy(gameObject);
		}
	}
}
