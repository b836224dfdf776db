/*
 * Pushes a sprite into whichever of a UI Image or SpriteRenderer is assigned (both if both), and
 * text into a proxy text box, logging an error when the target is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAndTextBox : MonoBehaviour
{
	public Image _image;

	public SpriteRenderer _sprite;

	public TextBoxProxy _text;

	public void Set(Sprite sprite)
	{
		if (_image != null)
		{
			_image.sprite = sprite;
		}
		if (_sprite != null)
		{
			_sprite.sprite = sprite;
		}
		if (_sprite == null && _image == null)
		{
			FC.Debug.LogError("Image is null", this);
		}
	}

	public void Set(string text)
	{
		if (_text != null)
		{
			_text.text = text;
		}
		else
		{
			FC.Debug.LogError("Textbox is null", this);
		}
	}

	public void Set(Sprite sprite, string text)
	{
		Set(sprite);
		Set(text);
	}
}
