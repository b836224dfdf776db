/*
 * Puts back sprite references that UnlinkSprite removed by name, looking them up in UiManager's
 * _removedSprites store. Both methods check components in the order Image, TextMeshProUGUI,
 * SpriteRenderer. Only the first component found is handled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GlobalSpriteRelinker : MonoBehaviour 
{
	public string _spriteName;

	private void Awake()
	{
		// An empty name leaves the object untouched. Whatever GetSprite or GetSpriteAsset returns
		// is assigned, including null.
		if (_spriteName.IsNotEmpty())
		{
			//image?
			Image img = GetComponent<Image>();
			// An Image takes precedence, so an object that also has a SpriteRenderer only gets its
			// Image filled.
			if (img != null)
			{
				Sprite sprite = UiManager.instance._removedSprites.GetSprite(_spriteName);
				img.sprite = sprite;
			}
			else //text sprite
			{
				TextMeshProUGUI tmpug = GetComponent<TextMeshProUGUI>();

				if (tmpug != null)
				{
					TMP_SpriteAsset spriteAsset = UiManager.instance._removedSprites.GetSpriteAsset(_spriteName);
					tmpug.spriteAsset = spriteAsset;
				}
				else
				{
					SpriteRenderer r = GetComponent<SpriteRenderer>();
					if (r != null)
					{
						Sprite s = UiManager.instance._removedSprites.GetSprite(_spriteName);
						r.sprite = s;
					}
				}
			}
		}
	}

	public void UnlinkSprite()
	{
		try
		{
			Image img = GetComponent<Image>();
			if (img != null)
			{
				if (img.sprite == null)
					ZENLANIX.Debug.LogWarning("GlobalSpriteRelinker:UnlinkSprite: null Image.sprite: " + transform.GetFullHierarchyPath());
				else
				{
					// The sprite's name is the lookup key that Awake later passes to GetSprite.
					_spriteName = img.sprite.name;
					img.sprite = null;
					ZENLANIX.Debug.Log("GlobalSpriteRelinker:UnlinkSprite: Removed " + _spriteName + " from " + transform.GetFullHierarchyPath());
				}
			}
			else
			{
				// An object with an InlineGraphicManager is only logged. Its _spriteName stays
				// unchanged, and the text and renderer checks are skipped.
				InlineGraphicManager igm = GetComponent<InlineGraphicManager>();
				if (igm != null)
				{
					ZENLANIX.Debug.Log("GlobalSpriteRelinker:UnlinkSprite: needs migration! still has InlineGraphicManager. " + transform.GetFullHierarchyPath(), gameObject);
				}
				else
				{
					TextMeshProUGUI tmpug = GetComponent<TextMeshProUGUI>();
					// A text component with no sprite asset falls through to the SpriteRenderer
					// check.
					if (tmpug != null && tmpug.spriteAsset != null)
					{
						_spriteName = tmpug.spriteAsset.name;
						tmpug.spriteAsset = null;
						ZENLANIX.Debug.Log("GlobalSpriteRelinker:UnlinkSprite: Removed " + _spriteName + " from " + transform.GetFullHierarchyPath());
					}
					else
					{
						SpriteRenderer sr = GetComponent<SpriteRenderer>();
						if (sr != null)
						{
							if (sr.sprite == null)
								ZENLANIX.Debug.LogWarning("GlobalSpriteRelinker:UnlinkSprite: null SpriteRenderer.sprite: " + transform.GetFullHierarchyPath());
							else
							{
								_spriteName = sr.sprite.name;
								sr.sprite = null;
								ZENLANIX.Debug.Log("GlobalSpriteRelinker:UnlinkSprite: Removed " + _spriteName + " from " + transform.GetFullHierarchyPath());
							}
						}
					}
				}
			}
		}
		catch
		{
			// Logs the object's hierarchy path and then rethrows the original exception.
			ZENLANIX.Debug.Log("GlobalSpriteRelinker:UnlinkSprite: failed. this=" + transform.GetFullHierarchyPath());
			throw;
		}
	}
}
