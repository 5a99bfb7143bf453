/*
 * Forwards selected game events to the DevToDev SDK: level-ups with the gold balance, real-money
 * payments, in-game-currency purchases, currency accruals, session start and end on app focus, and
 * the player's focus group as user data. Awake initializes the SDK, and Initialize hooks the scene
 * loader and the focus-group controller. LastPurchasedResources links purchases to accruals: each
 * purchase clears it and refills it with the resources the product grants. A later currency gain
 * of one of those resources is then reported as Purchased rather than Earned, so purchase tracking
 * must run before the matching InAppCurrencyValueChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using DevToDev;
using FocusGroups;
using GameSettingsModule;
using GEM;
using SceneLoader;
using UnityEngine;

namespace UniversalAnalytics
{
    public class DevToDevAnalyticsTracker : BaseAnalyticsTracker
    {
        /// <summary>
        /// Credentials set in the inspector; Awake passes the Android pair to the SDK.
        /// </summary>
        [SerializeField] private string _androidDevToDevAppID;
        [SerializeField] private string _androidDevToDevAppSecret;
        [SerializeField] private string _iosAppID;
        [SerializeField] private string _iosAppSecret;

        public override Analytics TypeAnalytics { get { return Analytics.DevToDev; } }

        AbstractGEManager _geManager;
        /// <summary>
        /// Looked up once through ComponentProvider and cached; a null result is looked up again on
        /// the next access.
        /// </summary>
        AbstractGEManager geManager
        {
            get
            {
                if (_geManager == null)
                    _geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                return _geManager;
            }
        }

        /// <summary>
        /// Replaced on every purchase and never emptied by an accrual.
        /// </summary>
        HashSet<string> LastPurchasedResources = new HashSet<string>();

        /// <summary>
        /// Both providers must be present, since their lookups are used without a null check.
        /// </summary>
        public override void Initialize()
        {
            SceneLoaderManager slm = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
            slm.SceneLoaded += OnSceneLoaded;
            FocusGroupController fgc = ComponentProvider.GetProviderComponent(typeof(FocusGroupController)) as FocusGroupController;
            fgc.FocusGroupChanged += OnFGChanged;
        }

        private void OnFGChanged()
        {
            StartCoroutine(DoTrackFG());
        }

        /// <summary>
        /// Runs on each scene load until the lobby is reached, then unsubscribes, so this path
        /// sends the focus group once; later changes arrive through OnFGChanged.
        /// </summary>
        private void OnSceneLoaded()
        {
            string currScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (currScene == SceneGameSettings.Instance[GameScenes.Lobby])
            {
                SceneLoaderManager slm = ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
                slm.SceneLoaded -= OnSceneLoaded;
                StartCoroutine(DoTrackFG());
            }
        }

        private IEnumerator DoTrackFG()
        {
            // Polls every frame until the profile model is loaded, so the focus group id is never
            // read from an unloaded profile.
            while (!UserProfileController.Instance.UserProfile.ModelLoaded)
                yield return null;
            DevToDev.Analytics.ActiveUser.SetUserData("focus_group",
                UserProfileController.Instance.UserProfile.FocusGroupId);
        }


        public override void Track(string eventName, Dictionary<string, string> paramObjects, int optionalValue = 0)
        {
            // Event names not listed here are ignored.
            switch (eventName)
            {
                case "WinScenario.win":
                    TrackLevelUp(paramObjects);
                    break;
                case "ProductController.successPurchasing":
                    TrackNotRealPurchase(paramObjects);
                    break;
                case "InAppCurrencyValueChanged":
                    TrackGotInAppCurrency(paramObjects);
                    break;
            }
        }

        public override void TrackPurchase(Dictionary<string, string> parameters)
        {
            TrackRealPurchase(parameters);
        }

        void Awake()
        {
            // Runs in Awake, so the SDK is set up as soon as the component is created.
            DevToDev.Analytics.Initialize(_androidDevToDevAppID, _androidDevToDevAppSecret);
        }

        /// <summary>
        /// Gaining focus starts a DevToDev session and losing it ends one.
        /// </summary>
        void OnApplicationFocus(bool focusStatus)
        {
            if (focusStatus)
            {
                DevToDev.Analytics.StartSession();
            }
            else
            {
                DevToDev.Analytics.EndSession();
            }
        }

        /// <summary>
        /// Зафиксируем переход на следующий лвл и набираемую статистику
        /// </summary>
        void TrackLevelUp(Dictionary<string, string> paramObjects)
        {
            // All three keys must be present, or the dictionary indexer throws. Only first
            // completions of main-season levels pass the filter below; for example, lvlTitle "12",
            // isMainSeason "True" and isFirstLevelComplete "False" send nothing.
            string levelTitle = paramObjects["lvlTitle"];
            string isMainSeason = paramObjects["isMainSeason"];
            string isFirstLevelComplete = paramObjects["isFirstLevelComplete"];

            int levelcount = 0;
            bool mainSeason = false;
            bool firstComplete = false;
            if (!Int32.TryParse(levelTitle, out levelcount) || !Boolean.TryParse(isMainSeason, out mainSeason)
                || !Boolean.TryParse(isFirstLevelComplete, out firstComplete)
                || !mainSeason || !firstComplete) // интересуют только основные лвлы
                return;

            // The current level is set before LevelUp reports the same level, with the gold
            // balance as its only resource entry.
            DevToDev.Analytics.CurrentLevel(levelcount);

            Dictionary<string, int> currentUserLevel = new Dictionary<string, int>();
            // передаем количество золота
            AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            CommonGEModelManager gmm = geManager.getModelManager() as CommonGEModelManager;
            currentUserLevel.Add("gold", gmm.GoldResource.ResourceUserData.Value);
            DevToDev.Analytics.LevelUp(levelcount, currentUserLevel);
        }

        /// <summary>
        /// Отправка инфы о реальных платежах
        /// </summary>
        void TrackRealPurchase(Dictionary<string, string> paramObjects)
        {
            // Cleared before parsing, so an unparsable price still drops the previous purchase's
            // resources.
            LastPurchasedResources.Clear();
            string transactionId = paramObjects["transactionId"];
            string realPriceValue = paramObjects["realPriceValue"];
            float realPrice = 0f;
            if (!float.TryParse(realPriceValue, out realPrice))
                return;
            string productIdName = paramObjects["productId"];
            string realPriceCurrencyName = paramObjects["realPriceCurrency"];
            
            // The price string was parsed with float.TryParse in the current culture.
            DevToDev.Analytics.RealPayment(transactionId, realPrice, productIdName, realPriceCurrencyName);
            CachLastResourcePurchasing(productIdName);
        }

        /// <summary>
        /// Трекает покупку "за монетки", т.е. предполагается, что в пака нет цены в реальной валюте
        /// </summary>
        void TrackNotRealPurchase(Dictionary<string, string> paramObjects)
        {
            // Cleared up front, so a purchase that is filtered out also ends the Purchased marking
            // of earlier resources.
            LastPurchasedResources.Clear();
            string currencyIsNotReal = paramObjects["isRealCurency"];
            bool notRealCurrency;
            // Continues only when isRealCurency parses to false; true or an unparsable value
            // returns.
            if (!Boolean.TryParse(currencyIsNotReal, out notRealCurrency) || notRealCurrency)
                return;

            if (geManager == null)
                return;
            AbstractGEModelManager gemManager = geManager.getModelManager();
            if (gemManager == null)
                return;

            string itemId = paramObjects["productName"];
            GEModel productModel = gemManager.getModelByName(typeof(ProductModel), itemId);
            if (productModel == null)
                return;

            ProductModel product = (ProductModel)productModel;
            // The product needs at least one modification and at least one in-game-currency
            // modification.
            if (product.modifications.Count <= 0 || product.inGameCurrencyModifications == null || product.inGameCurrencyModifications.Count <= 0)
                return;

            List<UDModification> resourceModifications = product.modifications;
            List<UDModification> inAppModifications = product.inGameCurrencyModifications;

            Dictionary<string, int> currecyAmounts = new Dictionary<string, int>();
            // Collects spends only: a gold or coins modification with a negative delta is reported
            // as a positive amount, so a delta of -150 gold becomes gold 150. Dictionary.Add
            // throws if gold or coins appears twice.
            for (int i = 0; i < inAppModifications.Count; i++)
            {
                UDModification udMod = inAppModifications[i];
                if (udMod.field_delta == null || udMod.field_delta >= 0)
                    continue;
                if (udMod.model_name_id == "gold" || udMod.model_name_id == "coins")
                    currecyAmounts.Add(udMod.model_name_id, System.Math.Abs((int)udMod.field_delta));
            }
            if (currecyAmounts.Count <= 0)
                return;

            // The item defaults to the product name with count 1. A product with exactly one
            // modification that is a resource with a delta and a name is reported as that resource
            // and its delta, for example rum with delta 3.
            string itemName = product.Name;
            int itemCount = 1;
            UDModification resMod = resourceModifications[0];
            if (resourceModifications.Count == 1)
            {
                if (resMod.field_delta != null && resMod.modelType != null
                    && typeof(ResourceModel).IsAssignableFrom(resMod.modelType) && !string.IsNullOrEmpty(resMod.model_name_id))
                {
                    itemName = resMod.model_name_id;
                    itemCount = (int)resMod.field_delta;
                }
            }

            // A Guid string is 36 characters with hyphens, so it is cut to its first 32
            // characters.
            string transactionId = Guid.NewGuid().ToString();
            if (transactionId.Length > 32)
                transactionId = transactionId.Substring(0, 32);
            DevToDev.Analytics.InAppPurchase(transactionId, itemName, itemCount, currecyAmounts);
            CachLastResourcePurchasing(product);
        }

        void TrackGotInAppCurrency(Dictionary<string, string> paramObjects)
        {
            // Only positive deltas count as accruals; zero, negative or unparsable values are
            // skipped.
            string currAccrualKey = paramObjects["ResourceName"];
            string deltaStr = paramObjects["Delta"];
            int sum;
            if (!Int32.TryParse(deltaStr, out sum) || sum <= 0)
                return;

            // A resource stays marked as Purchased until the next purchase clears the set, so
            // every gain of it in between is reported as Purchased.
            AccrualType at = AccrualType.Earned;
            if (LastPurchasedResources.Contains(currAccrualKey))
                at = AccrualType.Purchased;
            DevToDev.Analytics.CurrencyAccrual(sum, currAccrualKey, at);
        }

        /// <summary>
        /// Resolves the product by name and stops silently if the manager, the model manager or the
        /// product is missing.
        /// </summary>
        private void CachLastResourcePurchasing(string productName)
        {
            if (geManager == null)
                return;
            AbstractGEModelManager gemManager = geManager.getModelManager();
            if (gemManager == null)
                return;
            GEModel productModel = gemManager.getModelByName(typeof(ProductModel), productName);
            if (productModel == null)
                return;
            ProductModel product = (ProductModel)productModel;
            CachLastResourcePurchasing(product);
        }

        /// <summary>
        /// Adds the name of every modification that targets a ResourceModel type and has a delta
        /// and a non-empty name; other modifications are ignored.
        /// </summary>
        private void CachLastResourcePurchasing(ProductModel product)
        {
            List<UDModification> resourceModifications = product.modifications;
            if (resourceModifications == null)
                return;

            for (int i = 0; i < resourceModifications.Count; i++)
            {
                UDModification resMod = resourceModifications[i];
                if (resMod.field_delta != null && resMod.modelType != null
                    && typeof(ResourceModel).IsAssignableFrom(resMod.modelType) && !string.IsNullOrEmpty(resMod.model_name_id))
                {
                    LastPurchasedResources.Add(resMod.model_name_id);
                }
            }
        }
    }
}
