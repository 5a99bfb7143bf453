/*
 * Carries named values into link conditions: a string-keyed bag filled once per purchase by
 * CreateArgs and read back by each condition's CheckCondition through GetArg.
 */
using System.Collections.Generic;

namespace Sales
{
    public class LinkConditionArgs
    {
        public const string OFFER_MODEL = "offerModel";
        public const string IS_BOUGHT = "isBought";
        public const string BOUGHT_PRODUCTS = "boughtProducts";

        /// <summary>
        /// Keys are typed as object, but SetArg is the only writer and takes a string, so every
        /// stored key is a string.
        /// </summary>
        private Dictionary<object, object> argsDictionary = new Dictionary<object, object>();

        public LinkConditionArgs()
        {
        }

        public void SetArg(string key, object value)
        {
            argsDictionary[key] = value;
        }

        public object GetArg(string key)
        {
            // A missing key yields null rather than throwing, so conditions must treat null as
            // absent.
            return argsDictionary.ContainsKey(key) ? argsDictionary[key] : null;
        }

        public static LinkConditionArgs CreateArgs(BoughtOfferInfo boughtInfo)
        {
            LinkConditionArgs args = new LinkConditionArgs();

            args.SetArg(OFFER_MODEL, boughtInfo.offerModel);
            args.SetArg(IS_BOUGHT, boughtInfo.WasBought);
            args.SetArg(BOUGHT_PRODUCTS, boughtInfo.boughtProducts);

            return args;
        }

        public override string ToString()
        {
            string result = string.Empty;

            foreach (KeyValuePair<object, object> pair in argsDictionary)
            {
                // Each pair ends with a comma and a space, so the output keeps a trailing
                // separator, and empty args give an empty string.
                result += pair.Key + ":" + pair.Value + ", ";
            }

            return result;
        }
    }
}
