using System.Collections.Generic;

/// <summary>
/// Repairs applied to a player's save when it is loaded.
/// </summary>
public static class FixUser
{
    const string RESET_FREE_SPINS_FIX_KEY = "fix_user_reset_free_spins_1";

    /// <summary>
    /// Purchase counts saved under a store-prefixed sku ("twd.coins1") are moved to the plain sku
    /// ("coins1"), adding to what is already there.
    /// </summary>
    public static void RemovePurchasedSkuPrefixes(PersistedData pd)
    {
        if (pd == null || pd.purchasedSkus == null || string.IsNullOrEmpty(IapManager.REAL_SKU_PREFIX))
        {
            return;
        }

        List<string> prefixed = new List<string>();
        foreach (KeyValuePair<string, int> kvp in pd.purchasedSkus)
        {
            if (kvp.Key != null && kvp.Key.StartsWith(IapManager.REAL_SKU_PREFIX))
            {
                prefixed.Add(kvp.Key);
            }
        }

        for (int i = 0; i < prefixed.Count; i++)
        {
            string sku = prefixed[i].Substring(IapManager.REAL_SKU_PREFIX.Length);
            int count = pd.purchasedSkus[prefixed[i]];
            pd.purchasedSkus.Remove(prefixed[i]);

            int existing;
            pd.purchasedSkus.TryGetValue(sku, out existing);
            pd.purchasedSkus[sku] = existing + count;
        }
    }

    /// <summary>
    /// Clears the free spins stored per machine, once per save (a mark in the save's key/value
    /// collection records that it was done).
    /// </summary>
    public static void ResetFreeSpins(PersistedData pd)
    {
        if (pd == null || pd.genericKeyValueCollection == null)
        {
            return;
        }
        bool done;
        if (pd.genericKeyValueCollection.TryGetBool(RESET_FREE_SPINS_FIX_KEY, out done) && done)
        {
            return;
        }
        SlotMachineModel.ResetFreeSpins(pd);
        pd.genericKeyValueCollection.Set(RESET_FREE_SPINS_FIX_KEY, true);
    }
}
