/// <summary>
/// All constants in project. This class similar with ScriptableObject.
/// </summary>
public class ConstantsModel
{
    // <----- Default state ----->
    /// <summary>
    /// Number of first bonus level by default.
    /// </summary>
    public const int BaseLvlNumber = 0;

    /// <summary>
    /// GroupId in social network by default.
    /// </summary>
    public const string GroupId = "YOUR_GROUP_ID";

    /// <summary>
    /// GroupId in social network games.
    /// </summary>
    public const string GamesGroupId = "YOUR_GAMES_GROUP_ID"; // Only for vk.

    /// <summary>
    /// Maximal width of field in-game. By default this value = 12.
    /// </summary>
    public const int FieldInGameMaxWidth = 12;

    /// <summary>
    /// Maximal height of field in-game. By default this value = 9.
    /// </summary>
    public const int FieldInGameMaxHeight = 9;

    /// <summary>
    /// Prefix of IAP product id by default.
    /// </summary>
    public const string IAPPrefix = "tropical.";

    /// <summary>
    /// Default name for IOS.
    /// </summary>
    public const string IOSDefaultName = "Tropical";

    /// <summary>
    /// Release bundle name for IOS release version.
    /// </summary>
    public const string IOSReleaseBundleName = "com.example.tropical";

    /// <summary>
    /// If true win popup always will be shown, otherwise popup will shown before current max lvl unlocked, after win will be levelselector.
    /// </summary>
    public const bool AlwaysShowWinPopup = true;

    // <----- Application ID for social networks ----->
    /// <summary>
    /// Application id for vk.
    /// </summary>
    public const string VKAppId = "YOUR_VK_APP_ID";

    /// <summary>
    /// Host for recting to VK operations.
    /// </summary>
    public const string VKHostURL = "http://vk.game-host.example";

    /// <summary>
    /// Application id for odnoklasniki.
    /// </summary>
    public const string OKAppId = "YOUR_OK_APP_ID";

    /// <summary>
    /// Public application key for odnoklasniki.
    /// </summary>
    public const string OKPublicAppKey = "YOUR_OK_PUBLIC_APP_KEY";

    /// <summary>
    /// Secret application id for odnoklasniki.
    /// </summary>
    public const string OKSecretAppKey = "YOUR_OK_SECRET_APP_KEY";

    /// <summary>
    /// Host for redirecting to Ok operations.
    /// </summary>
    public const string OKHostURL = "http://ok.game-host.example";

    /// <summary>
    /// Host for redirecting to Fb operations.
    /// </summary>
    public const string FBHostURL = "http://fb.game-host.example";

    // <----- Build scripts ----->
    /// <summary>
    /// iOSArchiveKey constant string.
    /// </summary>
    public const string IOSArchiveKey = "iOSArchiveKey";

    /// <summary>
    /// Preferences store string.
    /// </summary>
    public const string BuildVersionPrefStr = "BuildVersionIOS";

    /// <summary>
    /// Preferences store sttring.
    /// </summary>
    public const string BuildBundleNamePrefStr = "BuildBundleNameIOS";
    // <----- Server ----->
    /// <summary>
    /// DEBUG server URL.
    /// </summary>
    public const string DEBUG_SERVER_URL = "http://dev.game-server.example";

    /// <summary>
    /// RELEASE server URL.
    /// </summary>
    public const string RELEASE_SERVER_URL = "https://app.game-server.example";
    /// <summary>
    /// MIGRATION SERVER URL for debug.
    /// </summary>
    public const string MIGRATION_SERVER_URL = "http://dev.game-server.example:5161";
    /// <summary>
    /// MIGRATION SERVER URL for release.
    /// </summary>
    public const string MIGRATION_RELEASE_SERVER_URL = "http://app.game-server.example:5171";

    // <----- Scene names ----->
    /// <summary>
    /// Preloader scene name.
    /// </summary>
    public const string SCENE_PRELOADER = "pc_preloader";
    /// <summary>
    /// InGame scene name.
    /// </summary>
    public const string SCENE_INGAME = "pc_inGame 1";
    /// <summary>
    /// Lobby (Level Selector) scene name.
    /// </summary>
    public const string SCENE_LOBBY = "pc_levelSelectorMobile";
    /// <summary>
    /// Downloading scene name.
    /// </summary>
    public const string SCENE_DOWNLOADING = "downloading";
    /// <summary>
    /// Cafe scene name.
    /// </summary>
    public const string SCENE_CAFE = "pc_Cafe";
}
