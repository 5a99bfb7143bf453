/*
 * Downloads the current user's focus-group products once the game is ready, turns them into models
 * on a hard task and saves them. The constructor resolves controllers and server APIs and starts
 * WaitCoroutine, which first obtains the model manager and then polls every frame until MustWait
 * clears before sending the products request. ProcessFocusGroupData parses the products,
 * modifications, prices and link records from the answer, waits for OperationAllowanceContainer to
 * allow updates, and then writes them into the locked model manager. OnProcessingCompleted asks
 * the manager to save. Request errors, a missing products key and the save result all end in
 * OnProductsUpdated, which sets the two public flags that callers poll.
 */
using System.Collections;
using Assets.Modules.utils;
using Assets.modules.ServerApi;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using System.Collections.Generic;
using Sales;
using Assets.scripts.moduleImplementations.ServerApi;
using Assets.scripts.Controllers.UserProfileControllers;

namespace FocusGroups
{
	public class FocusGroupProductsLoader
	{
		//time in milliseconds
		public const int ALLOWANCE_CHECK_INTERVAL = 1000;
	
		FocusGroupController focusGroupController;
		IUserProfileController userProfile;

		CommonFocusGroupsServerApi fgApi;
		CommonAuthorizationServerApi authApi;

		AbstractGEManager gem;
		AbstractGEModelManager modelManager;

		public FocusGroupProductsLoader()
		{
			IsCompleted = false;
			IsCompletedSuccessfull = false;
	
			focusGroupController = ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController;

			userProfile = ComponentProvider.GetProviderComponent(typeof(IUserProfileController)) as UserProfileController;

			BaseServerApiManager serverApi = ComponentProvider.GetProviderComponent(typeof(IServerApiManager)) as BaseServerApiManager;
			fgApi = serverApi.GetServerApi(typeof(CommonFocusGroupsServerApi)) as CommonFocusGroupsServerApi;
			authApi = serverApi.GetServerApi(typeof(CommonAuthorizationServerApi)) as CommonAuthorizationServerApi;

			// Loading starts from the constructor, so creating an instance is enough to begin the
			// whole sequence.
			CoroutineRunner.ImmortalInstance.StartCoroutine(WaitCoroutine());
		}

		public bool IsCompleted { get; private set; }
		public bool IsCompletedSuccessfull { get; private set; } // valid only if IsCompleted == true

		/// <summary>
		/// All of these must pass before loading: the model manager is present and loaded, internet
		/// is verified, the auth session is open, the focus group controller is loaded and no
		/// dialogue conversation is active. Any one failing keeps the coroutine waiting.
		/// </summary>
		bool MustWait{ get{ return  modelManager == null || 
				                            !modelManager.IsLoaded ||
				                            InternetReachabilityVerifier.Instance == null ||
				                            InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified ||
				                            authApi.CurrentSessionState != SessionState.Opened ||
				                            !focusGroupController.IsLoaded ||
			(PixelCrushers.DialogueSystem.DialogueManager.HasInstance && PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive);}
		}

		OperationAllowanceContainer OperationAllowanceContainer
		{
			get
			{
				// Looked up on every access; when it is null, ProcessFocusGroupData skips the
				// allowance wait.
				return (ComponentProvider.GetProviderComponent(typeof(OperationAllowanceContainer))) as OperationAllowanceContainer;
			}
		}

		IEnumerator WaitCoroutine()
		{
			gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
			// The loop yields before the first getModelManager call, so the manager is fetched
			// from the next frame on. A null gem ends the coroutine, nothing is loaded and
			// IsCompleted stays false.
			while (modelManager == null)
			{
				yield return null;
				if (gem == null)
				{
					yield break;
				}
				modelManager = gem.getModelManager();
			}

			// Checked once per frame with no timeout.
			while (MustWait)
			{
				yield return null;
			}

			LoadFocusGroupProducts();
		}
	
		void LoadFocusGroupProducts()
		{
			// The focus group id comes from the profile's productsFocusGroup, converted with
			// ToString.
			fgApi.GetFocusGroupProducts(userProfile.UserProfile.FocusGroup.productsFocusGroup.ToString(), OnFocusGroupReceived, OnError);
		}

		void OnError(Assets.modules.ServerApi.ServerApiError serverApiError)
		{
            // A null error returns without calling OnProductsUpdated, so IsCompleted stays false
            // in that case.
            if (serverApiError == null)
            {
                DebugConsole.Log("ServerApiError is null", UnityEngine.LogType.Error, true);
                return;
            }

            DebugConsole.Log("Failed to get fg products: " + serverApiError, UnityEngine.LogType.Error, true);

            OnProductsUpdated(false);
        }

        void OnFocusGroupReceived(JSONNode data)
		{  
			// Both a missing key and a null value are treated as a failed update.
			if (!data.ContainsKey("products") || data["products"] == null)
            {
                DebugConsole.Log("Server answer doesnt have products", UnityEngine.LogType.Error, true);

                OnProductsUpdated(false);
				return;
			}

			RunProductsProcessing(data);
		}


		void RunProductsProcessing(JSONNode data)
		{
			// ProcessFocusGroupData receives data as its argument, and OnProcessingCompleted runs
			// when it finishes.
			HardTaskManager.runHardTask(ProcessFocusGroupData, OnProcessingCompleted, data);
		}

		/// <summary>
		/// Processing object in separate thread, so should be 
		/// prepared to safe multithread use.
		/// All models should be loaded/unloaded here without having any business logic inside.
		/// </summary>
		object ProcessFocusGroupData(object jsonObject)
		{
			JSONNode data = jsonObject as JSONNode;

			GEModelJsonModelProviderStrategy geModelStrategy = new GEModelJsonModelProviderStrategy();

            List<object> products = geModelStrategy.LoadModels(typeof(ProductModel), data["products"]);

            // load modifications from json
            JSONArray modificationsJson = new JSONArray();
            JSONArray modProdLinkJson = new JSONArray();
            JSONArray ingameProdLinkJson = new JSONArray();
			JSONArray priceModsJson = new JSONArray();
			// Flattens the nested records of every product. Modifications and in-game price
			// modifications both go into modificationsJson, while each one's link object goes to
			// its own array. For example, a product with two modifications and one in-game price
			// modification adds three entries to modificationsJson, two to modProdLinkJson and one
			// to ingameProdLinkJson.
			foreach (JSONNode productJson in data["products"].Childs)
			{
				if(productJson["modifications"]!=null)
				{
					foreach (JSONNode modJson in productJson["modifications"].Childs)
					{
						modificationsJson.Add(modJson);
						// The link record is the product_modification child of each modification.
						modProdLinkJson.Add(modJson["product_modification"]);
					}
				}

				if(productJson["ingamePriceModifications"]!=null)
				{
					foreach (JSONNode mod in productJson["ingamePriceModifications"].Childs)
					{
		                modificationsJson.Add(mod);
		                ingameProdLinkJson.Add(mod["ingame_price_modification"]);
	            	}
				}

				if(productJson["productPrices"] != null)
				{
					foreach (JSONNode priceJson in productJson["productPrices"].Childs)
	                {
	                    priceModsJson.Add(priceJson);
	                }
				}
	        }

	        UDModification_Json_ModelProviderStrategy udModificationStrategy = new UDModification_Json_ModelProviderStrategy();
	        // UDModification records use their own strategy so that model_id and field_value or
	        // field_delta are read.
	        List<object> modifications = udModificationStrategy.LoadModels(typeof(UDModification), modificationsJson);
			List<object> priceMods = geModelStrategy.LoadModels (typeof(ProductPriceModel), priceModsJson);

			// Process ProductModificationLinkModels and ProductInGameCurrencyLinkModel
	        List<object> modProdLinks = geModelStrategy.LoadModels(typeof(ProductModificationLinkModel), modProdLinkJson);
	        List<object> ingameProdLinks = geModelStrategy.LoadModels(typeof(ProductInGameCurrencyLinkModel), ingameProdLinkJson);	

            DebugConsole.Log("FG products loader: Loaded " + products.Count + " products, and " + modifications.Count + " modifications");

			// wait untill all conditions are satisfied
			OperationAllowanceContainer operAllowance = this.OperationAllowanceContainer;
			// Blocks this processing thread and sleeps one interval per check until no popup is
			// opened or opening.
			while (operAllowance != null && !operAllowance.IsProductsUpdateAllowed)
			{
				System.Threading.Thread.Sleep(ALLOWANCE_CHECK_INTERVAL);
			}
			
			try
			{
				// The finally block makes sure UnlockModels runs even if an add or LinkModels
				// throws.
				modelManager.LockModels();

                modelManager.AddOrUpdateModels(typeof(ProductModificationLinkModel), modProdLinks);
                modelManager.AddOrUpdateModels(typeof(ProductInGameCurrencyLinkModel), ingameProdLinks);
				modelManager.AddOrUpdateModels(typeof(ProductPriceModel), priceMods);
				modelManager.AddOrUpdateModels(typeof(UDModification), modifications);
                // Products are merged by name while the other four kinds use AddOrUpdateModels,
                // and LinkModels runs only after all five kinds are written.
                modelManager.AddOrUpdateModelsByName(typeof(ProductModel), products);

				modelManager.LinkModels();
            }
			finally
			{
				modelManager.UnlockModels();
			}

			return null;
		}

		void OnProcessingCompleted(object whatever)
		{
			// Without a model manager, neither a save nor OnProductsUpdated happens, so
			// IsCompleted stays false.
			if (modelManager == null)
				return;

			// Subscribes before SaveModels so that the completion event is caught even if it fires
			// during the call.
			modelManager.OnModelsSavingComplete += OnSavingCompleted;
			modelManager.SaveModels();
		}

        void OnSavingCompleted(bool result)
        {
            if (modelManager != null)
            {
                // Unsubscribing keeps later saves from calling this handler again.
                modelManager.OnModelsSavingComplete -= OnSavingCompleted;
            }

            if (result)
            {
                DebugConsole.Log("Saving completed", UnityEngine.LogType.Log, true);
            }
            else
            {
                DebugConsole.Log("Saving failed", UnityEngine.LogType.Error, true);
            }

            OnProductsUpdated(result);
        }

        void OnProductsUpdated(bool result)
        {
            IsCompleted = true;
            IsCompletedSuccessfull = result;
        }
    }
}
