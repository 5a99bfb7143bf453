/*
 * Connects Unity IAP to the billing module's provider events. Initialize starts a coroutine that
 * waits for the game-model manager to load. It then registers each whitelisted ProductModel with
 * the store and calls UnityPurchasing.Initialize, with this object as the listener. OnInitialized
 * keeps the store controller and copies store prices into the product models. OnInitializeFailed
 * schedules another initialization after waiting up to 5 seconds for a verified connection.
 * Purchases go through BuyProduct, and ProcessPurchase checks the receipt before reporting
 * completion or failure. Until OnInitialized runs, storeController is null, so buying and price
 * lookups do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using BillingModule;
using BillingModule.Price;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityUtils.GameEventModule;

namespace BillingModule.BiilingProviders
{
public class UnityBillingProvider: BaseBillingProvider, IStoreListener
{
    /// <summary>
    /// Caps the retries in WaitForGEM. Each try is followed by a 5-second wait, so ten
    /// NullReferenceExceptions in a row take about 50 seconds before it gives up.
    /// </summary>
    private const int MAX_INIT_ATTEMPTS = 10;
	private IStoreController storeController;
	private AbstractGEManager gem;
	private AbstractGEModelManager geModelManager;
	private bool initialized;
	private string initializationResult = string.Empty;

    /// <summary>
    /// Only models whose ProductName is in this set are registered with the store. Other models are
    /// skipped, so BuyProduct and FillProductPrice find no store product for them.
    /// </summary>
    HashSet<string> allowsProducts = new HashSet<string>()
    {
        "gold_pack_1",
        "gold_pack_2",
        "gold_pack_3",
        "gold_pack_4",
        "gold_pack_5",
        "gold_pack_6",
        "first_special_offer",
        "first_special_offer_crossed",
        "kit_pack_1",
        "kit_pack_2",
        "kit_pack_3",
        "kit_pack_4",
        "kit_pack_5",
        "kit_pack_6",
        "offer_wlo1",
        "offer_wlo2",
        "offer_wlo3",
        "offer_sp",
        "offer_ba",
        "offer_bb",
        "offer_bc",
        "offer_moa",
        "offer_mob",
        "offer_moc",
        "offer_lo",
        "offer_hoa",
        "offer_ho",
        "offer_mo",
        "offer_hgo",
        "offer_hgoa",
        "offer_hgob",
        "offer_hgoc",
        "offer_nyo2",
        "offer_nyo3",
    };

	/// <summary>
	/// Becomes true only in OnInitialized; a failed store initialization leaves it false.
	/// </summary>
	public override bool IsInitialized
	{
		get
		{
			return initialized;
		}
	}

	/// <summary>
	/// Empty until the store answers, then "Success" or "Error: " followed by the failure reason.
	/// </summary>
	public override string InitializationResult
	{
		get
		{
			return initializationResult;
		}
	}

	public override void Initialize()
	{
		DebugConsole.Log("UnityBillingProvider::Initialize");
		base.Initialize();
		// Runs on the shared coroutine runner, which keeps running across scene changes.
		CoroutineRunner.ImmortalInstance.StartCoroutine(WaitForGEM());
	}

	//-------------------------------------------------------------------------
	IEnumerator WaitForGEM()
	{
		gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
		geModelManager = gem.getModelManager();
		// Polls once per frame until the model manager exists and reports loaded. gem is assumed
		// to be non-null here.
		while (geModelManager == null || !geModelManager.IsLoaded)
		{
			geModelManager = gem.getModelManager();
			yield return null;
		}
        int currentAttempt = 0;
        while (currentAttempt < MAX_INIT_ATTEMPTS)
        {
            // Only a NullReferenceException leads to a retry. Success breaks out at once, and any
            // other exception ends the coroutine.
            try
            {
                InitializePurchasing();
                break;
            }
            catch (NullReferenceException ex)
            {
                currentAttempt++;
                if (currentAttempt >= MAX_INIT_ATTEMPTS)
                {
                    DebugConsole.Log(ex, false, null, LogType.Exception);
                }
            }
            // Also runs after the last failed attempt, so the give-up message is logged one wait
            // later.
            yield return new WaitForSeconds(5);
        }
        if (currentAttempt >= MAX_INIT_ATTEMPTS)
        {
	        DebugConsole.Log("UnityBillingProvider::Failed to initialize due to nullref");
        }
    }

    //-------------------------------------------------------------------------
    void InitializePurchasing()
	{
		DebugConsole.Log("UnityBillingProvider::InitializePurchasing");
		ConfigurationBuilder cfgBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// Fetched again because the retry loop may call this well after the load check.
		geModelManager = gem.getModelManager();
		List<GEModel> products = geModelManager.getModels(typeof(ProductModel));
		int i;
		ProductModel mod;
		for (i = 0; i < products.Count; i++)
		{
			mod = (ProductModel)products[i];
		    if (!allowsProducts.Contains(mod.ProductName))
		        continue;
			// Each product is registered as Consumable. Google Play and the Facebook store use the
			// model name as the store ID, while the Apple App Store adds a prefix. For example,
			// "gold_pack_1" becomes "tropical.gold_pack_1" on Apple.
			cfgBuilder.AddProduct(mod.ProductName, ProductType.Consumable, new IDs()
			{
				{
					mod.ProductName,
					new string[1]
					{
						"GooglePlay"
					}
				},
				{
					mod.ProductName,
					new string[1]
					{
						"FacebookStore"
					}
				},
				{
					"tropical." + mod.ProductName,
					new string[1]
					{
						"AppleAppStore"
					}
				}
			});
		}
		// Asynchronous: the store answers later through OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, cfgBuilder);
	}

	public override void InitiatePurchase(IPurchasableProduct data)
	{
		BuyProduct(data.ProductName);
	}

	/// <summary>
	/// Starts with empty currency and value, so an uninitialized store or an unknown product
	/// returns empty strings. ProductInformationReady is raised synchronously before the method
	/// returns.
	/// </summary>
	public override IProductPrice GetProductPrice(IPurchasableProduct purchaseProduct)
	{
		var productPrice = new BaseProductPrice
		{
			CurrencyName = string.Empty,
			Value = string.Empty
		};
		FillProductPrice(purchaseProduct.ProductName, productPrice);
		OnProductInformationReady(purchaseProduct, productPrice,typeof(string));
		return productPrice;
	}

	private ProductModel GetProductModel(IPurchasableProduct purchaseProduct)
	{
		AbstractGEManager gem = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
		return gem.getModelManager().getModelByName(typeof(ProductModel), purchaseProduct.ProductName) as ProductModel;
	}

	/// <summary>
	/// Posts "UnibillProvider.successPurchasing" with the price, currency, transaction ID and
	/// receipt. The store ID fills both productId and productName. Nothing is posted when no
	/// GameEventManager component is found.
	/// </summary>
	private void TrackPurchase(Product p)
	{
		object o = ComponentProvider.GetProviderComponent(typeof(GameEventManager));
		if (o != null)
		{
			GameEventsArgs args = new GameEventsArgs(null);
			args.SetArg("realPriceValue", p.metadata.localizedPrice.ToString());
			args.SetArg("realPriceCurrency", p.metadata.isoCurrencyCode);
			args.SetArg("transactionId", p.transactionID);
			args.SetArg("reciept", p.receipt);
			args.SetArg("originalPurchaseJson", string.Empty);
			args.SetArg("productId", p.definition.id);
			args.SetArg("productName", p.definition.id);
			GameEventManager geMan = (GameEventManager)o;
			geMan.Notify(geMan.RegisterGameEvent("UnibillProvider.successPurchasing"), args, false);

		}
	}

	/// <summary>
	/// There are three outcomes. A valid receipt is tracked and then reported complete. If the
	/// validator throws StoreNotSupportedException, the purchase is reported complete without
	/// tracking. Any other validation exception reports a failure. Every path returns Complete,
	/// which tells Unity IAP the transaction is finished.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		bool validated = false;
		bool storeSupported = true;
		try
		{
			// Built from the Google Play and Apple tangle data and the app's bundle identifier.
			CrossPlatformValidator val = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			val.Validate(e.purchasedProduct.receipt);
			validated = true;
		}
		catch (StoreNotSupportedException e2)
		{
			storeSupported = false;
			DebugConsole.Log(e2, false, null, LogType.Log);
		}
		catch (Exception e2)
		{
			DebugConsole.Log(e2, false, null, LogType.Log);
		}
		if (validated)
		{
			try
			{
				// A tracking error is only logged and does not stop the completion report below.
				TrackPurchase(e.purchasedProduct);
			}
			catch (Exception e2)
			{
				DebugConsole.Log(e2, false, null, LogType.Log);
			}
		}
		else if (storeSupported)
		{
			DebugConsole.Log("Purchase receipt rejected: " + e.purchasedProduct.definition.id);
			OnPurchaseFailed(ProductToPurchasableProduct(e.purchasedProduct), typeof(string), BillingFailReasons.Unknown);
			return PurchaseProcessingResult.Complete;
		}
		OnPurchaseComplete(ProductToPurchasableProduct(e.purchasedProduct), typeof(string));
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// Only UserCancelled becomes a cancellation; every other store reason is reported as a failure
	/// with BillingFailReasons.Unknown.
	/// </summary>
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		if (p == PurchaseFailureReason.UserCancelled)
		{
			DebugConsole.Log("Purchase cancelled: " + i.definition.id);
			OnPurchaseCancelled(ProductToPurchasableProduct(i), typeof(string));
			return;
		}
		DebugConsole.Log("Purchase failed: " + i.definition.id);
		OnPurchaseFailed(ProductToPurchasableProduct(i), typeof(string), BillingFailReasons.Unknown);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Must be set before the loop, because GetProductPrice reads prices through
		// storeController.
		storeController = controller;
		List<GEModel> products = geModelManager.getModels(typeof(ProductModel));
		int i;
		ProductModel mod;
		IProductPrice price;
		for (i = 0; i < products.Count; i++)
		{
			mod = products[i] as ProductModel;
			// Also raises ProductInformationReady for each model. Models left out of the whitelist
			// get empty prices.
			price = GetProductPrice(mod);
			if (mod.Price == null)
			{
				// A model without a price gets one with id -1, named "AutocreatedPrice_" plus the
				// model's name.
				mod.Price = new ProductPriceModel(-1, "AutocreatedPrice_" + mod.name);
			}
			if (mod.Price != null)
			{
				mod.Price.currency = price.CurrencyName;
				mod.Price.price = price.NumericValue;
			}
		}
        initializationResult = "Success";
    	initialized = true;
	}

    //-------------------------------------------------------------------------
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		DebugConsole.Log("OnInitializeFailed InitializationFailureReason:" + error, LogType.Error, false);
		initializationResult = "Error: " + error.ToString();
        
		// Each failed attempt schedules another, so initialization keeps retrying with no count
		// limit.
		CoroutineRunner.ImmortalInstance.StartCoroutine(WaitForUnityPurchasing());
	}

    //-------------------------------------------------------------------------
    IEnumerator WaitForUnityPurchasing()
	{
        // Waits at most about 5 seconds of real time for a verified connection, then initializes
        // anyway.
        float start = Time.realtimeSinceStartup;
		while (Singleton<InternetReachabilityVerifier>.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
		{
			yield return null;
			if (Time.realtimeSinceStartup - start > 5f)
			{
				break;
			}
		}
		yield return null;
		InitializePurchasing();
	}

	//-------------------------------------------------------------------------
	public void BuyProduct(string productId)
	{
		DebugConsole.Log("BuyProduct(" + productId + ")");
		// Before store initialization, the call only logs and returns, so the caller gets no
		// purchase event.
		if (storeController == null)
		{
			DebugConsole.Log("Failed to buy product: storeController == null");
			return;
		}
		Product product = storeController.products.WithID(productId);
		if (product != null && product.availableToPurchase)
		{
			DebugConsole.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			storeController.InitiatePurchase(product);
		}
		else
		{
            DebugConsole.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
		}
	}

	/// <summary>
	/// Leaves the price untouched when the store is not ready or the product is missing or
	/// unavailable. NumericValue is the decimal's ToString in the device culture, for example
	/// "4,99" on a comma locale.
	/// </summary>
	public void FillProductPrice(string productId, IProductPrice price)
	{
		DebugConsole.Log("UnityBillingProvider::FillProductPrice " + productId);
		if (storeController == null)
		{
			return;
		}
		Product product = storeController.products.WithID(productId);
		if (product != null && product.availableToPurchase)
		{
			price.Value = product.metadata.localizedPriceString;
			price.CurrencyName = product.metadata.isoCurrencyCode;
			price.NumericValue = product.metadata.localizedPrice.ToString();
			DebugConsole.Log("Got product price for id = " + productId + " price = " + product.metadata.localizedPriceString);
		}
		else
		{
			DebugConsole.Log("GetProductPrice: FAIL. Not purchasing product, either is not found or is not available for purchase");
		}
	}

	/// <summary>
	/// Filled from store metadata with RealPrice set; CurrencyType and PurchaseResponseData stay
	/// unset.
	/// </summary>
	private IPurchasableProduct ProductToPurchasableProduct(Product p)
	{
		PurchasableProduct product = new PurchasableProduct(p.definition.id)
		{
			title = p.metadata.localizedTitle,
			description = p.metadata.localizedDescription,
			PriceInLocalCurrency = p.metadata.localizedPrice,
			PurchaseType = p.definition.type,
			RealPrice = true
		};
		return product;
	}
}
}
