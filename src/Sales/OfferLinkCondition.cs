/*
 * Abstract link condition: evaluates LinkConditionArgs and round-trips its settings through JSON
 * via IJsonParsable.
 */
using Assets.modules.utils.Json;

namespace Sales
{
    public abstract class OfferLinkCondition : IJsonParsable
    {
        public abstract bool CheckCondition(LinkConditionArgs args);

        public abstract JSONNode ClassDataToJson();

        public abstract bool InitFromJson(JSONNode json);
    }
}
