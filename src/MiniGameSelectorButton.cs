/*
 * Button that passes itself to the OnClick delegate when its click event fires.
 */
using System;
using UnityEngine;

public class MiniGameSelectorButton : MonoBehaviour
{
	public Action<MiniGameSelectorButton> OnClick;

	#region Unity Data

	public string _gameName;

	#endregion

	public void OnClickEvent()
	{
		if (OnClick != null)
		{
			OnClick(this);
		}
	}
}
