using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize of the lights wheel: its coin amount (shown in the wheel's shared short-notation
/// unit), a highlight while the selection passes over it, a glow when selected and the colour
/// its selection ray takes.
/// </summary>
public class LightsSelectionPrize : MonoBehaviour
{
	public TextBoxProxy _prizeText;
	public CanvasGroup _canvasGroup;
	public Image _background;
	public Color _normalColor = Color.white;
	public Color _introColor = Color.white;
	public Color _highlightColor = Color.yellow;
	public Color _primaryRayColor = Color.white;
	public GameObject _selectedGlow;
	public GameObject _vfxBehindText;

	[System.NonSerialized]
	public double _prize;

	[System.NonSerialized]
	public int _prizeNotationLetterIndex = -1;

	/// <summary>
	/// Fades the prize in from invisible, showing its amount.
	/// </summary>
	public Tween TweenAlpha(float time)
	{
		SetPrizeForSpin();
		if (_background != null)
		{
			_background.color = _introColor;
		}
		_canvasGroup.alpha = 0f;
		return _canvasGroup.DOFade(1f, time);
	}

	public Tween FadeToNormalColor(float time)
	{
		return _background.DOColor(_normalColor, time);
	}

	public void SetHighlight(bool highlighted)
	{
		if (_background != null)
		{
			_background.color = highlighted ? _highlightColor : _normalColor;
		}
	}

	/// <summary>
	/// Readies the prize for a new spin: amount shown, no highlight or glow.
	/// </summary>
	public void SetPrizeForSpin()
	{
		int letterIndex;
		TextBoxProxy.SafeSetText(_prizeText, _prize.ConvertToShortNumberNotation(out letterIndex, _prizeNotationLetterIndex));
		SetHighlight(false);
		if (_selectedGlow != null)
		{
			_selectedGlow.SetActive(false);
		}
		if (_vfxBehindText != null)
		{
			_vfxBehindText.SetActive(false);
		}
	}

	public Transform GetPrizeTextTransform()
	{
		return _prizeText != null ? _prizeText.transform : transform;
	}
}
