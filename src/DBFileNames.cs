/// <summary>
/// Names of the data files shipped in StreamingAssets and copied to the sandbox under the same
/// name. The editor export writes "_" + name and copies it back without the prefix.
/// </summary>
public static class DBFileNames
{
    /// <summary>
    /// Game models as SQLite tables (editor local mode and mobile export); the game reads gems.txt.
    /// </summary>
    public const string Gems = "gems.db";
    /// <summary>
    /// Legacy per-level boards (inGameModels), used by the editor and level cloning.
    /// </summary>
    public const string Levels = "levels.db";
    /// <summary>
    /// Boards of every level variant (inGameModels), looked up by selector name.
    /// </summary>
    public const string AdaptivityLevels = "adaptivity_levels.db";
    /// <summary>
    /// User data; never recopied from the bundle.
    /// </summary>
    public const string FbOfflineUds = "offline_uds.db";
    /// <summary>
    /// User profile; never recopied from the bundle.
    /// </summary>
    public const string UserProfile = "user_profile.db";
    public const string OffersJson = "offers.json";
    public const string PreffsJson = "preffs.json";
    public const string VersionsJson = "versions.json";
}
