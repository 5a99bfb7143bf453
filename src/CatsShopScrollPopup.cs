/*
 * A shop popup that shows one pack grid chosen from the player's average order value, or the full
 * pack list on request. Each tier pairs a product with a grid. ShowFirstPacks scans tiers from
 * last to first and takes the first run of digits in each product's price string as a whole
 * number. It shows the grid of the first tier whose number the average order value reaches. If no
 * tier qualifies, the first tier's grid is shown.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;
using BillingModule;
using UnityEngine;

public class CatsShopScrollPopup : BaseNGUIPopup
{
    [SerializeField]
    private UIGrid fullPacksList;
    [SerializeField]
    private List<ShopTiers> shopTiers;

    protected override void Awake()
    {
        base.Awake();
        // The full list is visible from Awake until Start replaces it with a tier's grid.
        fullPacksList.gameObject.SetActive(true);
    }

    protected override void Start()
    {
        base.Start();
        ShowFirstPacks();
    }

    private void ShowFirstPacks()
    {
        var _userProfileController = (UserProfileController)ComponentProvider.GetProviderComponent(typeof(IUserProfileController));
        float averageOrderValue = _userProfileController.UserProfile.AverageOrderValue;
        // Scanning backwards picks the highest qualifying tier only when tiers are listed in
        // ascending price order. For example, prices "4.99", "9.99" and "19.99" read as 4, 9 and
        // 19. An average of 12 fails 19 and passes 9, so the middle grid is shown.
        for (int i = shopTiers.Count - 1; i >= 0; i--)
        {
            ShopTiers currentTier = shopTiers[i];
            if (currentTier.AverangeOrderValueProduct == null) continue;
            if (currentTier.AverangeOrderValueProduct.Product == null)
            {
                Debug.Log("null ");
                continue;
            }
            string tierPrice = (currentTier.AverangeOrderValueProduct.Product.GetProductPrice(typeof (string)).Value as string);
            // Only the first digit run is used, so "4.99" yields 4. A price with no digits fails
            // TryParse, and its tier is skipped.
            string numericPartOfACurrentTier = System.Text.RegularExpressions.Regex.Match(tierPrice, @"\d+").Value;
            int currentTierPriceValue;
            if (!int.TryParse(numericPartOfACurrentTier, out currentTierPriceValue)) continue;
            if (averageOrderValue >= currentTierPriceValue)
            {
                HideAll();
                currentTier.packs.gameObject.SetActive(true);
                currentTier.packs.Reposition();
                return;
            }
        }
        // The fallback needs at least one tier in shopTiers.
        HideAll();
             shopTiers[0].packs.gameObject.SetActive(true);
         shopTiers[0].packs.Reposition();
    }

    private void HideAll()
    {
        for (int i = shopTiers.Count - 1; i >= 0; i--)
        {
            shopTiers[i].packs.gameObject.SetActive(false);
        }
        // The full list is hidden too, so only the grid enabled afterwards stays visible.
        fullPacksList.gameObject.SetActive(false);
    }

    public void OnMoreOffersButtonClick()
    {
        HideAll();
        fullPacksList.gameObject.SetActive(true);
        fullPacksList.Reposition();
    }

    [System.Serializable]
    private struct ShopTiers
    {
        public RealCurrencyProductController AverangeOrderValueProduct;
        public UIGrid packs;
    }
}
