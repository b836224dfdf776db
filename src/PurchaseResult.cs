/// <summary>
/// Holds what GiveCreditsForPurchase granted, for the post-purchase view.
/// </summary>
public class PurchaseResult
{
    public VipManagerModel.AddPointsResult _vipPoints;
    public IapPackageData _package;
    public double _coinsAmount;
}
