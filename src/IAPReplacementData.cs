/// <summary>
/// Holds one store replacement for the item named by skuToReplace. The first constructor describes
/// a swap to a new sku, with original and new price strings and a discount text. The second gives a
/// coin increase percentage instead. Both set the VIP point increase, which defaults to 1, and any
/// field a constructor does not take keeps its default of null or 0.
/// </summary>
public class IAPReplacementData
{
    public string skuToReplace;
    public string originalPrice;
    public string newSku;
    public string newPrice;
    public string percentDiscount;
    public float percentCoinIncrease;
    public float percentVipPointIncrease;


    public IAPReplacementData(string SkuToReplace,
                              string OriginalPrice,
                              string NewSku,
                              string NewPrice,
                              string PercentDiscount,
                              float PercentVipPointIncrease = 1)
    {
        skuToReplace = SkuToReplace;
        originalPrice = OriginalPrice;
        newSku = NewSku;
        newPrice = NewPrice;
        percentDiscount = PercentDiscount;
        percentVipPointIncrease = PercentVipPointIncrease;
    }

    public IAPReplacementData(string SkuToReplace, float PercentCoinIncrease, float PercentVipPointIncrease = 1)
    {
        skuToReplace = SkuToReplace;
        percentCoinIncrease = PercentCoinIncrease;
        percentVipPointIncrease = PercentVipPointIncrease;
    }
}
