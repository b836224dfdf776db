/*
 * Carries one purchase request, serialized by JsonFx under the names sku, prizeId and quantity.
 * The prize type enum is stored as its integer value, and the defaults are None and 0.
 */
using JsonFx.Json;

public class PurchaseRequest
{
    [JsonName("sku")]
    public string _sku;
    /// <summary>
    /// type of prize is this is a unique prize from a wheel, nest or adcode.
    /// </summary>
    [JsonName("prizeId")]
    public int _prizeId;

    /// <summary>
    /// Amount of boosts, items, cards, plates or xp the player has been given
    /// for this purchase
    /// </summary>
    [JsonName("quantity")]
    public double _quantity;

    public PurchaseRequest(string sku, TreasurePrizeType type = TreasurePrizeType.None, double quantity = 0)
    {
        _sku = sku;
        _prizeId = (int)type;
        _quantity = quantity;
    }
}
