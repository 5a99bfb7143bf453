/*
 * Holds one purchase record and converts it to and from a JSON object of string values. FromJson
 * starts from defaults and sets only the keys present, so records with fewer keys still load.
 */
using System;
using Assets.modules.utils.Json;

namespace Assets.scripts.Models.UserProfile
{
    [Serializable]
    public class PurchaseModel
    {
        public bool IsRealPrice;

        public DateTime Date;

        public string Level;

        public string Product;

        /// <summary>
        /// Holds an amount and a currency code separated by a space, which is how
        /// UserProfileModel.CalculateUSDSpent splits it.
        /// </summary>
        public string Price;

        public PurchaseStatus PurchaseStatus;

        public PurchaseModel()
        {
        }

        /// <summary>
        /// Dates and booleans are written with ToString, so the date text follows the current
        /// culture and is read back by the equally culture-dependent DateTime.TryParse.
        /// </summary>
        public JSONNode ToJson()
        {
            var jsonClass = new JSONClass
            {
                {"IsRealPrice", IsRealPrice.ToString()},
                {"Date", Date.ToString()},
                {"Level", Level},
                {"Product", Product},
                {"Price", Price},
                {"PurchaseStatus", PurchaseStatus.ToString()}
            };
            return jsonClass;
        }

        public static PurchaseModel FromJson(JSONNode json)
        {
            var purchaseModel = new PurchaseModel();
            var nodeName = "IsRealPrice";
            if (json[nodeName] != null)
            {
                purchaseModel.IsRealPrice = json["IsRealPrice"].AsBool;
            }

            nodeName = "Date";
            if (json[nodeName] != null)
            {
                // TryParse writes default on a date it cannot read, so the profile load goes on.
                DateTime.TryParse(json["Date"], out purchaseModel.Date);
            }

            nodeName = "Level";
            if (json[nodeName] != null)
            {
                purchaseModel.Level = json[nodeName];
            }

            nodeName = "Product";
            if (json[nodeName] != null)
            {
                purchaseModel.Product = json[nodeName];
            }

            nodeName = "Price";
            if (json[nodeName] != null)
            {
                purchaseModel.Price = json[nodeName];
            }

            nodeName = "PurchaseStatus";
            if (json[nodeName] != null)
            {
                // Enum.Parse throws on a name that is not a PurchaseStatus member, and the
                // exception leaves FromJson without reading the rest of this purchase.
                purchaseModel.PurchaseStatus = (PurchaseStatus)Enum.Parse(typeof(PurchaseStatus), json[nodeName]);
            }
            return purchaseModel;
        }
    }
}
