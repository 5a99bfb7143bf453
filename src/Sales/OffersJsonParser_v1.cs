/*
 * Builds offer models from a JSON array. Each entry must hold every offer field. Its products are
 * parsed through JsonParsableUtility.FromJson as OfferProductOverride, and its links become
 * OfferLinkModel records whose conditions are also created by FromJson. A failure at any level
 * makes the whole result null, so one bad entry discards the full array.
 */
using Assets.modules.utils.Json;

namespace Sales
{
    public sealed class OffersJsonParser_v1 : OffersJsonParser
    {
        /// <summary>
        /// These static arrays refer to constants declared below them; that works because const
        /// values are fixed at compile time and do not depend on declaration order.
        /// </summary>
        public static readonly string[] OFFER_MODEL_FIELD_NAMES = new string[]{
            OFFER_NAME_KEY,
            OFFER_IS_ENTRY,
            OFFER_DURATION_KEY,
            OFFER_NAME_LOCALIZATION_KEY,
            OFFER_POPUP_NAME_KEY,
            OFFER_BUTTON_NAME_KEY,
            OFFER_PRODUCTS_KEY,
            OFFER_LINKS_KEY
        };

        public static readonly string[] LINK_MODEL_FIELD_NAMES = new string[]{
            LINK_NEXT_OFFER_KEY,
            LINK_DELAY,
            LINK_CONDITIONS
        };

        public const string OFFER_NAME_KEY = "name";
        public const string OFFER_IS_ENTRY = "isEntry";
        public const string OFFER_DURATION_KEY = "duration";
        public const string OFFER_NAME_LOCALIZATION_KEY = "nameLocalization";
        public const string OFFER_POPUP_NAME_KEY = "popupName";
        public const string OFFER_BUTTON_NAME_KEY = "buttonName";
        public const string OFFER_PRODUCTS_KEY = "products";
        public const string OFFER_LINKS_KEY = "links";

        public const string LINK_NEXT_OFFER_KEY = "next";
        public const string LINK_DELAY = "delay";
        public const string LINK_CONDITIONS = "conditions";

        public override OfferModel[] JsonToModelsArray(JSONNode json)
        {
            // A node whose AsArray is null is treated as not an array, reported, and ends parsing.
            JSONArray jsonModelsArray = json.AsArray;

            if (jsonModelsArray == null)
            {
                LogError("json is not array");
                return null;
            }

            OfferModel[] models = new OfferModel[jsonModelsArray.Count];

            for (int i = 0; i < jsonModelsArray.Count; i++)
            {
                models[i] = JsonToModel(jsonModelsArray[i]);

                // Parsing stops at the first entry that fails, and the partly filled array is
                // dropped.
                if (models[i] == null)
                {
                    LogError("Failed to parse offer model from json");
                    return null;
                }
            }

            return models;
        }


        public override OfferModel JsonToModel(JSONNode json)
        {
            if (CheckJsonForFields(json, OFFER_MODEL_FIELD_NAMES) == false)
            {
                return null;
            }

            // The model is created with id -1 and the name from JSON; the other fields are copied
            // in afterwards.
            OfferModel offerModel = new OfferModel(-1, json[OFFER_NAME_KEY]);

            offerModel.isEntry = json[OFFER_IS_ENTRY].AsBool;
            // The required-field check only confirms that the keys exist; the values are converted
            // here without further checks.
            offerModel.duration = json[OFFER_DURATION_KEY].AsInt;
            offerModel.nameLocalizationKey = json[OFFER_NAME_LOCALIZATION_KEY];
            offerModel.popupName = json[OFFER_POPUP_NAME_KEY];
            offerModel.buttonName = json[OFFER_BUTTON_NAME_KEY];

            offerModel.offerProducts = ParseOfferProducts(json[OFFER_PRODUCTS_KEY]);
            offerModel.links = ParseOfferLinks(json[OFFER_LINKS_KEY]);

            // Products and links are both parsed before this check, so errors in both get logged
            // before the model is rejected.
            if (offerModel.offerProducts == null || offerModel.links == null)
            {
                return null;
            }

            return offerModel;
        }

        public OfferProductOverride[] ParseOfferProducts(JSONNode json)
        {
            JSONArray jsonArray = json.AsArray;

            if (jsonArray == null)
            {
                LogError("json is not array");
                return null;
            }

            OfferProductOverride[] modelsArray = new OfferProductOverride[jsonArray.Count];

            for (int i = 0; i < jsonArray.Count; i++)
            {
                // An object of another type from FromJson becomes null through the as cast and
                // counts as a failure.
                modelsArray[i] = JsonParsableUtility.FromJson(jsonArray[i]) as OfferProductOverride;

                if (modelsArray[i] == null)
                {
                    LogError("failed to parse OfferProductOverride");
                    return null;
                }
            }

            return modelsArray;
        }

        public OfferLinkModel[] ParseOfferLinks(JSONNode json)
        {
            JSONArray jsonArray = json.AsArray;

            if (jsonArray == null)
            {
                LogError("json is not array");
                return null;
            }

            OfferLinkModel[] modelsArray = new OfferLinkModel[jsonArray.Count];

            for (int i = 0; i < jsonArray.Count; i++)
            {
                // Links follow the same stop-at-first-failure rule as the offer array.
                modelsArray[i] = ParseOfferLink(jsonArray[i]);

                if (modelsArray[i] == null)
                {
                    LogError("Failed to parse offer link");
                    return null;
                }
            }

            return modelsArray;
        }

        public OfferLinkModel ParseOfferLink(JSONNode json)
        {
            if (CheckJsonForFields(json, LINK_MODEL_FIELD_NAMES) == false)
            {
                return null;
            }

            OfferLinkModel offerLink = new OfferLinkModel();

            offerLink.nextOfferName = json[LINK_NEXT_OFFER_KEY];
            offerLink.delay = json[LINK_DELAY].AsInt;

            // The conditions node must be an array even when empty; an empty array yields a link
            // with zero conditions.
            JSONArray conditionsArray = json[LINK_CONDITIONS].AsArray;

            if (conditionsArray == null)
            {
                LogError("json is not array");
                return null;
            }

            offerLink.conditions = new OfferLinkCondition[conditionsArray.Count];

            for (int i = 0; i < conditionsArray.Count; i++)
            {
                // Each entry may produce any OfferLinkCondition subclass, so one link can mix
                // condition kinds; a result of any other type is rejected.
                offerLink.conditions[i] = JsonParsableUtility.FromJson(conditionsArray[i]) as OfferLinkCondition;

                if (offerLink.conditions[i] == null)
                {
                    LogError("Failed to parse OfferLinkCondition");
                    return null;
                }
            }

            return offerLink;
        }

        public override JSONNode ModelToJson(OfferModel offerModel)
        {
            return null;
        }
    }
}
