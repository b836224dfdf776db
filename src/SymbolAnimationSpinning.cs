using UnityEngine;

/// <summary>
/// Two looks of a symbol's static sprite: Apply shows the lit (spinning) sprite, Restore the
/// default one.
/// </summary>
public class SymbolAnimationSpinning : MonoBehaviour
{
	public Sprite _defaultSpite;
	public Sprite _spinningSprite;

	private SpriteRenderer Renderer()
	{
		SymbolAnimation animation = GetComponent<SymbolAnimation>();
		return animation != null ? animation._staticAnimationSR : null;
	}

	public void Apply()
	{
		SpriteRenderer sr = Renderer();
		if (sr != null && _spinningSprite != null)
		{
			sr.sprite = _spinningSprite;
		}
	}

	public void Restore()
	{
		SpriteRenderer sr = Renderer();
		if (sr != null && _defaultSpite != null)
		{
			sr.sprite = _defaultSpite;
		}
	}
}
