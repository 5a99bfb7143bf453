/*
 * Listens for the three ProductController purchase-result events through GameEventManager and, for
 * successful real-currency purchases, updates the profile's spending totals and its list of recent
 * purchases. Initialize builds an event-name-to-handler map and subscribes. OnNext routes each
 * event through that map to a handler that calls AddProductModelToUser with a PurchaseStatus. That
 * method looks the product up by name, parses its display price, adds to the totals, appends a
 * PurchaseModel tagged with the last run level from the LobbyToInGamePasser singleton, and saves
 * the profile.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.Scripts.Controllers.UserProfileControllers;
using Assets.scripts.Models.UserProfile;
using BillingModule;
using UnityUtils.GameEventModule;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileBillingInfoController : BaseUserProfileInfoController, IGameEventObserver
    {
        private IGameEventObserverble eventManager;

        /// <summary>
        /// Maps each subscribed event id to its handler; OnNext ignores any event id without an
        /// entry.
        /// </summary>
        private Dictionary<string, Action<GameEventsArgs>> _billingActions;

        public override void Initialize(UserProfileProvider profileProvider)
        {
            // The map is built before subscribing, so OnNext has a table to dispatch through once
            // events arrive.
            _billingActions = new Dictionary<string, Action<GameEventsArgs>>()
            {
                {"ProductController.canceledPurchasing", OnPurchaseCanceled},
                {"ProductController.successPurchasing", OnPurchaseComplete},
                {"ProductController.failurePurchasing", OnPurchaseFailed}
            };

            _lobbyToInGamePasser = LobbyToInGamePasser.getInstance();

            eventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            eventManager.Subscribe(this, "ProductController.canceledPurchasing");
            eventManager.Subscribe(this, "ProductController.failurePurchasing");
            eventManager.Subscribe(this, "ProductController.successPurchasing");

            base.Initialize(profileProvider);
        }

        public override void UpdateUserData()
        {
            
        }

        public void OnCompleted(string eventId)
        {
        }


        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            if (_billingActions.ContainsKey(eventId))
                _billingActions[eventId](gameEventArgs);
        }

        public void OnError(GameEventsArgs gameEventArgs)
        {
        }

        private LobbyToInGamePasser _lobbyToInGamePasser;

        private void OnDestroy()
        {
            // eventManager is null when Initialize never ran, so there is nothing to unsubscribe.
            if (eventManager == null) return;
            eventManager.Unsubscribe(this, "ProductController.canceledPurchasing");
            eventManager.Unsubscribe(this, "ProductController.failurePurchasing");
            eventManager.Unsubscribe(this, "ProductController.successPurchasing");
        }

        private void OnPurchaseComplete(GameEventsArgs gameEventArgs)
        {
            AddProductModelToUser(gameEventArgs, PurchaseStatus.Success);
        }

        private void OnPurchaseFailed(GameEventsArgs gameEventArgs)
        {
            AddProductModelToUser(gameEventArgs, PurchaseStatus.Fail);
        }

        private void OnPurchaseCanceled(GameEventsArgs gameEventArgs)
        {
            AddProductModelToUser(gameEventArgs, PurchaseStatus.Cancel);
        }

        private void AddProductModelToUser(GameEventsArgs productArgs, PurchaseStatus purchaseStatus)
        {
            var productName = productArgs.GetArg("productName") as string;
            bool isRealCurency = (bool) productArgs.GetArg("isRealCurency");
            string price = null;
            // Only events with isRealCurency true and a Success status change anything.
            // Virtual-currency purchases and canceled or failed ones record and save nothing.
            if (isRealCurency)
            {
                var geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                var product = geManager.getModelManager().getModelByName(typeof(ProductModel), productName) as ProductModel;
                if (purchaseStatus == PurchaseStatus.Success)
                {
                    price = product.GetProductPrice(typeof (string)).Value as string;
                    // The first run of digits becomes the whole-number spend: for a price of "149
                    // RUB" this adds 149 to AmountMoneySpend.
                    var priceString = Regex.Match(price, @"\d+").Value;
                    _userProfile.AmountMoneySpend += Int32.Parse(priceString);
                    _userProfile.AmountProductsBuy++;
                    // For "149 RUB" the first space-separated part is the amount, and the second,
                    // upper-cased, is the currency passed to ConvertToUSD. The USD total is
                    // skipped when the amount does not parse or there is no second part.
                    var priceParts = price.Split(' ');
                    float priceValue;
                    if (BillingManager.TryParsePrice(priceParts[0], out priceValue) && priceParts.Length >= 2)
                    {
                        _userProfile.AmountMoneySpentUsd += BillingManager.ConvertToUSD(priceParts[1].ToUpper(), priceValue);
                    }
                    var purchaseModel = CreatePurchaseModel(productName, isRealCurency, purchaseStatus, price);
                    // Once the list holds more than 16 entries, the oldest one at index 0 is
                    // dropped before adding, so a list of 17 stays at 17.
                    if (_userProfile.PurchaseModels.Count > 16)
                    {
                        _userProfile.PurchaseModels.RemoveAt(0);
                    }
                    _userProfile.PurchaseModels.Add(purchaseModel);
                    _userProfile.SaveUserProfile();
                }
            }

          
        }

        private PurchaseModel CreatePurchaseModel(string productName, bool isRealPrice, PurchaseStatus purchaseStatus, string price = null)
        {
            // Date is local time. Level falls back to an empty string when no level was run or the
            // level has no title.
            var newPurchase = new PurchaseModel
            {
                Date = DateTime.Now,
                Product = productName,
                IsRealPrice = isRealPrice,
                Price = price,
                Level = _lobbyToInGamePasser.LastRunnedLvl == null || _lobbyToInGamePasser.LastRunnedLvl.Title == null ?
                    string.Empty : _lobbyToInGamePasser.LastRunnedLvl.Title,
                PurchaseStatus = purchaseStatus
            };
            return newPurchase;
        }
    }
}
