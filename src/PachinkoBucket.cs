using UnityEngine;

/// <summary>
/// A bucket at the bottom of the pachinko board. _coinValue is its multiplier of the bet; the
/// game sets the coins it pays (_coinValueAfterMultiplier) and the label showing them.
/// </summary>
public class PachinkoBucket : MonoBehaviour
{
	public enum BucketValue
	{
		LOW,
		MEDIUM,
		HIGH,
	}

	public BucketValue _bucketValue = BucketValue.LOW;
	public double _coinValue = 1;
	public TextBoxProxy _valueText;

	public double _coinValueAfterMultiplier { get; private set; }

	public void SetCoinValue(double coins)
	{
		_coinValueAfterMultiplier = coins;
	}

	public void SetCoinValueString(string text)
	{
		TextBoxProxy.SafeSetText(_valueText, text);
	}
}
