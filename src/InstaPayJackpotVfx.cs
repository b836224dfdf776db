/*
 * Shows this component's jackpot animation when the respins view reports a payout of the matching
 * jackpot type, and hides it again after a set time.
 */
using UnityEngine;

public class InstaPayJackpotVfx : MonoBehaviour
{
	public CustomInstaPayRespins.InstaPayJackpotTypes _jackpotType;
	public GameObject _anim;
	public float _animTime;

	private void Start()
	{
		CustomInstaPayRespinsView mechanic = SlotMachine.instance.GetMechanicsView<CustomInstaPayRespinsView>();
		mechanic.OnJackpotPayOut += OnJackpotPayOut;
		_anim.SetActive(false);
	}

	private void OnJackpotPayOut(CustomInstaPayRespins.InstaPayJackpotTypes type)
	{
		if (type == _jackpotType)
		{
			_anim.SetActive(true);
			// The object stays active for _animTime seconds, and then the delayed callback hides
			// it again.
			HelperMethods.CallAfterDelay(() =>
			{
				_anim.SetActive(false);
			}, _animTime);
		}
	}
}
