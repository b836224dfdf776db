using DG.Tweening;
using UnityEngine;

/// <summary>
/// A prize revealed from a Sonic bonus capsule: its sprite and coin value. Prizes of capsules
/// the player did not pick are shown unopened (dimmed).
/// </summary>
public class SonicBonusPrize : MonoBehaviour
{
	public SpriteRenderer _prizeSR;
	public TextBoxProxy _prizeText;
	public Color _unopenedColor = new Color(1f, 1f, 1f, 0.5f);

	public void SetPrizeText(double coins)
	{
		if (_prizeText != null)
		{
			_prizeText.gameObject.SetActive(true);
			_prizeText.text = HelperMethods.ConvertToShortNumberNotation3(coins);
		}
	}

	public void SetUnopened()
	{
		if (_prizeSR != null)
		{
			_prizeSR.color = _unopenedColor;
		}
	}

	/// <summary>
	/// Shrinks the prize away over time seconds.
	/// </summary>
	public void TweenPrizeOut(float time)
	{
		transform.DOKill();
		transform.DOScale(Vector3.zero, time).SetEase(Ease.InBack);
	}
}
