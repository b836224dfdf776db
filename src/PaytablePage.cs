using UnityEngine;

/// <summary>
/// A page of the paytable. The layouts (symbols, paylines, generic pages...) fill themselves from
/// the data the paytable gives them; a plain page only takes a caption. A page can also be the
/// content of a theme's custom page, put inside a generic page by Init.
/// </summary>
public class PaytablePage : MonoBehaviour
{
	public enum Layout
	{
		None,
		Symbols,
		Paylines,
		Generic,
		Tournament,
		TournamentSpecial,
		TournamentSpecialProgressive,
		Spell,
	}

	public Layout _layout;
	public TextBoxProxy _captionLabel;

	/// <summary>
	/// Fills the page; a plain page takes the first string as its caption.
	/// </summary>
	public virtual void SetData(PaytablePage page, params object[] data)
	{
		for (int i = 0; data != null && i < data.Length; i++)
		{
			string caption = data[i] as string;
			if (caption != null)
			{
				SetCaption(caption);
				return;
			}
		}
	}

	public virtual void SetCaption(string caption, string details = "")
	{
		if (_captionLabel != null)
		{
			_captionLabel.text = caption;
		}
	}

	/// <summary>
	/// Sets the page up as the content of a custom page of the theme, shown in the layout.
	/// </summary>
	public virtual void Init(PaytablePage page, LayoutGenericPage layout, Paytable.CustomPageInfo info)
	{
		if (string.IsNullOrEmpty(info._caption))
		{
			layout.HideCaption();
		}
		else
		{
			layout.ShowCaption(info._caption);
		}
		SetCaption(info._caption, info._details);
	}
}
