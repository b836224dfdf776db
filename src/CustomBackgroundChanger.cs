using DG.Tweening;
using UnityEngine;

/// <summary>
/// Switches the machine background between its normal and its free-spins look with a crossfade.
/// </summary>
public class CustomBackgroundChanger : MonoBehaviour
{
	public SpriteRenderer _normalBackground;
	public SpriteRenderer _freeSpinsBackground;
	public float _fadeTime = 0.5f;

	public void ToggleFreeSpinsBackground(bool freeSpins)
	{
		Fade(_freeSpinsBackground, freeSpins);
		Fade(_normalBackground, !freeSpins);
	}

	private void Fade(SpriteRenderer renderer, bool show)
	{
		if (renderer == null)
		{
			return;
		}
		renderer.DOKill();
		if (show)
		{
			renderer.gameObject.SetActive(true);
			renderer.DOFade(1f, _fadeTime);
		}
		else
		{
			renderer.DOFade(0f, _fadeTime).OnComplete(() => renderer.gameObject.SetActive(false));
		}
	}
}
