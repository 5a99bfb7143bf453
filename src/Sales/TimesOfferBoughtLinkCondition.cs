/*
 * Link condition that compares the offer's bought count from OfferUserData with a configured
 * number using an operator string; both settings are read from and written to JSON under compOp
 * and timesBought.
 */
using Assets.modules.utils.Json;
using UnityEngine;

namespace Sales
{
    public class TimesOfferBoughtLinkCondition : OfferLinkCondition
    {
        public const string COMPARISON_OPERATION_KEY = "compOp";
        public const string TIMES_BOUGHT_KEY = "timesBought";

        public static readonly string[] FIELD_NAMES = new string[]{
            COMPARISON_OPERATION_KEY,
            TIMES_BOUGHT_KEY
        };

        public string comparisonOp;
        public int timesBought;

        public TimesOfferBoughtLinkCondition()
        {
        }

        public override bool CheckCondition(LinkConditionArgs args)
        {
            // Without an OfferModel argument the condition fails before the operator is looked at.
            OfferModel offerModel = args.GetArg(LinkConditionArgs.OFFER_MODEL) as OfferModel;

            if (offerModel == null)
            {
                return false;
            }

            // For example, compOp "<" with timesBought 1 passes only while the offer has never
            // been bought.
            switch (comparisonOp)
            {
                case ">":
                    return (offerModel.UserData as OfferUserData).TimesBought > timesBought;

                case ">=":
                    return (offerModel.UserData as OfferUserData).TimesBought >= timesBought;

                case "==":
                    return (offerModel.UserData as OfferUserData).TimesBought == timesBought;

                case "!=":
                    return (offerModel.UserData as OfferUserData).TimesBought != timesBought;

                case "<":
                    return (offerModel.UserData as OfferUserData).TimesBought < timesBought;

                case "<=":
                    return (offerModel.UserData as OfferUserData).TimesBought <= timesBought;

                // Any other operator string, including null, is logged and fails.
                default:
                    DebugConsole.Log("Uknown comparison operation: " + comparisonOp, LogType.Error);
                    return false;
            }
        }

        /// <summary>
        /// Returns false only when CheckJsonForFields rejects the node; the operator is stored
        /// without validation, so a bad value surfaces later in CheckCondition.
        /// </summary>
        public override bool InitFromJson(JSONNode json)
        {
            if (JsonParsableUtility.CheckJsonForFields(json, FIELD_NAMES) == false)
            {
                return false;
            }

            comparisonOp = json[COMPARISON_OPERATION_KEY];
            timesBought = json[TIMES_BOUGHT_KEY].AsInt;

            return true;
        }

        public override JSONNode ClassDataToJson()
        {
            JSONNode json = new JSONClass();

            json[COMPARISON_OPERATION_KEY] = comparisonOp;
            // Written back under the same keys that InitFromJson reads, so the settings
            // round-trip.
            json[TIMES_BOUGHT_KEY].AsInt = timesBought;

            return json;
        }
    }
}
