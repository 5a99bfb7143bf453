/*
 * Checks the shop scroll popup that the popup manager opens by name from a prefab built here. The
 * test sets the profile's spend and purchase count, builds two tiers through reflection, and opens
 * the popup. It expects tier 0 to stay shown while tier 1 and the full packs grid are hidden, and
 * it expects the prefab itself to stay unchanged.
 */
using System;
using System.Collections;
using System.Reflection;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using BillingModule;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // The shop's scroll popup made from its prefab by the popup manager.
    public class ShopPopupTests
    {
        [Fact]
        public void TheShopScrollPopupShowsTheTierOfTheUsersAverageOrderValueOnItsOwnObjects()
        {
            World.Start();
            World.LoadGame();
            var profile = ((UserProfileController)ComponentProvider.GetProviderComponent(typeof(IUserProfileController))).UserProfile;
            // The player has spent 3 over 1 purchase, so the average order value in the test's
            // name is 3 / 1 = 3.
            profile.AmountMoneySpend = 3;
            profile.AmountProductsBuy = 1;
            var popups = World.Popups();

            // The prefab: all packs, a tier of gold_pack_1 (0.99) and a tier with no product of its own.
            var prefab = World.PopupPrefab<CatsShopScrollPopup>(popups, "popups/pc_ShopScrollPopup");
            World.Set(prefab.GetComponent<CatsShopScrollPopup>(), "fullPacksList", World.Add<UIGrid>(prefab, "all packs"));
            // ShopTiers is a non-public nested type, so the tier list, its entries and their
            // fields are all made through reflection by name.
            Type tierType = typeof(CatsShopScrollPopup).GetNestedType("ShopTiers", BindingFlags.NonPublic);
            var tiers = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(tierType));
            string[] products = { "gold_pack_1", null };
            for (int i = 0; i < products.Length; i++)
            {
                var packs = World.Add<UIGrid>(prefab, "tier " + i);
                object tier = Activator.CreateInstance(tierType);
                // The null entry gives a tier whose AverangeOrderValueProduct field stays unset.
                if (products[i] != null)
                {
                    var controller = packs.gameObject.AddComponent<RealCurrencyProductController>();
                    World.Set(controller, "defaultProductName", products[i]);
                    tierType.GetField("AverangeOrderValueProduct").SetValue(tier, controller);
                }
                tierType.GetField("packs").SetValue(tier, packs);
                tiers.Add(tier);
            }
            World.Set(prefab.GetComponent<CatsShopScrollPopup>(), "shopTiers", tiers);

            PopupManager.Instance.OpenPopup("pc_ShopScrollPopup");
            CatsShopScrollPopup popup = null;
            // The assignment inside the predicate keeps the popup once the manager reports it as
            // active, and the wait gives up after 5 seconds.
            Assert.True(World.RunUntil(() => (popup = PopupManager.Instance.ActivePopup as CatsShopScrollPopup) != null, 5));
            Engine.RunFrames(2);

            Assert.True(popup.transform.Find("tier 0").gameObject.activeSelf);
            Assert.False(popup.transform.Find("tier 1").gameObject.activeSelf);
            Assert.False(popup.transform.Find("all packs").gameObject.activeSelf);
            // The prefab's tier 1 is still active, so the popup changed only its own instance's
            // objects.
            Assert.True(prefab.transform.Find("tier 1").gameObject.activeSelf);
        }
    }
}
