/// <summary>
/// Names of the content packs on the content server and in the download cache: theme packs live
/// in packages/&lt;version&gt;/&lt;theme&gt;/, promo packs in promos-2/&lt;version&gt;/&lt;promo&gt;/, and a pack's file
/// name carries its platform and, for promos, its art scale.
/// </summary>
public static class AssetBundleUtility
{
    // Earlier versions of both folders are deleted by DownloadManager.
    const string PACKAGES_FOLDER = "packages/6";
    const string PROMOS_FOLDER = "promos-2/4";
    const string EXTENSION = ".unity3d";

    /// <summary>
    /// The pack's path: its folder, then name[_variant]_platform[_scale].unity3d (platform
    /// defaults to the running one).
    /// </summary>
    public static string GetAssetBundleFileName(string name, string variant = null, string platform = null, bool isPromo = false, string scale = null)
    {
        if (string.IsNullOrEmpty(platform))
        {
            platform = HelperMethods.Platform;
        }
        string file = name;
        if (!string.IsNullOrEmpty(variant))
        {
            file += "_" + variant;
        }
        file += "_" + platform.ToLowerInvariant();
        if (!string.IsNullOrEmpty(scale))
        {
            file += "_" + scale;
        }
        return GetAssetBundleFolder(name, isPromo) + "/" + file + EXTENSION;
    }

    public static string GetAssetBundleFolder(string name, bool isPromo)
    {
        return (isPromo ? PROMOS_FOLDER : PACKAGES_FOLDER) + "/" + name;
    }
}
