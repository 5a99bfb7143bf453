/*
 * Link condition that passes when its stored purchase flag equals the isBought argument; that flag
 * is its only setting and is read from and written to JSON.
 */
using Assets.modules.utils.Json;

namespace Sales
{
    public class OfferBoughtLinkCondition : OfferLinkCondition
    {
        public const string IS_BOUGHT_KEY = "isBought";

        public static readonly string[] FIELD_NAMES = new string[]{
            IS_BOUGHT_KEY
        };

        public bool isBought;

        public OfferBoughtLinkCondition()
        {
        }

        public override bool CheckCondition(LinkConditionArgs args)
        {
            object isBought = args.GetArg(IS_BOUGHT_KEY);

            // Anything other than a boxed bool, including a missing key, counts as false, so a
            // condition configured with isBought false passes when the argument is absent.
            return this.isBought == (isBought != null && isBought is bool ? (bool)isBought : false);
        }

        public override bool InitFromJson(JSONNode json)
        {
            if (JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES) == false)
            {
                return false;
            }

            isBought = json[IS_BOUGHT_KEY].AsBool;

            return true;
        }

        public override JSONNode ClassDataToJson()
        {
            JSONNode json = new JSONClass();

            json[IS_BOUGHT_KEY].AsBool = isBought;

            return json;
        }
    }
}
