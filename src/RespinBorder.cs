/*
 * Fades every child sprite of the border together: Show activates the object and tweens alpha from
 * 0 to 1. Hide tweens to 0 and deactivates when the first renderer's fade completes, or at once
 * when asked or already inactive.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The border around a locked respin cell or column: it fades in with Show and out with Hide.
/// </summary>
public class RespinBorder : MonoBehaviour
{
	public float _fadeTime = 0.25f;

	private SpriteRenderer[] _renderers;

	private SpriteRenderer[] Renderers()
	{
		if (_renderers == null)
		{
			// Cached on first use and including inactive children, so renderers added later are
			// never faded.
			_renderers = GetComponentsInChildren<SpriteRenderer>(true);
		}
		return _renderers;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		foreach (SpriteRenderer sr in Renderers())
		{
			// Killing the running tween keeps a pending Hide from deactivating the object after it
			// is shown again.
			sr.DOKill();
			Color c = sr.color;
			c.a = 0f;
			sr.color = c;
			sr.DOFade(1f, _fadeTime);
		}
	}

	public void Hide(bool immediately = false)
	{
		if (immediately || !gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			return;
		}
		SpriteRenderer[] renderers = Renderers();
		if (renderers.Length == 0)
		{
			gameObject.SetActive(false);
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].DOKill();
			Tweener fade = renderers[i].DOFade(0f, _fadeTime);
			if (i == 0)
			{
				fade.OnComplete(() => gameObject.SetActive(false));
			}
		}
	}
}
