/*
 * After the scene loader reports success, checks whether the player's focus group is in the listed
 * set. If it is, a reset popup opens that offers a reward tiered by the player's real-money
 * spending. Accepting clears several SQLite tables and most PlayerPrefs, then reloads user data.
 * The first loading event after that starts a coroutine that requests a change to newFGId on the
 * server and switches the local focus group. The coroutine waits until the controller has loaded
 * and the profile reports the new id. It then grants the tiered reward plus unlimited lives,
 * unlocks the GUI and presses the loader's play button when one exists.
 */
using SQLite;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.gameModules;
using Assets.Modules.PopupManager;
using GEM;
using UnityEngine;

public class NonRelevantFGDropper : MonoBehaviour
{
	private const string FG_UPDATE_REWARD_EVENT_NAME = "fg_update_reward";
	private const string UNLIM_LIVES_REWARD = "life_unlim_24h";

	[SerializeField]
	private BillingModule.ProductController productController;
	string popupResource = "ZeroingOutProgress/ZeroingOutProgress";

	/// <summary>
	/// Focus group id sent to the server and switched to locally, and awaited in the coroutine.
	/// </summary>
	private string newFGId = "28";

	/// <summary>
	/// Profile focus group ids that trigger the reset. The ids are compared as strings.
	/// </summary>
	private  HashSet<string> nonRelevantFG = new HashSet<string>
	{
		"1",
		"3",
		"7",
		"10",
		"14",
		"15",
		"16",
		"17",
		"18",
		"19",
		"20",
		"21",
		"22",
		"25"
	};

	/// <summary>
	/// Resolved through SceneComponentProvider on every access.
	/// </summary>
	private Loader loader {
		get { return SceneComponentProvider.GetComponent(typeof(Loader)) as Loader; }
	}

	void Awake()
	{
		// Subscribes in Awake so the handler is attached before loading completes.
		loader.successLoadingEventHandler += LoadingSuccess;
	}

	private void LoadingSuccess ()
	{
		string FG = Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId;
		if (nonRelevantFG.Contains(FG))
		{
			// The reward shown in the popup and the one granted later are each computed by calling
			// CalculateUSDSpent separately.
			string reward = GetVariativeRewardProduct(CalculateUSDSpent());
			Singleton<PopupManager>.Instance.OpenPopup(popupResource, p => (p as DropProgressPopup).Init(OnDropAccepted, reward));
		}
	}

	private void OnDropAccepted ()
	{
		Debug.LogError("Drop accepted");
		Singleton<PopupManager>.Instance.LockGui(false);
		DropAllProgress(()=> 
		{
			StartCoroutine(SwitchFGCoroutine());
		});
	}

	private void DropAllProgress (System.Action onDrop)
	{
		Debug.LogError("Drop progress started");
		// Tables are cleared before user data is reloaded further down, so the reload reads the
		// emptied tables.
		DropDatabases();
		RefillPlayerPrefs();

		CommonGEManager GEmanager = (CommonGEManager) ComponentProvider.GetProviderComponent(typeof(CommonGEManager));
		// The handler is attached before ReloadUserData is called and runs onDrop only for the
		// first loading event.
		bool dropHandled = false;
		// The handler stays subscribed after the first event and returns immediately on later
		// ones.
		GEmanager.loadingEventHandler += (why, ever) => {
			if (dropHandled)
				return;
			dropHandled = true;
			if (onDrop != null)
				onDrop ();
		};
		GEmanager.ReloadUserData();

	}

	private void RefillPlayerPrefs ()
	{
		// Both values are read before DeleteAll and written back afterwards. All other keys are
		// removed.
		string deviceId = PlayerPrefs.GetString("DeviceID");
		string terms = PlayerPrefs.GetString("TermsPrefKey");
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("DeviceID", deviceId);
		PlayerPrefs.SetString("TermsPrefKey", terms);
		PlayerPrefs.Save();
	}

	private void DropDatabases ()
	{
		//Drop tables
		ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(DBFileNames.FbOfflineUds);
		//Drop quests
		try
		{
			db.ExecuteNonQuery("DELETE FROM quests");
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		//Drop levels
		try
		{	
			db.ExecuteNonQuery("DELETE FROM lvls");
		} 
		catch(System.Exception e)
		{
			Debug.LogException(e);
		}
		//Drop resources
		try
		{
			db.ExecuteNonQuery("DELETE FROM resources");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		//Drop hints
		try
		{
			db.ExecuteNonQuery("DELETE FROM hints");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		//Drop IsoObjects
		try
		{
			db.ExecuteNonQuery("DELETE FROM isoObjects");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		//Drop offers
		try
		{
			db.ExecuteNonQuery("DELETE FROM offers");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}


		//Drop sync modifications
		db = SqliteDatabaseManager.Instance.GetDatabase("unsynced.sqlite"); 
		try
		{
			// Clears pending sync modifications in a separate database file.
			db.ExecuteNonQuery("DELETE FROM modifications");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}


		//Drop events
		db = SqliteDatabaseManager.Instance.GetDatabase("events.sqlite"); 
		try
		{
			// Clears stored event data in a third database file.
			db.ExecuteNonQuery("DELETE FROM event_data");
		} 
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	private IEnumerator SwitchFGCoroutine ()
	{
		Debug.LogError("Drop progress started");
		// Set before the server call and the local switch below.
		Singleton<UserProfileController>.Instance.UserProfile.QuestFocusGroupChangeAllowed = true;
		BaseServerApiManager apiManager = (BaseServerApiManager) ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
		CommonFocusGroupsServerApi fgApi = (CommonFocusGroupsServerApi) apiManager.GetServerApi(typeof(CommonFocusGroupsServerApi));
		// The server request sends both the new id and the current profile id. The callbacks only
		// log the outcome.
		fgApi.ChangeFG(new ServerApiCallbacks(SwitchFGSuccess, SwitchFGError),
			newFGId, Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId);

		FocusGroups.FocusGroupController fgController = ComponentProvider.GetProviderComponent(typeof(FocusGroups.FocusGroupController)) as FocusGroups.FocusGroupController;

		fgController.SwitchFocusGroup(newFGId);

		// Polls once per frame until the controller reports loaded.
		while(!fgController.IsLoaded)
			yield return null;

		// Waits until the profile itself carries the new id, independent of the server callback.
		while(Singleton<UserProfileController>.Instance.UserProfile.FocusGroupId != newFGId)
			yield return null;

		Debug.LogError("Try give reward");

		// The tiered kit is granted first, then the unlimited-lives product.
		GiveReward(GetVariativeRewardProduct(CalculateUSDSpent()));
		GiveReward (UNLIM_LIVES_REWARD);

		// When no SimpleLoaderView is found, only the GUI unlock happens.
		SimpleLoaderView loader = GameObject.FindObjectOfType<SimpleLoaderView>();
		Singleton<PopupManager>.Instance.UnlockGui(false);
		if (loader != null)
			loader.OnPlayButtonClicked();
	}

	private void SwitchFGSuccess (JSONNode json)
	{
		DebugConsole.Log("Switching FG success :: " + json.ToString());
	}

	private void SwitchFGError (ServerApiError error)
	{
		DebugConsole.Log("SwitchFG server error :: " + error.Description);
	}

	private void GiveReward (string productName)
	{
		var geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
		CommonGEModelManager manager = (CommonGEModelManager) geManager.getModelManager();
		ProductModel product = null;
		product = 
			manager.getModelByName(typeof(ProductModel), productName) 
			as ProductModel;

		// Falls back to a legacy product when no ProductModel has that name. If both lookups fail,
		// the reward is skipped.
		if (product == null)
			product = NewAwardPopup.TryCreateLegacyProduct(productName);

		if (product == null)
		{
			DebugConsole.Log("Couldnt find product for :: " + productName);
			return;
		}

		// PurchaseProduct returns without buying when the controller reports that the purchase is
		// not available, but the event below is still sent.
		PurchaseProduct(product);

		UnityUtils.GameEventModule.GameEventManager eventManager = ComponentProvider.GetProviderComponent(typeof (UnityUtils.GameEventModule.GameEventManager))
			as UnityUtils.GameEventModule.GameEventManager;
		UnityUtils.GameEventModule.GameEventsArgs args = new UnityUtils.GameEventModule.GameEventsArgs(null);
		args.SetArg(productName, product.name);
		// The event argument is keyed by the requested name and holds the model's name.
		eventManager.Notify(eventManager.RegisterGameEvent(FG_UPDATE_REWARD_EVENT_NAME), args, false);
	}

	private void PurchaseProduct(ProductModel product)
	{
		productController.Product = product;
		if (!productController.IsPurchaseAvailable()) 
			return;
		productController.TryPurchseProduct();
	}

	private string GetVariativeRewardProduct(float spent)
	{
		// Example tiers: 0 spent gives kit_pack_2, 10 gives kit_pack_4, 15 gives kit_pack_5, and
		// 50 or more gives kit_pack_6.
		if (spent <= 0f)
			return "kit_pack_2";
		if (spent < 15f)
			return "kit_pack_4";
		if (spent < 50f)
			return "kit_pack_5";
		else
			return "kit_pack_6";
	}

	/// <summary>
	/// Price strings are expected as "amount CURRENCY", for example "4.99 eur". The amount is
	/// parsed by BillingManager.TryParsePrice. Strings that fail to parse are logged
	/// and counted as 0.
	/// </summary>
	private float CalculateUSDSpent ()
	{
		var purchases = Singleton<UserProfileController>.Instance.UserProfile.PurchaseModels;
		float result = 0f;

		for (int i = 0; i < purchases.Count; i++)
		{
			// Only purchases flagged as real-price are counted.
			if (purchases [i].IsRealPrice) 
			{
				// Only the first two space-separated parts are used. The currency code is
				// upper-cased before conversion, so "eur" becomes "EUR".
				string[] splittedPrice = purchases [i].Price.Split(' ');
				float price;
				if (splittedPrice.Length >= 2 && BillingModule.BillingManager.TryParsePrice(splittedPrice[0], out price))
					result += BillingModule.BillingManager.ConvertToUSD(splittedPrice [1].ToUpper(), price);
				else 
					DebugConsole.Log("Unable to parse parse price. Product :: " + purchases [i].Product
						+ " :: Price :: " + purchases [i].Price);
			}
		}

		return result;
	}
}
