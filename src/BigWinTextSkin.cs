using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look of a theme's big-win banner: labels by win ratio (separate ones for free spins), the
/// texts the amounts count up in, the gems panel, the fader behind the banner and the coin
/// fountain settings.
/// </summary>
public class BigWinTextSkin : MonoBehaviour
{
	/// <summary>
	/// A label shown from a win ratio (_minRatio times the bet) up.
	/// </summary>
	[Serializable]
	public class RangedLabel
	{
		public double _minRatio;
		public Transform _instantiatedObjectPrefab;
		public bool _useCollectButton;
		public bool _useCollectButtonPosition;
		public Vector3 _collectButtonPosition;
		public string _coinFountainOverrideLayer = string.Empty;
		public bool _centerOnReels;
		public float overrideCameraDepth;
	}

	[Serializable]
	public class OptionalInt
	{
		public bool _inUse;
		public int _value;
	}

	[Serializable]
	public class CoinFountainSettings
	{
		public OptionalInt _orderInLayer = new OptionalInt();
	}

	public List<RangedLabel> _rangedLabels = new List<RangedLabel>();
	public List<RangedLabel> _rangedFreeSpinsLabels = new List<RangedLabel>();
	public RangedLabel _specificLabel;

	/// <summary>
	/// The labels are objects inside the skin rather than prefabs to instantiate.
	/// </summary>
	public bool _generic;

	public bool _containsFiveOfAKind;
	public bool _noCountUp;
	public bool _noChangingText;

	public TextBoxProxy _creditText;
	public TextBoxProxy _messageBox;
	public TextBoxProxy _gemCreditText;
	public GameObject _gemPanel;
	public TextBoxProxy _bonusGemsLabel;

	public Vector3 _hidePos = new Vector3(0f, -342f, 0f);

	public bool _useFader = true;
	public bool _useCustomFader;
	public Sprite _customFaderSprite;
	public float _faderPower = 0.75f;
	public bool _customFaderDoSetup;
	public float _customFaderZPos;
	public string _customFaderSortingLayer = "Default";
	public int _customFaderOrderInLayer;

	public CoinFountainSettings _coinFountainSettings = new CoinFountainSettings();

	public RangedLabel GetRangedLabel(double winWager)
	{
		return Pick(_rangedLabels, winWager);
	}

	/// <summary>
	/// The free-spins label for the ratio; the normal labels when the skin has none for free spins.
	/// </summary>
	public RangedLabel GetRangedFreeSpinsLabel(double winWager)
	{
		return _rangedFreeSpinsLabels.Count > 0 ? Pick(_rangedFreeSpinsLabels, winWager) : Pick(_rangedLabels, winWager);
	}

	/// <summary>
	/// The label with the highest minimum the ratio reaches; the lowest one when it reaches none.
	/// </summary>
	private static RangedLabel Pick(List<RangedLabel> labels, double winWager)
	{
		RangedLabel best = null;
		RangedLabel lowest = null;
		for (int i = 0; i < labels.Count; i++)
		{
			RangedLabel label = labels[i];
			if (label == null)
			{
				continue;
			}
			if (lowest == null || label._minRatio < lowest._minRatio)
			{
				lowest = label;
			}
			if (winWager >= label._minRatio && (best == null || label._minRatio > best._minRatio))
			{
				best = label;
			}
		}
		return best ?? lowest;
	}

	public void ShowBonusGems(string text)
	{
		if (_gemPanel != null)
		{
			_gemPanel.SetActive(true);
		}
		if (_bonusGemsLabel != null)
		{
			_bonusGemsLabel.text = text;
		}
	}
}
