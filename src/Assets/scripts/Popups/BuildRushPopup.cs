/*
 * Shows a building's rush cost and counts down its build time until the player pays or the chance
 * ends. Setup must run first: it stores the building and its name, then fills the price and time
 * labels. Update refreshes the time each frame and closes the popup once the building can no
 * longer be rushed. A paid rush builds a gold-only product, has the save manager take the gold,
 * rushes the building by name through the field controller, then closes.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using GEM;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Popups
{
    /// <summary>
    /// Offers to finish a building at once for its rush cost in gold, showing the time left. The
    /// popup closes itself once the building can no longer be rushed.
    /// </summary>
    public class BuildRushPopup : BaseNGUIPopup
    {
        [SerializeField]
        private UILabel timeLabel;

        [SerializeField]
        private UILabel priceLabel;

        [SerializeField]
        private string notEnoughGoldPopup;

        private string objectName;
        private IsoStaticBuildingObject buildingObject;
        /// <summary>
        /// Set by Close so that Update skips later frames instead of calling the close handler
        /// again.
        /// </summary>
        private bool closing;

        public void Setup(string objectName, IsoStaticBuildingObject buildingObject)
        {
            this.objectName = objectName;
            this.buildingObject = buildingObject;
            priceLabel.text = buildingObject.BuildRushCost.ToString();
            UpdateTimeLabel();
        }

        /// <summary>
        /// Pays the rush cost through the save manager; without enough gold the gold popup opens
        /// instead.
        /// </summary>
        public void OnRushButton()
        {
            // Ignores a click that comes before Setup or after the rush chance has ended.
            if (buildingObject == null || !buildingObject.CanBeRushed)
            {
                return;
            }

            int price = buildingObject.BuildRushCost;
            if (IsoSaveManager.Instance.RequestPurchase(CreateRushProduct(price), price))
            {
                // The rush goes through the field controller by objectName, not through the stored
                // building object.
                BaseIsoFieldController.Instance.RushBuilding(objectName);
                Close();
            }
            else if (!string.IsNullOrEmpty(notEnoughGoldPopup))
            {
                PopupManager.Instance.OpenPopup(notEnoughGoldPopup);
            }
        }

        private void Update()
        {
            if (buildingObject == null || closing)
            {
                return;
            }
            if (!buildingObject.CanBeRushed)
            {
                Close();
                return;
            }
            UpdateTimeLabel();
        }

        private void UpdateTimeLabel()
        {
            // With no build timer the label shows zero. Seconds are rounded and clamped at 0, so
            // 3725.4 shows as 01:02:05.
            float timeLeft = buildingObject.BuildTimer != null ? buildingObject.BuildTimer.TimeToStop : 0f;
            timeLabel.text = TimeSpan.FromSeconds(Mathf.Max(0, Mathf.RoundToInt(timeLeft))).ToString();
        }

        private void Close()
        {
            closing = true;
            onCloseButton();
        }

        private ProductModel CreateRushProduct(int price)
        {
            AbstractGEManager geManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
            CommonGEModelManager modelManager = geManager.getModelManager() as CommonGEModelManager;

            // The product has no real-money price, and its only effect is the gold change by
            // -price, so a cost of 50 becomes -50 gold.
            ProductModel product = new ProductModel(-1, "IsoRushProduct." + objectName);
            product.RealPrice = false;
            product.PurchaseType = ProductType.Consumable;
            product.modifications = new List<UDModification>();
            product.inGameCurrencyModifications = modelManager.GoldResource.ResourceUserData.CreateModificationByValue(-price);
            return product;
        }
    }
}
