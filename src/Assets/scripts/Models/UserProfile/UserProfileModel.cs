/*
 * Holds the whole persisted user profile: identity, spending, install and last-enter times, social
 * ids, and per-level, session, purchase and advertisement records. It also holds karma values,
 * focus group data and the highest app version seen. FromJson builds a model with field defaults,
 * overwrites only the keys present and hands each list entry to that record type's FromJson;
 * ToJson writes everything back as one JSON object. Spending in USD is stored in JSON, but when it
 * is absent CalculateUSDSpent rebuilds it from the purchase list, so purchases must be parsed
 * first.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;
// ReSharper disable InconsistentNaming
// ReSharper disable NotAccessedField.Global
// ReSharper disable BuiltInTypeReferenceStyle
namespace Assets.scripts.Models.UserProfile
{
    [Serializable]
    public class UserProfileModel
    {
        public int Id;

        public string Age;

        public string Name;

        /// <summary>
        /// Only for backward compatibility
        /// </summary>
        [Obsolete("Only for backward compatibility")]
        public string Gender = string.Empty;

        public int AmountMoneySpend;

        [NonSerialized]
        public float AmountMoneySpentUsd;

        [NonSerialized]
        public int AmountProductsBuy;

        public bool IsOrganic = true;
        
        /// <summary>
        /// Only for backward compatibility
        /// </summary>
        [Obsolete("Only for backward compatibility")]
        public DateTime DateOfBirth;

        public DateTime AppInstallDate = DateTime.UtcNow;

        public Dictionary<string, string> SocialNetworkIds = new Dictionary<string, string>();

        public List<UserLevelModel> LevelModels = new List<UserLevelModel>();

        public List<UserSessionModel> SessionModels = new List<UserSessionModel>();

        public List<PurchaseModel> PurchaseModels = new List<PurchaseModel>();

        public List<AdvertismentModel> AdvertismentModels = new List<AdvertismentModel>();

        /// <summary>
        /// A Unix timestamp taken at construction. FromJson overwrites it with the stored value
        /// when one is present.
        /// </summary>
        public int LastEnter = TimeUtils.GetUnixTimeStamp();

        public float baseKarma;

        public float overrideKarma;

        public int carmaOverrideAttemptsLeft;
        
        public int maximalWonLevel;

        public string focusGroupId = string.Empty;

        public FocusGroups.FocusGroupInfo currentFocusGroupInfo;

        public bool questFocusGroupChangeAllowed = true;

        /// <summary>
        /// Defaults to the running app's version, but FromJson sets it to an empty string when the
        /// key is missing, so such a profile reports no version.
        /// </summary>
        public string higherUserAppVersion = UnityEngine.Application.version;

        public UserProfileModel()
        {
        }

        /// <summary>
        /// Deserialize profile from json node.
        /// Need throw exception if something incorect.  
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static UserProfileModel FromJson(JSONNode json)
        {
            // Fields keep their initializer values unless a key below overrides them.
            var profileModel = new UserProfileModel();

            var NodeName = "Id";
            if (json[NodeName] != null)
            {
                profileModel.Id = json[NodeName].AsInt;
            }

            NodeName = "AmountMoneySpend";
            if (json[NodeName] != null)
            {
                profileModel.AmountMoneySpend = json[NodeName].AsInt;
            }

            NodeName = "AmountProductsBuy";
            if (json[NodeName] != null)
            {
                profileModel.AmountProductsBuy = json[NodeName].AsInt;
            }

            NodeName = "IsOrganic";
            if (json[NodeName] != null)
            {
                profileModel.IsOrganic = json[NodeName].AsBool;
            }

            NodeName = "AppInstallDate";
            if (json[NodeName] != null)
            {
                // If the key exists but cannot be parsed, TryParse writes DateTime.MinValue and
                // replaces the construction-time default. Only a missing key keeps the current
                // time.
                DateTime.TryParse(json[NodeName], out profileModel.AppInstallDate);
            }

            NodeName = "SocialNetworkIds";
            if (json[NodeName] != null)
            {
                profileModel.SocialNetworkIds = new Dictionary<string, string>();
                // Keys are copied as strings into a fresh dictionary, which replaces the empty
                // default.
                var elements = (json[NodeName] as JSONClass).getKeys();
                foreach (var key in elements)
                {
                    profileModel.SocialNetworkIds.Add(key, json[NodeName][key]);
                }
            }

            NodeName = "LevelModels";
            if (json[NodeName] != null)
            {
                var arrayNode = json[NodeName].AsArray;
                // Lists are replaced only when their key exists. Otherwise the empty lists from
                // the initializers remain.
                profileModel.LevelModels = new List<UserLevelModel>();
                for (var i = 0; i < arrayNode.Count; i++)
                {
                    profileModel.LevelModels.Add(UserLevelModel.FromJson(arrayNode[i]));
                }
            }

            //=== SessionModels ===
            NodeName = "SessionModels";
            if (json[NodeName] != null)
            {
                var arrayNode = json[NodeName].AsArray;
                profileModel.SessionModels = new List<UserSessionModel>();
                for (var i = 0; i < arrayNode.Count; i++)
                {
                    profileModel.SessionModels.Add(UserSessionModel.FromJson(arrayNode[i]));
                }
            }

            //=== PurchaseModels ===
            NodeName = "PurchaseModels";
            if (json[NodeName] != null)
            {
                var arrayNode = json[NodeName].AsArray;
                profileModel.PurchaseModels = new List<PurchaseModel>();
                for (var i = 0; i < arrayNode.Count; i++)
                {
                    profileModel.PurchaseModels.Add(PurchaseModel.FromJson(arrayNode[i]));
                }
            }

            //=== AdvertismentModels ===
            NodeName = "AdvertismentModels";
            // Unlike the other lists, the advertisement list is always replaced. A value that is
            // not a JSON array is treated as absent, which gives an empty list.
            var jsonArray = json[NodeName] as JSONArray;
            profileModel.AdvertismentModels = new List<AdvertismentModel>();
            if (jsonArray != null)
            {
                for (var i = 0; i < jsonArray.Count; i++)
                {
                    profileModel.AdvertismentModels.Add(AdvertismentModel.FromJson(jsonArray[i]));
                }

            }

            NodeName = "LastEnter";
            if (json[NodeName] != null)
            {
                profileModel.LastEnter = json[NodeName].AsInt;
            }

            NodeName = "overrideKarma";
            if (json[NodeName] != null)
            {
                profileModel.overrideKarma = json[NodeName].AsFloat;
            }

            NodeName = "baseKarma";
            if (json[NodeName] != null)
            {
                profileModel.baseKarma = json[NodeName].AsFloat;
            }

            NodeName = "carmaOverrideAttemptsLeft";
            if (json[NodeName] != null)
            {
                profileModel.carmaOverrideAttemptsLeft = json[NodeName].AsInt;
            }

            NodeName = "maximalWonLevel";
            if (json[NodeName] != null)
            {
                profileModel.maximalWonLevel = json[NodeName].AsInt;
            }

            NodeName = "focusGroupId";
            if (json[NodeName] != null)
            {
                profileModel.focusGroupId = json[NodeName];
            }

            NodeName = "questFocusGroupChangeAllowed";
            if (json[NodeName] != null)
            {
                profileModel.questFocusGroupChangeAllowed = json[NodeName].AsBool;
            }

            NodeName = "currentFocusGroupInfo";
            if (json[NodeName] != null)
            {
                // When the key is absent this stays null, and UserProfileProvider then fills in
                // the default focus group.
                profileModel.currentFocusGroupInfo = FocusGroups.FocusGroupInfo.FromJsonLowCase(json[NodeName], 1, string.Empty);
            }

            NodeName = "higherUserAppVersion";
            if (json[NodeName] != null)
            {
                profileModel.higherUserAppVersion = json[NodeName].Value;
            }
            else
            {
                profileModel.higherUserAppVersion = string.Empty;
            }

            NodeName = "AmountMoneySpentUsd";
            if (json[NodeName] != null)
            {
                profileModel.AmountMoneySpentUsd = json[NodeName].AsFloat;
            }
            else
            {
                // This computation depends on PurchaseModels having been read above. Run earlier,
                // it would total the empty initial list and yield 0.
                profileModel.AmountMoneySpentUsd = profileModel.CalculateUSDSpent();
            }

            return profileModel;
        }

        public JSONNode ToJson()
        {
            // Null collections are written as an empty object or array rather than left out, so a
            // round trip turns null into empty.
            var jsonClass = new JSONClass();
            var nodeName = "Id";
            jsonClass[nodeName].AsInt = Id;
            nodeName = "AmountMoneySpend";
            jsonClass[nodeName].AsInt = AmountMoneySpend;
            nodeName = "AmountMoneySpentUsd";
            // Written even though the field is NonSerialized, so the next FromJson reads this
            // value instead of recomputing it.
            jsonClass[nodeName].AsFloat = AmountMoneySpentUsd;
            nodeName = "AmountProductsBuy";
            jsonClass[nodeName].AsInt = AmountProductsBuy;
            nodeName = "IsOrganic";
            jsonClass[nodeName].AsBool = IsOrganic;

            nodeName = "AppInstallDate";
            // Written in the current culture's format, which FromJson parses with
            // DateTime.TryParse.
            jsonClass[nodeName] = AppInstallDate.ToString();

            nodeName = "SocialNetworkIds";
            var jSONDict = new JSONClass();
            if (SocialNetworkIds != null)
            {
                foreach (var item in SocialNetworkIds)
                {
                    jSONDict[item.Key] = item.Value;
                }
            }
            jsonClass[nodeName] = jSONDict;

            nodeName = "LevelModels";
            var jsonArray = new JSONArray();
            if (LevelModels != null)
            {
                for (var i = 0; i < LevelModels.Count; i++)
                {
                    jsonArray.Add(LevelModels[i].ToJson());
                }
            }
            jsonClass[nodeName] = jsonArray;

            nodeName = "SessionModels";
            jsonArray = new JSONArray();
            if (SessionModels != null)
            {
                for (var i = 0; i < SessionModels.Count; i++)
                {
                    jsonArray.Add(SessionModels[i].ToJson());
                }
            }
            jsonClass[nodeName] = jsonArray;


            nodeName = "PurchaseModels";
            jsonArray = new JSONArray();
            if (PurchaseModels != null)
            {
                for (var i = 0; i < PurchaseModels.Count; i++)
                {
                    jsonArray.Add(PurchaseModels[i].ToJson());
                }

            }
            jsonClass[nodeName] = jsonArray;

            nodeName = "AdvertismentModels";
            jsonArray = new JSONArray();
            if (AdvertismentModels != null)
            {
                for (var i = 0; i < AdvertismentModels.Count; i++)
                {
                    jsonArray.Add(AdvertismentModels[i].ToJson());
                }

            }
            jsonClass[nodeName] = jsonArray;

            nodeName = "LastEnter";
            jsonClass[nodeName].AsInt = LastEnter;
            nodeName = "overrideKarma";
            jsonClass[nodeName].AsFloat = overrideKarma;
            nodeName = "baseKarma";
            jsonClass[nodeName].AsFloat = baseKarma;
            nodeName = "carmaOverrideAttemptsLeft";
            jsonClass[nodeName].AsInt = carmaOverrideAttemptsLeft;
            nodeName = "maximalWonLevel";
            jsonClass[nodeName].AsInt = maximalWonLevel;
            nodeName = "focusGroupId";
            jsonClass[nodeName] = focusGroupId;
            nodeName = "questFocusGroupChangeAllowed";
            jsonClass[nodeName].AsBool = questFocusGroupChangeAllowed;
            // Left out when null, so a reload leaves it null.
            if (currentFocusGroupInfo != null)
            {
                nodeName = "currentFocusGroupInfo";
                jsonClass[nodeName] = currentFocusGroupInfo.ToJson();
            }

            nodeName = "higherUserAppVersion";
            jsonClass[nodeName] = higherUserAppVersion;

            return jsonClass;
        }

        /// <summary>
        /// Sums, in USD, the prices of purchases flagged IsRealPrice and skips the others. Each
        /// price must read as an amount, a space and a currency code, so "4.99 usd" parses 4.99 and
        /// converts it with code "USD".
        /// </summary>
        float CalculateUSDSpent()
        {
             var result = 0f;
             for (int i = 0; i < PurchaseModels.Count; i++)
             {
                 if (PurchaseModels[i].IsRealPrice)
                 {
                     // Only the first two space-separated parts are used, and anything after them
                     // is ignored.
                     var priceParts = PurchaseModels[i].Price.Split(' ');
                     float price;
                     // TryParsePrice runs before the length check, so a price with no space is
                     // still parsed, then logged and skipped because it has no currency part.
                     if (BillingModule.BillingManager.TryParsePrice(priceParts[0], out price) && priceParts.Length >= 2)
                     {
                        // Codes are uppercased, so "usd" and "USD" reach ConvertToUSD identically.
                        result += BillingModule.BillingManager.ConvertToUSD(priceParts[1].ToUpper(), price);
                     }
                     else
                     {
                        DebugConsole.Log("Unable to parse parse price. Product :: " + PurchaseModels[i].Product + " :: Price :: " + PurchaseModels[i].Price);
                     }
                 }
             }
             return result;
        }
    }
}
