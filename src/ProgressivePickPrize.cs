using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a pick revealed: one of the prize pictures (chosen by tag), an amount text and a count;
/// prizes of chests nobody picked are shown greyed.
/// </summary>
public class ProgressivePickPrize : MonoBehaviour
{
	[Serializable]
	public class PrizeVisual
	{
		public string _tag;
		public GameObject _root;
	}

	public PrizeVisual[] _visuals = new PrizeVisual[0];
	public TextBoxProxy _amountText;
	public TextBoxProxy _countText;
	public Color _grayColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	/// <summary>
	/// Shows the first visual the match accepts and hides the others.
	/// </summary>
	public void Show(string amountText, int count, bool grayed, Func<PrizeVisual, bool> match)
	{
		gameObject.SetActive(true);
		bool found = false;
		for (int i = 0; i < _visuals.Length; i++)
		{
			var visual = _visuals[i];
			bool show = !found && match != null && match(visual);
			found |= show;
			if (visual._root != null)
			{
				visual._root.SetActive(show);
				if (show && grayed)
				{
					foreach (var graphic in visual._root.GetComponentsInChildren<Graphic>(true))
					{
						graphic.color = _grayColor;
					}
				}
			}
		}
		TextBoxProxy.SafeSetText(_amountText, amountText);
		if (_countText != null)
		{
			_countText.gameObject.SetActive(count > 1);
			_countText.text = "x" + count;
		}
	}
}
