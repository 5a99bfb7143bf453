/*
 * Abstract contract for turning offer JSON into OfferModel objects and back; field checks and
 * error logging are forwarded to JsonParsableUtility for subclasses.
 */
using Assets.modules.utils.Json;

namespace Sales
{
    public abstract class OffersJsonParser
    {
        public abstract OfferModel JsonToModel(JSONNode json);

        public abstract JSONNode ModelToJson(OfferModel offerModel);

        public abstract OfferModel[] JsonToModelsArray(JSONNode json);

        protected bool CheckJsonForFields(JSONNode json, string[] fieldNames)
        {
            return JsonParsableUtility.CheckJsonForFields(json, fieldNames);
        }

        protected void LogError(string errorString)
        {
            JsonParsableUtility.LogError(errorString);
        }
    }
}
