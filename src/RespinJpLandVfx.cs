using UnityEngine;

/// <summary>
/// The effect on a cell holding a jackpot symbol during respins: a steady glow, plus a landing
/// burst when the symbol has just landed.
/// </summary>
public class RespinJpLandVfx : MonoBehaviour
{
	public GameObject _glow;
	public ParticleSystem _landBurst;

	public void Show(bool landed = false)
	{
		gameObject.SetActive(true);
		if (_glow != null)
		{
			_glow.SetActive(true);
		}
		if (landed && _landBurst != null)
		{
			_landBurst.Play();
		}
	}

	public void Hide()
	{
		if (_landBurst != null)
		{
			_landBurst.Stop();
		}
		gameObject.SetActive(false);
	}
}
