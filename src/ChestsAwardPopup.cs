/*
 * A popup offering one in-app currency product chosen by index. SetUp shows the matching tab and
 * remembers the product. Click closes the popup at once if no product was set; otherwise it starts
 * a purchase and closes the popup when that purchase reports completion.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class ChestsAwardPopup : BaseNGUIPopup
{
    public const string prefabName = "ChestPopups/ChestAwardPopup";

    [SerializeField]
    private BillingModule.InAppCurrencyProductController[] products;

    [SerializeField]
    private GameObject[] productTabs;

    private BillingModule.InAppCurrencyProductController activeProduct;

    public void SetUp(int prodNum)
    {
        // prodNum indexes both the products and productTabs arrays, so they must line up.
        productTabs[prodNum].SetActive(true);
        activeProduct = products[prodNum];
    }

    public void Click()
    {
        if (activeProduct == null)
        {
            onCloseButton();
            return;
        }
        activeProduct.PurchasingCompleted += OnPurchasingCompleted;
        activeProduct.TryPurchseProduct();
    }

    private void OnPurchasingCompleted(BillingModule.BaseProductController bpc)
    {
        onCloseButton();
    }
}
