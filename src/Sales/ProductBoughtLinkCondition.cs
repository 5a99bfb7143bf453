/*
 * Link condition that passes when any bought product in the arguments has the configured product
 * name; that name is its only JSON field.
 */
using Assets.modules.utils.Json;

namespace Sales
{
    public class ProductBoughtLinkCondition : OfferLinkCondition
    {
        public const string PRODUCT_NAME_KEY = "product";

        public static readonly string[] FIELD_NAMES = new string[]{
            PRODUCT_NAME_KEY
        };

        public string productName;

        public ProductBoughtLinkCondition()
        {
        }

        public override bool CheckCondition(LinkConditionArgs args)
        {
            // The bought-products argument must be an array of BoughtOfferProductInfo; anything
            // else, or its absence, fails the condition.
            BoughtOfferProductInfo[] boughtProducts = args.GetArg(LinkConditionArgs.BOUGHT_PRODUCTS) as BoughtOfferProductInfo[];

            if (boughtProducts == null)
            {
                return false;
            }

            for (int i = 0; i < boughtProducts.Length; i++)
            {
                // Names are compared with ordinal string equality, so case matters and a null
                // configured name matches only a null product name.
                if (boughtProducts[i].product.productName == productName)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool InitFromJson(JSONNode json)
        {
            if (JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES) == false)
            {
                return false;
            }

            productName = json[PRODUCT_NAME_KEY];

            return true;
        }

        public override JSONNode ClassDataToJson()
        {
            JSONNode json = new JSONClass();

            json[PRODUCT_NAME_KEY] = productName;

            return json;
        }
    }
}
