/*
 * Switches a lobby tile between normal, locked and two VIP border overlays and its tag line.
 * SetBorderForTag stores the tag that ToggleTagline later checks, so VIP tiles keep the tag line
 * hidden.
 */
using UnityEngine;

public class LobbyTileBorder : MonoBehaviour 
{
	[SerializeField] private Transform _normalBorder;
	[SerializeField] private Transform _lockedBorder;
	[SerializeField] private Transform _tempVipBorder;
	[SerializeField] private Transform _tempVipBorder2;
	[SerializeField] private TextBoxProxy _tagLineTextBox;
	[SerializeField] private Transform _tagLineTextBoxBg;
	private ThemeSelectorTags.TagType _borderTag;
	
	/// <summary>
	/// Each SetAsFirstSibling moves its transform to index 0, so the last call ends up first and
	/// the final order is locked, normal, tag-line background, tag-line box, VIP, VIP2. Earlier
	/// siblings draw beneath later ones in Unity UI. Promo tiles instead get all four borders
	/// switched off.
	/// </summary>
	public void SetUpBorder(bool isPromo)
	{
		if (isPromo)
		{
			FCUtils.SafeSetStatus(_normalBorder, false);
			FCUtils.SafeSetStatus(_lockedBorder, false);
			FCUtils.SafeSetStatus(_tempVipBorder, false);
			FCUtils.SafeSetStatus(_tempVipBorder2, false);
			return;
		}
		
		if(_tempVipBorder != null)
		{
			_tempVipBorder2.SetAsFirstSibling();
			_tempVipBorder.SetAsFirstSibling();

			if (_tagLineTextBox != null)
			{
				_tagLineTextBox.transform.SetAsFirstSibling();
			}

			if (_tagLineTextBoxBg != null)
			{
				_tagLineTextBoxBg.transform.SetAsFirstSibling();
			}
		}
		
		_normalBorder.SetAsFirstSibling();
		_lockedBorder.SetAsFirstSibling();		
			
	}

	public void ToggleLockedBorder(bool active)
	{
		FCUtils.SafeSetStatus(_normalBorder, !active);		
		FCUtils.SafeSetStatus(_lockedBorder, active);
		FCUtils.SafeSetStatus(_tempVipBorder, false);
		FCUtils.SafeSetStatus(_tempVipBorder2, false);
	}

	/// <summary>
	/// All four overlays go off first, so at most one ends up shown, and tags matching no branch
	/// leave none.
	/// </summary>
	public void SetBorderForTag(ThemeSelectorTags.TagType tagType)
	{
		_borderTag = tagType;
		FCUtils.SafeSetStatus(_normalBorder, false);
		FCUtils.SafeSetStatus(_lockedBorder, false);
		FCUtils.SafeSetStatus(_tempVipBorder, false);
		FCUtils.SafeSetStatus(_tempVipBorder2, false);

		if (tagType == ThemeSelectorTags.TagType.ComingSoon)
		{
			FCUtils.SafeSetStatus(_lockedBorder, true);
		}
		else if (tagType == ThemeSelectorTags.TagType.VIPPlatinum)
		{
			FCUtils.SafeSetStatus(_tempVipBorder2, true);
			ToggleTagline(false);
		}
		else if (ThemeSelectorTags.IsVipTag(tagType))
		{
			FCUtils.SafeSetStatus(_tempVipBorder, true);
			ToggleTagline(false);
		}
	}

	public void SetTagLineText(string text)
	{
		_tagLineTextBox.text = text;
	}

	/// <summary>
	/// Callers cannot show the tag line once a VIP tag is stored.
	/// </summary>
	public void ToggleTagline(bool active)
	{
		if (ThemeSelectorTags.IsVipTag(_borderTag))
		{
			active = false;
		}

		FCUtils.SafeSetStatus(_tagLineTextBox, active);
		FCUtils.SafeSetStatus(_tagLineTextBoxBg, active);
	}
}
