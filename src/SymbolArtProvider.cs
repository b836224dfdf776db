using UnityEngine;

/// <summary>
/// Gives the art of a symbol animation; the base gives the animation's normal sprite, providers
/// for skinned or themed art override GetNormalSprite.
/// </summary>
public class SymbolArtProvider : MonoBehaviour
{
	public virtual Sprite GetNormalSprite()
	{
		SymbolAnimation animation = GetComponent<SymbolAnimation>();
		return animation != null ? animation._normalSprite : null;
	}
}
