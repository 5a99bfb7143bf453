/*
 * Popup that grants a reward product when it closes. ObjectiveInit resolves the first argument to
 * a ProductModel: by name through the model manager, or else as a legacy gold amount. It then
 * builds the product's reward views in the grid and shows only the label object named after that
 * argument. Closing through either button requests the product through IsoSaveManager and, on
 * success, sends the GET_AWARD_EVENT_NAME game event carrying the product name.
 */
using System.Collections.Generic;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityUtils.GameEventModule;

public class NewAwardPopup : BaseNGUIPopup
{
    public ResourceViewFactoryMap factoryMap;
    public UIGrid rewardGrid;

    [Header("Имена префабов должны совпадать с названием наград.")]
    public List<GameObject> rewardsLabels = new List<GameObject>();

    private ProductModel rewardProduct;
    public const string GET_AWARD_EVENT_NAME = "NewAward.GetAward";

    public const string AWARD_POPUP_NAME = "AwardPopupName";
    public const string AWARD_PRODUCT_NAME = "AwardProductName";
    public const string WITH_TABLET = "WithTablet";

    /// <summary>
    /// Resolved on every access, so no manager reference is cached on the popup.
    /// </summary>
    private AbstractGEModelManager ModelManager => ((ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager)).getModelManager();

    public override void ObjectiveInit(params object[] objects)
    {
        base.ObjectiveInit(objects);
        if (objects == null || objects.Length == 0)
            return;

        rewardProduct = GetRewardProduct(objects);
        if (factoryMap != null && rewardGrid != null && rewardProduct != null)
        {
            factoryMap.BuildModificationView(rewardProduct.modifications, rewardGrid.transform);
            rewardGrid.Reposition();
        }

        if (rewardProduct != null)
        {
            foreach (var label in rewardsLabels)
            {
                if (label == null)
                    continue;
                // A non-string first argument makes the right side null, so every label is
                // deactivated.
                label.SetActive(label.name == (objects[0] as string));
            }
        }
    }

    public override void onCloseButton()
    {
        // Without a resolved product the popup just closes and nothing is requested.
        if (rewardProduct != null)
            ApplyReward();

        base.onCloseButton();
    }

    /// <summary>
    /// The get button shares the close path, so it also applies the reward.
    /// </summary>
    public void OnGetButtonClick()
    {
        onCloseButton();
    }

    /// <summary>
    /// A string is tried first as a product name; if that lookup fails or the argument is not a
    /// string, it falls back to TryCreateLegacyProduct.
    /// </summary>
    private ProductModel GetRewardProduct(object[] initObjects)
    {
        ProductModel product = null;
        if (initObjects.Length <= 0)
            return product;

        if (initObjects[0] is string)
        {
            product = ModelManager.getModelByName(typeof(ProductModel), (initObjects[0] as string)) as ProductModel;
        }


        if (product == null)
        {
            product = TryCreateLegacyProduct(initObjects[0]);
        }

        return product;
    }

    /// <summary>
    /// Builds an in-memory consumable product that adds gold. An int is used as-is and a string is
    /// parsed; an unparsable string, null or any other type falls back to 500. Example: "750" gives
    /// a product titled reward_legacy.750 with one gold count modification of 750.
    /// </summary>
    public static ProductModel TryCreateLegacyProduct(object o)
    {
        int rewardGoldAmount;
        //доп ккастование для отката на старую версию релиза. начало
        if (o is int)
        {
            rewardGoldAmount = ((int)o);
        }
        else if (o is string)
        {
            if (!int.TryParse(o as string, out rewardGoldAmount))
            {
                DebugConsole.Log("Failed to parse gold reward: " + (o as string), LogType.Error, true);
                rewardGoldAmount = 500;
            }
        }
        else
        {
            var rewardTypeDescription = o == null ? "null " : "unknown type " + o.GetType();
            DebugConsole.Log("Failed to parse gold reward, " + rewardTypeDescription, LogType.Error, true);
            rewardGoldAmount = 500;
        }
        //доп ккастование для отката на старую версию релиза. конец

        ProductModel product = new ProductModel(-1, "reward_legacy." + rewardGoldAmount);
        product.description = "Legacy quest reward product";
        product.title = "reward_legacy." + rewardGoldAmount;
        product.RealPrice = false;
        product.PurchaseType = ProductType.Consumable;
        product.modifications = new List<UDModification>
        {
            UDModification.createUDModification(typeof(ResourceModel), "gold", "count", null, rewardGoldAmount)
        };

        product.inGameCurrencyModifications = new List<UDModification>();

        var price = new ProductPriceModel(-1, "RewardLegacyPriceModel")
        {
            product = product,
            product_id = product.Id,
            currency = string.Empty,
            price = string.Empty
        };
        product.Price = price;

        return product;
    }

    private void SendRewardEvent()
    {
        var gameEventManager = ((ComponentProvider.GetProviderComponent(typeof(GameEventManager))) as GameEventManager);
        var eventArgs = new GameEventsArgs();
        eventArgs.SetArg(AWARD_PRODUCT_NAME, rewardProduct.name);
        
        eventArgs.SetArg("popupOpenID", PopupManager.Instance.ActivePopupOpenTime);

        gameEventManager.Notify(gameEventManager.RegisterGameEvent(GET_AWARD_EVENT_NAME), eventArgs);
    }

    private void ApplyReward()
    {
        // The award event is sent only when RequestPurchase succeeds; on failure the current
        // balance is logged and the event is skipped.
        if (!IsoSaveManager.Instance.RequestPurchase(rewardProduct))
        {
            DebugConsole.Log("Failed to RequestPurchase of reward: " + rewardProduct.Name
                             + " | save manager balance: " + IsoSaveManager.Instance.CurrentBalance, LogType.Error, true);
            return;
        }
        SendRewardEvent();
    }
}
