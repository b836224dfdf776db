/*
 * Hosts a paytable page whose content is a prefab supplied at run time. SetData clones the prefab
 * from the single CustomPageInfo argument under _root and lets the clone initialise itself with
 * the owning page, this layout and the info, while ShowCaption and HideCaption toggle a caption
 * panel.
 */
using UnityEngine;
using FC;
using Debug=FC.Debug;

public class LayoutGenericPage : PaytablePage 
{
	public Transform _root;

	public TextBoxProxy _textPrefab;
	public TextBoxProxy _textPrefabLeft;
	public TextBoxProxy _textPrefabPayouts;

	public Transform _caption;
	public TextBoxProxy _captionText2;

	/// <summary>
	/// A wrong argument count, a non-CustomPageInfo argument or a missing prefab logs an error and
	/// creates nothing.
	/// </summary>
	public override void SetData(PaytablePage page, params object[] data)
	{
		if(data == null || data.Length != 1)
		{
			Debug.LogError("Wrong arguments.");
			return;
		}

		Paytable.CustomPageInfo customPageInfo = data[0] as Paytable.CustomPageInfo;

		if(customPageInfo == null)
		{
			Debug.LogError("Wrong argument type.");
			return;
		}

		if(customPageInfo._pageInfo == null)
		{
			Debug.LogError("Generic page is null");
			return;
		}

		var newPage     = GameObject.Instantiate(customPageInfo._pageInfo);
		newPage.transform.SetParent(_root, false);
		newPage.Init(page,this,customPageInfo);
	}

	public void ShowCaption(string text)
	{
		_caption.gameObject.SetActive(true);
		_captionText2.text = text;
	}

	public void HideCaption()
	{
		_caption.gameObject.SetActive(false);
	}
}
