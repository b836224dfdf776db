/// <summary>
/// Holds a wheel prize's type and value. GetCoinTotal returns value times bet, for example 5 × 100
/// = 500, and it still returns that product after logging an error for non-coin types.
/// </summary>
public class BonusWheelPrize
{
    public BonusWheelPrizeType _type;

    public double _value;

    public BonusWheelPrize(double coin)
    {
        _value = coin;
        _type = BonusWheelPrizeType.CoinValue;
    }

    public BonusWheelPrize(BonusWheelPrizeType type, double value)
    {
        _type = type;
        _value = value;
    }

    public double GetCoinTotal(double betAmount)
    {
        if (_type != BonusWheelPrizeType.CoinValue)
        {
            FC.Debug.LogError("BonusWheelPrize.GetCoinTotal: type is " + _type + ", not sure this is what you want to do.");
        }
        return _value * betAmount;
    }
}
