using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using BillingModule;
using SocialClientModule;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    // The outside services through the game's own clients: its billing manager over the store stand-in, its
    // Facebook client over the SDK stand-in.
    public class ServicesTests
    {
        // The loaded game, its billing manager initialized as the loader does, and a shop button's product controller
        // for the shipped product gold_pack_1.
        private static RealCurrencyProductController ShopButton(out ResourceUserData gold)
        {
            var gem = World.LoadGame();
            gold = ((ResourceModel)gem.getModelManager().getModelByName(typeof(ResourceModel), "gold")).ResourceUserData;
            var billing = (BillingManager)ComponentProvider.RegisterInSingleScope(typeof(BillingManager));
            billing.Init(CustomBuildSettings.Instance.billingPlatform);
            Assert.True(World.RunUntil(billing.IsInitializeProvider));

            var button = new GameObject("gold_pack_1 button").AddComponent<RealCurrencyProductController>();
            button.Product = (ProductModel)gem.getModelManager().getModelByName(typeof(ProductModel), "gold_pack_1");
            return button;
        }

        [Fact]
        public void BuyingAProductThroughTheBillingManagerEndsUnpaid()
        {
            World.Start();
            var button = ShopButton(out ResourceUserData gold);
            int before = gold.Value;
            bool failed = false, completed = false;
            button.PurchasingFailed += c => failed = true;
            button.PurchasingCompleted += c => completed = true;

            button.TryPurchseProduct();

            Assert.True(World.RunUntil(() => failed || completed));
            Assert.False(completed);
            Assert.False(button.IsPurchasing);
            Assert.Equal(before, gold.Value);
        }

        // The store takes the payment, but this build holds no store keys to check the receipt with: the game refuses
        // the purchase and grants nothing.
        [Fact]
        public void APaidPurchaseWhoseReceiptCannotBeCheckedGrantsNothing()
        {
            World.Start();
            var button = ShopButton(out ResourceUserData gold);
            int before = gold.Value;
            bool failed = false, completed = false;
            button.PurchasingFailed += c => failed = true;
            button.PurchasingCompleted += c => completed = true;

            UnityPurchasing.PayNextPurchase();
            button.TryPurchseProduct();

            Assert.True(World.RunUntil(() => failed || completed));
            Assert.False(completed);
            Assert.Equal(before, gold.Value);
        }

        [Fact]
        public void TheFacebookClientLogsInAsTheLocalUser()
        {
            World.Start();
            // pc_preloader holds the SDK proxy; the loader makes the client.
            new GameObject("Services").AddComponent<FacebookProxy>();
            var facebook = new FacebookClientManager(false);
            bool loggedIn = false;
            facebook.LoginCompleted += (success, reason, message) => loggedIn = success;

            facebook.Init();
            facebook.LogIn();

            Assert.True(World.RunUntil(() => facebook.IsLogIn));
            Assert.True(loggedIn);
            Assert.False(string.IsNullOrEmpty(facebook.User.Id));
        }

        // A user made without an id, then updated with the logged-in user's id: the client loads that user's data.
        [Fact]
        public void AUserUpdatedWithAnIdLoadsThatUsersData()
        {
            World.Start();
            new GameObject("Services").AddComponent<FacebookProxy>();
            var facebook = new FacebookClientManager(false);
            facebook.Init();
            facebook.LogIn();
            Assert.True(World.RunUntil(() => facebook.IsLogIn));

            var user = facebook.CreateSocialUser(string.Empty);
            user.UpdateUserData(facebook.User.Id);

            Assert.True(World.RunUntil(() => user.Name != null, 2));
            Assert.Equal(facebook.User.Id, user.Id);
            Assert.Equal(facebook.User.Name, user.Name);
        }
    }
}
