/*
 * Serializable record of an asset's short name, full path and the asset bundle that holds it; the
 * default constructor sets all three to empty strings.
 */
using System;

[Serializable]
public class PathAndBundleNamePair
{
    public string shortName;
    public string fullPath;
    public string assetBundleName;

    public PathAndBundleNamePair()
    {
        shortName = string.Empty;
        fullPath = string.Empty;
        assetBundleName = string.Empty;
    }

    public PathAndBundleNamePair(string shortName, string fullPath, string assetBundleName)
    {
        this.shortName = shortName;
        this.fullPath = fullPath;
        this.assetBundleName = assetBundleName;
    }
}
