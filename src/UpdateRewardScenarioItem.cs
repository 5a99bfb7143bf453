/*
 * Grants a one-time reward when the game starts on a newer app version. Start waits for
 * UserDataBinder, compares the app version with the highest versions stored in prefs and in the
 * user profile, and sets needToGiveReward. Scenario code then calls CheckCondition and Execute,
 * which records the current version in both places, buys the reward product and opens the update
 * info popup.
 */
using System;
using System.Collections;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.Lobby;
using BillingModule;
using GEM;
using UnityEngine;
using UnityUtils.GameEventModule;
using Version = System.Version;

/// <summary>
/// Награда за обновление игры
/// </summary>
public class UpdateRewardScenarioItem : AbstractScenarioItem
{
	/// <summary>
	/// Set only by WaitForPersistentPrefsAndInit, so CheckCondition stays false until prefs are
	/// loaded and the comparison has run.
	/// </summary>
	private bool needToGiveReward;

    [SerializeField] private ProductController productController;
    private const string REGULAR_UPDATE_REWARD = "reward_update";
    private const string HIGHER_USER_APP_VERSION_KEY = "higherUserAppVersion";
    private const string UPDATE_REWARD_EVENT_NAME = "regularUpdateRewardEvent";

    private string updateRewardPopup = "UpdateInfoPopup/UpdateInfoPopup";

    public override bool CheckCondition()
	{
        return needToGiveReward;
    }

	public override void Execute()
	{
	    if (!needToGiveReward) return;

	    // Cleared first so a second Execute does nothing; saving the current version in profile
	    // and prefs makes the next start see no newer version.
	    needToGiveReward = false;
	    UserProfileController.Instance.UserProfile.higherUserAppVersion = Application.version;
	    UserProfileController.Instance.UserProfile.SaveUserProfile();
	    UserDataBinder.Instance.SavePrefsModifications(HIGHER_USER_APP_VERSION_KEY, Application.version);
	    GiveReward(REGULAR_UPDATE_REWARD);
	    PopupManager.Instance.OpenPopup(updateRewardPopup);
	}

    void Start()
    {
        StartCoroutine(WaitForPersistentPrefsAndInit());
    }

    private IEnumerator WaitForPersistentPrefsAndInit()
    {
        while (!UserDataBinder.Instance.IsInited)
	    {
	        yield return null;
	    }

        Version lastVersion = GetLastVersion();
        Version currentVersion = GetCurrentVersion();
        Version currentUPVersion = GetCurrentUPVersion();

        // Any unparsable version leaves the flag false, so no reward is given.
        if (lastVersion == null || currentVersion == null || currentUPVersion == null) yield break;

	    // Example: prefs and profile both hold 1.4 and the app is 1.5, so the reward is due; after
	    // Execute both hold 1.5 and it is not. Empty stored values count as 0.0, so any parsable
	    // app version beats them.
	    if  (currentVersion > lastVersion && currentUPVersion < currentVersion)
	    {
	        needToGiveReward = true;
        }
    }

    private Version GetLastVersion()
    {
        string lastVersionString = UserDataBinder.Instance.GetString(HIGHER_USER_APP_VERSION_KEY, string.Empty);
        Version lastVersion = null;
        try
        {
            // System.Version needs at least major and minor parts, so a bare number such as "5"
            // also throws and ends up as null.
            lastVersion = !string.IsNullOrEmpty(lastVersionString) ? new Version(lastVersionString) : new Version(0, 0);
        }
        catch (Exception e)
        {
            DebugConsole.Log(new Exception("Failed to parse version " + lastVersionString, e), false);
        }

        return lastVersion;
    }

    private Version GetCurrentVersion()
    {
        Version currentVersion = null;
        try
        {
            currentVersion = new Version(Application.version);
        }
        catch (Exception e)
        {
            DebugConsole.Log(new Exception("Failed to parse version " + Application.version, e), false);
        }

        return currentVersion;
    }

    private Version GetCurrentUPVersion()
    {
        var currentUpVersionString = UserProfileController.Instance.UserProfile.higherUserAppVersion;
        Version currentUPVersion = null;
        try
        {
            currentUPVersion = string.IsNullOrEmpty(currentUpVersionString)
                ? new Version(0, 0)
                : new Version(currentUpVersionString);
        }
        catch (Exception e)
        {
            DebugConsole.Log(new Exception("Failed to parse version " + currentUpVersionString, e), false);
        }

        return currentUPVersion;
    }

    /// <summary>
    /// Looks the product up by name among the game event models, falling back to a legacy product;
    /// if neither exists nothing is bought or announced.
    /// </summary>
    private void GiveReward(string productName)
    {
        AbstractGEManager geManager =
            (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        CommonGEModelManager gemModelManager = (CommonGEModelManager)geManager.getModelManager();
        ProductModel product = null;

        product = gemModelManager.getModelByName(typeof(ProductModel), productName) as ProductModel;
        if (product == null)
            product = NewAwardPopup.TryCreateLegacyProduct(productName);

        if (product == null)
        {
            DebugConsole.Log("Couldnt find product for :: " + productName);
            return;
        }

        PurchaseProduct(product);

        GameEventManager gameEventManager =
            ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
        GameEventsArgs arg = new GameEventsArgs(null);
        // The argument key is the product name passed in, with the model's name as its value.
        arg.SetArg(productName, product.name);
        gameEventManager.Notify(gameEventManager.RegisterGameEvent(UPDATE_REWARD_EVENT_NAME), arg);
    }

    private void PurchaseProduct(ProductModel product)
    {
        productController.Product = product;
        // An unavailable purchase is skipped silently; GiveReward still sends the reward event
        // afterwards.
        if (!productController.IsPurchaseAvailable()) return;

        productController.TryPurchseProduct();
    }
}
