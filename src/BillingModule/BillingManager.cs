/*
 * Chooses one active billing provider for the platform and routes purchases and price requests. A
 * request goes to a provider registered for its product type, or else to the active provider. Init
 * must run first: it creates and initializes the provider, optionally enables verification, and
 * sets the success flag the public operations check. Purchase observers are wired directly to
 * provider events. Price requests queue observers per product and listen through
 * OnProductInformationUpdated until the provider reports the price. Static helpers convert prices
 * to US dollars and parse price strings.
 */
using System.Collections.Generic;
using BillingModule.BiilingProviders;
using BillingModule.Exceptions;
using BillingModule.Price;
using BillingModule.PurchaseVerification;
using System;
using Assets.Modules.utils;

namespace BillingModule
{
  public class BillingManager : UnityEngine.MonoBehaviour, IBillingManager
  {
    /// <summary>
    /// Rates that multiply an amount into US dollars, for example 100 RUB × 0.016 = 1.6 USD.
    /// </summary>
    public static readonly Dictionary<string, float> usdConvertingTable = new Dictionary<string, float>()
    {
        {"CAD", 0.77f},
        {"USD", 1f},
        {"RUB", 0.016f},
        {"EUR", 1.17f},
        {"AUD", 0.76f},
        {"PHP", 0.019f},
        {"UAH", 0.038f},
        {"GBP", 1.34f}
    };

    /// <summary>
    /// Observers waiting for a product's price, keyed by the product object. Requests for the same
    /// product while one is pending share a single provider call.
    /// </summary>
    private readonly Dictionary<IPurchasableProduct, List<IBillingObserver>> _awaitingProductObservers = new Dictionary<IPurchasableProduct, List<IBillingObserver>>();
    private bool _isInitSuccessful;
    private Dictionary<Type, object> _localBillingProviders;

    /// <summary>
    /// Static, so it is shared by every BillingManager instance and replaced on each Init.
    /// </summary>
    private static IBillingProvider _activeBillingProvider = null;

    public static float ConvertToUSD(string currency, float value)
    {
      var convertRatio = 1f;
      // Keys are case-sensitive, and an unlisted currency comes back unchanged. For example,
      // ("EUR", 10) gives 11.7, while ("JPY", 10) gives 10.
      return usdConvertingTable.TryGetValue(currency, out convertRatio) ? value * convertRatio : value;
    }

    /// <summary>
    /// Reads a price's amount in the invariant culture first (prices of the game models, "0.99"), else
    /// in the device's (store prices, "4,99" on a comma locale).
    /// </summary>
    public static bool TryParsePrice(string amount, out float value)
    {
      // NumberStyles.Float excludes thousands separators. So "4,99" fails the invariant parse
      // instead of being read as 499, and it reaches the device-culture attempt.
      return float.TryParse(amount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)
             || float.TryParse(amount, out value);
    }

    public event Action InitSuccessful;

    public event Action InitFailed;

    private void OnInitFailed()
    {
      _isInitSuccessful = false;
      if (InitFailed != null)
      {
        InitFailed();
      }
    }

    private void OnInitSuccess()
    {
      _isInitSuccessful = true;
      if (InitSuccessful != null)
      {
        InitSuccessful();
      }
    }

    private void InitiatePurchase(Type productType, IPurchasableProduct product, IBillingProvider billingProvider, IBillingObserver observer)
    {
      // Subscribing before starting the purchase means results raised during InitiatePurchase
      // still reach the observer.
      Subscribe(billingProvider, observer);
      billingProvider.InitiatePurchase(product);
    }

    private void Subscribe(IBillingProvider billingProvider, IBillingObserver observer)
    {
      billingProvider.PurchaseComplete += observer.PurchaseComplete;
      billingProvider.PurchaseFailed += observer.PurchaseFailed;
      billingProvider.PurchaseCancelled += observer.PurchaseCancelled;
    }

    private void RemoveEventHandlers(IBillingProvider billingProvider, IBillingObserver observer)
    {
      billingProvider.PurchaseComplete -= observer.PurchaseComplete;
      billingProvider.PurchaseFailed -= observer.PurchaseFailed;
      billingProvider.PurchaseCancelled -= observer.PurchaseCancelled;
    }

    /// <summary>
    /// Returns null when nothing is registered for the type or the stored object is not an
    /// IBillingProvider. Init must have run, since the dictionary is created there.
    /// </summary>
    private IBillingProvider GetLocalBillingProvider(Type productType)
    {
      object value;
      return _localBillingProviders.TryGetValue(productType, out value) ? value as IBillingProvider : null;
    }

    /// <summary>
    /// Ignores products nobody is waiting for. Otherwise it notifies each non-null observer,
    /// detaches this handler from both the type's provider and the active provider, and drops the
    /// queue entry.
    /// </summary>
    private void OnProductInformationUpdated(IPurchasableProduct product, IProductPrice price, Type type)
    {
      if (!_awaitingProductObservers.ContainsKey(product))
        return;
      var observers = _awaitingProductObservers[product];
      var localProvider = GetLocalBillingProvider(type);
      foreach (var observer in observers)
      {
        if (observer == null)
          continue;
        observer.PurchasableItemInformationObtained(product, price, type);
        if (localProvider != null)
          localProvider.ProductInformationReady -= OnProductInformationUpdated;
        if (_activeBillingProvider != null)
          _activeBillingProvider.ProductInformationReady -= OnProductInformationUpdated;
      }

      _awaitingProductObservers.Remove(product);
    }

    /// <summary>
    /// The provider is initialized before verification is set up. A null provider throws
    /// BillingModuleException, and a ProviderNotImplementedException from the verification factory
    /// marks init as failed.
    /// </summary>
    public void Init(BillingModulePlatforms billingModulePlatforms)
    {
      _localBillingProviders = new Dictionary<Type, object>();

      var factory = new BillingProvidersFactory();

      _activeBillingProvider = factory.CreateBillingProvider(billingModulePlatforms);
      if (_activeBillingProvider == null)
      {
        throw new BillingModuleException();
      }
      _activeBillingProvider.Initialize();

      try
      {
        IBillingVerification billingVerification = factory.CreateBillingVerificationProvider(billingModulePlatforms);
        if (billingVerification != null)
        {
          _activeBillingProvider.EnableVerification(billingVerification);
        }
      }
      catch (ProviderNotImplementedException ex)
      {
          UnityEngine.Debug.LogError("Provider Not Implemented Exception");
        OnInitFailed();
        return;
      }
      OnInitSuccess();
    }

    /// <summary>
    /// Ignored until init succeeds. A provider registered for the type takes precedence over the
    /// active one, and exceptions are only logged.
    /// </summary>
    public void SubscribePurchasingEvents(IBillingObserver observer, Type productType)
    {
      if (observer == null || !_isInitSuccessful)
        return;

      try
      {
        var localBillingProvider = GetLocalBillingProvider(productType);
        if (localBillingProvider == null)
        {
          if (_activeBillingProvider == null)
            return;
          Subscribe(_activeBillingProvider, observer);
        }
        else
          Subscribe(localBillingProvider, observer);
      }
      catch (Exception ex)
      {
        DebugConsole.Log("Subscribe Failed: " + ex);
      }
    }

    /// <summary>
    /// Removes the handlers from both providers, because the observer may have been subscribed to
    /// either one.
    /// </summary>
    public void UnsubscribePurchasingEvents(IBillingObserver observer, Type productType)
    {
      if (observer == null || !_isInitSuccessful)
        return;
      var localBillingProvider = GetLocalBillingProvider(productType);
      if (localBillingProvider != null)
        RemoveEventHandlers(localBillingProvider, observer);
      if (_activeBillingProvider != null)
        RemoveEventHandlers(_activeBillingProvider, observer);
    }

    /// <summary>
    /// Removes the observer's own method, not the OnProductInformationUpdated handler used by
    /// UpdateProductDetails.
    /// </summary>
    public void UnsubscribeFromProductInfoEvent(IBillingObserver observer, Type productType)
    {
      if (observer == null || !_isInitSuccessful)
        return;
      var localBillingProvider = GetLocalBillingProvider(productType);
      if (localBillingProvider != null)
        localBillingProvider.ProductInformationReady -= observer.PurchasableItemInformationObtained;
      if (_activeBillingProvider != null)
        _activeBillingProvider.ProductInformationReady -= observer.PurchasableItemInformationObtained;
    }

    /// <summary>
    /// A null observer or product is only logged. Every other problem, including an exception while
    /// starting, reaches the observer as PurchaseFailed with BillingFailReasons.Unknown.
    /// </summary>
    public void PurchseItem(Type productType, IPurchasableProduct product, IBillingObserver billingObsrver)
    {
      if (billingObsrver == null || product == null)
      {
        UnityEngine.Debug.LogWarning("billingObsrver == null || product == null!");
        return;
      }
      if (!_isInitSuccessful)
      {
        UnityEngine.Debug.LogWarning("!_isInitSuccessful!");
        billingObsrver.PurchaseFailed(product, BillingFailReasons.Unknown, productType);
        return;
      }
      try
      {
        var localBillingProvider = GetLocalBillingProvider(productType);
        if (localBillingProvider == null)
        {
          if (_activeBillingProvider == null)
          {
              UnityEngine.Debug.LogWarning("localBillingProvider == null && _activeBillingProvider == null!");
              billingObsrver.PurchaseFailed(product, BillingFailReasons.Unknown, productType);
              return;
          }
          InitiatePurchase(productType, product, _activeBillingProvider, billingObsrver);
        }
        else
          InitiatePurchase(productType, product, localBillingProvider, billingObsrver);
      }
      catch (Exception ex)
      {
          UnityEngine.Debug.LogWarning("Purchase Failed: " + ex);
        billingObsrver.PurchaseFailed(product, BillingFailReasons.Unknown, productType);
      }
    }

    public void UpdateProductDetails(Type type, IPurchasableProduct product, IBillingObserver billingObsrver)
    {
      if (billingObsrver == null || product == null || !_isInitSuccessful)
        return;
      if (_awaitingProductObservers.ContainsKey(product))
      {
        _awaitingProductObservers[product].Add(billingObsrver);
      }
      else
      {
        // The queue entry is added before asking for the price, because UnityBillingProvider
        // raises ProductInformationReady synchronously inside GetProductPrice.
        _awaitingProductObservers.Add(product, new List<IBillingObserver>() { billingObsrver });
        var localBillingProvider = GetLocalBillingProvider(type);
        if (localBillingProvider == null)
        {
          if (_activeBillingProvider == null)
          {
            // With no provider at all, the price comes from the product itself and is delivered at
            // once.
            OnProductInformationUpdated(product, product.GetProductPrice(type), type);
            return;
          }
          _activeBillingProvider.ProductInformationReady += OnProductInformationUpdated;
          _activeBillingProvider.GetProductPrice(product);
        }
        else
        {
          localBillingProvider.ProductInformationReady += OnProductInformationUpdated;
          localBillingProvider.GetProductPrice(product);
        }
      }
    }

    /// <summary>
    /// Ignored before init succeeds; Dictionary.Add throws if the type is already registered.
    /// </summary>
    public void RegisterBillingProvider(Type productType, IBillingProvider billingProvider)
    {
      if (!_isInitSuccessful)
        return;
      _localBillingProviders.Add(productType, billingProvider);
    }

    public virtual Price.IProductPrice GetProductPrice(IPurchasableProduct product)
    {
      if (_activeBillingProvider == null)
        return null;
      return _activeBillingProvider.GetProductPrice(product);
    }

    public bool IsLockUIDuringPurchase()
    {
      // Defaults to true when no provider exists; IsRealPriceModificationsAppliedOnServer below
      // does the same.
      if (_activeBillingProvider == null)
        return true;
      return _activeBillingProvider.IsLockUIDuringPurchase();
    }

    public bool IsRealPriceModificationsAppliedOnServer()
    {
      if (_activeBillingProvider == null)
        return true;
      return _activeBillingProvider.IsRealPriceModificationsAppliedOnServer();
    }

    public bool IsInitializeProvider()
    {
      // Unlike the getters above, there is no null check, so calling this before Init throws.
      return _activeBillingProvider.IsInitialized;
    }

    public string ProviderInitializationResult()
    {
      return _activeBillingProvider.InitializationResult;
    }

  }
}
