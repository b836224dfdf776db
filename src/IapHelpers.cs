using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine.Purchasing;

public class GenericStoreProduct
{
    public string productId;
    public string price;
    public string orderId;    // transaction ID
    public TrackingEvent tracking;
    public double coins; // virtual currency value for IAP

    public Product product;

    public GenericStoreProduct(string sku, Product p)
    {
        productId = sku;
        product = p;
        orderId = p.transactionID;
    }

    public GenericStoreProduct(string sku, string price)
    {
        productId = sku;
        this.price = price;
    }

    public GenericStoreProduct(string sku, string price, string orderId) : this(sku, price) { this.orderId = orderId; }
    public GenericStoreProduct(string sku, string orderId, TrackingEvent tracking)
    {
        productId = sku;
        this.orderId = orderId;
        this.tracking = tracking;
    }

    public bool IsSubscription() { return productId.Contains("sub"); }
}

public static class IapHelpers
{
    public static string[] ParseSkus(string skus, Dictionary<string, float> pricesOutput)
    {
        var uniqueItems = new HashSet<string>();
        string[] skuSplit = skus.Split(HelperMethods.SPLIT_NEWLINES_COMMA_TAB, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0, max = skuSplit.Length; i < max; i += 2)
        {
            string sku = "" + skuSplit[i];
            float p = float.Parse(skuSplit[i + 1], System.Globalization.CultureInfo.InvariantCulture);
#if UNITY_IOS && !SPIN_IT_CHEAP
            if (p >= 100.0f)
            {
                ZENLANIX.Debug.Log("IapHelper.ParseSkus: ERROR! throwing out sku over $100 for ios: " + sku);
                continue;
            }
#endif
            if (uniqueItems.Add(sku))
            {
                pricesOutput.Add(sku, p);
            }
            else
            {
                ZENLANIX.Debug.LogError("IapHelper.ParseSkus: ERROR! duplicate skus found, throwing out extra " + sku);
            }
        }
        return uniqueItems.ToArray();
    }
}
