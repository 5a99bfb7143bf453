/*
 * Holds the naming tables and constant strings used to build analytics events. Init merges the
 * defaults from DefaultGameAnalyticsConstants with game-specific additions into static fields. The
 * lookup helpers then translate product ids, item ids and resource names, returning the input or
 * "Unknown" when a table is null or has no entry. BusinessEvents maps the active scene to a cart
 * name, while DesignEvents and ProgressionEvents hold format strings and name parts for event ids.
 */
using UnityEngine;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using System.Collections.Generic;

namespace UniversalAnalytics {
    public static class GameAnalyticsConstants
    {
        public static class BusinessEvents
        {
            public const float EVENT_TRACK_DELAY = 0.5f;

            /// <summary>
            /// Items whose ids are reported as their own type instead of being looked up in
            /// itemIdsAndTypes.
            /// </summary>
            public static readonly string[] delayedItemIds = new[] { "unlockBonusLevel", "accessToBonusLevel" };

            /// <summary>
            /// Example: "unlockBonusLevel" returns "unlockBonusLevel"; any other non-empty id falls
            /// through to the outer table lookup, which gives "Unknown" when the id is not mapped.
            /// </summary>
            public static string GetItemTypeById(string itemId) {
                if(string.IsNullOrEmpty(itemId) || delayedItemIds == null) {
                    return unknown;
                }
                for(int i = 0; i < delayedItemIds.Length; i++) {
                    if(delayedItemIds[i] == itemId) {
                        return itemId;
                    }
                }
                return GameAnalyticsConstants.GetItemTypeById(itemId);
            }

            /// <summary>
            /// Compares against the scene names configured in SceneGameSettings, checking in-game,
            /// then lobby, then preloader; the first match decides, and an unmatched name gives
            /// "Unknown".
            /// </summary>
            public static string GetCartBySceneName(string sceneName) {
                GameSettingsModule.SceneGameSettings sceneGameSettings = GameSettingsModule.SceneGameSettings.Instance;
                if(sceneName == sceneGameSettings[GameSettingsModule.GameScenes.InGame]) {
                    return ingameScene;
                }
                if(sceneName == sceneGameSettings[GameSettingsModule.GameScenes.Lobby]) {
                    return lobbyScene;
                }
                if(sceneName == sceneGameSettings[GameSettingsModule.GameScenes.Preloader]) {
                    return preloaderScene;
                }
                return unknown;
            }

            public static string GetCurrentCart() {
                return GetCartBySceneName(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// unknown is the fallback of the item type and cart lookups; the three scene values are
        /// the cart names that GetCartBySceneName returns.
        /// </summary>
        public const string unknown = "Unknown";
        public const string preloaderScene = "Preloader";
        public const string lobbyScene = "Lobby";
        public const string ingameScene = "Ingame";

        /// <summary>
        /// These tables stay null until Init runs.
        /// </summary>
        public static Dictionary<string, string> itemIdsAndTypes;

        public static Dictionary<string, string> productIdToGAId;
        public static Dictionary<string, string> idSubStrs;

        public static string[] unsendableResourcesProducts;

        public static Dictionary<string, string> resourceNames;

        public static List<DefaultGameAnalyticsConstants.ItemIdMod> itemIdMods;

        /// <summary>
        /// For each table, starts from a copy of the defaults and lets every new entry replace the
        /// default with the same key, so the given values win. The dictionary arguments and
        /// newItemIdMods are enumerated directly and must not be null; only
        /// newUnsendableResourcesProducts may be null.
        /// </summary>
        public static void Init(Dictionary<string, string> newItemIdsAndTypes, Dictionary<string, string> newProductIdToGAId, Dictionary<string, string> newIdSubStrs, Dictionary<string, string> newResourceNames, List<DefaultGameAnalyticsConstants.ItemIdMod> newItemIdMods, string[] newUnsendableResourcesProducts) {
            itemIdsAndTypes = new Dictionary<string, string>(DefaultGameAnalyticsConstants.itemIdsAndTypes);
            foreach (var item in newItemIdsAndTypes) {
                if (!itemIdsAndTypes.ContainsKey(item.Key)) {
                    itemIdsAndTypes.Add(item.Key, item.Value);
                } else {
                    itemIdsAndTypes.Remove(item.Key);
                    itemIdsAndTypes.Add(item.Key, item.Value);
                }
            }

            productIdToGAId = new Dictionary<string, string>(DefaultGameAnalyticsConstants.productIdToGAId);
            foreach (var item in newProductIdToGAId) {
                if (!productIdToGAId.ContainsKey(item.Key)) {
                    productIdToGAId.Add(item.Key, item.Value);
                } else {
                    productIdToGAId.Remove(item.Key);
                    productIdToGAId.Add(item.Key, item.Value);
                }
            }

            idSubStrs = new Dictionary<string, string>(DefaultGameAnalyticsConstants.idSubStrs);
            foreach (var item in newIdSubStrs) {
                if (!idSubStrs.ContainsKey(item.Key)) {
                    idSubStrs.Add(item.Key, item.Value);
                } else {
                    idSubStrs.Remove(item.Key);
                    idSubStrs.Add(item.Key, item.Value);
                }
            }
            resourceNames = new Dictionary<string, string>(DefaultGameAnalyticsConstants.resourceNames);
            foreach (var item in newResourceNames) {
                if (!resourceNames.ContainsKey(item.Key)) {
                    resourceNames.Add(item.Key, item.Value);
                } else {
                    resourceNames.Remove(item.Key);
                    resourceNames.Add(item.Key, item.Value);
                }
            }

            // A new mod removes the first existing mod with the same itemId and itemIdAppendix,
            // then is appended. Mods that share an itemId but differ in appendix are all kept, and
            // ModifyItemId uses the earliest one whose popup matches.
            itemIdMods = new List<DefaultGameAnalyticsConstants.ItemIdMod>(DefaultGameAnalyticsConstants.itemIdMods);
            for (int i = 0; i < newItemIdMods.Count; i++) {
                for (int j = 0; j < itemIdMods.Count; j++) {
                    if (itemIdMods[j].itemId == newItemIdMods[i].itemId) {
                        if (itemIdMods[j].itemIdAppendix == newItemIdMods[i].itemIdAppendix) {
                            itemIdMods.RemoveAt(j);
                            break;
                        }
                    }
                }
                itemIdMods.Add(newItemIdMods[i]);
            }

            // Concatenates the default and new lists, defaults first, treating null as empty and
            // keeping duplicates. Example: 2 defaults and 3 new entries give a 5-slot array with
            // the new entries at indices 2 to 4.
            unsendableResourcesProducts = new string[(DefaultGameAnalyticsConstants.unsendableResourcesProducts == null ? 0 : DefaultGameAnalyticsConstants.unsendableResourcesProducts.Length) + (newUnsendableResourcesProducts == null ? 0 : newUnsendableResourcesProducts.Length)];
            int index = 0;
            if(DefaultGameAnalyticsConstants.unsendableResourcesProducts != null) {
                for(int i = 0; i < DefaultGameAnalyticsConstants.unsendableResourcesProducts.Length; i++) {
                    unsendableResourcesProducts[i] = DefaultGameAnalyticsConstants.unsendableResourcesProducts[i];
                }
                index = DefaultGameAnalyticsConstants.unsendableResourcesProducts.Length;
            }
            if(newUnsendableResourcesProducts != null) {
                for(int i = 0; i < newUnsendableResourcesProducts.Length; i++) {
                    unsendableResourcesProducts[i + index] = newUnsendableResourcesProducts[i];
                }
            }
        }

        /// <summary>
        /// An exact entry in productIdToGAId is tried first; if that left the id unchanged, the
        /// first key in idSubStrs that prefixes it supplies the result, in the dictionary's
        /// enumeration order. Example: with only {"coins_": "Coins"} in idSubStrs, "coins_100"
        /// gives "Coins", and an unmatched id is returned unchanged.
        /// </summary>
        public static string ProductIdToGAId(string productId) {
            var result = productId;
            if(productIdToGAId != null && productIdToGAId.ContainsKey(productId)) {
                result = productIdToGAId[productId];
            }
            // Also reached when an exact entry maps an id to itself.
            if(result == productId && idSubStrs != null) {
                foreach(var pair in idSubStrs) {
                    if(productId.StartsWith(pair.Key)) {
                        result = pair.Value;
                        break;
                    }
                }
            }
            return result;
        }

        public static string GetItemTypeById(string itemId) {
            if (string.IsNullOrEmpty(itemId) || itemIdsAndTypes == null) {
                return unknown;
            }
            if(itemIdsAndTypes.ContainsKey(itemId)) {
                return itemIdsAndTypes[itemId];
            }
            return unknown;
        }

        /// <summary>
        /// Returns false only when str is listed in unsendableResourcesProducts; a null or empty
        /// str, or no list before Init, counts as sendable.
        /// </summary>
        public static bool CheckForSendability(string str) {
            if(unsendableResourcesProducts == null || string.IsNullOrEmpty(str)) {
                return true;
            }
            for(int i = 0; i < unsendableResourcesProducts.Length; i++) {
                if(str == unsendableResourcesProducts[i]) {
                    return false;
                }
            }
            return true;
        }

        public static class DesignEvents
        {
            /// <summary>
            /// Colon-separated templates for string.Format with three, four or five parts, in the
            /// same shape as SETTINGS_PANEL_OPEN.
            /// </summary>
            public const string FORMAT = "{0}:{1}:{2}";
            public const string FORMAT_EXT_4 = "{0}:{1}:{2}:{3}";
            public const string FORMAT_EXT_5 = "{0}:{1}:{2}:{3}:{4}";
            public const string START_MENU = "Menu:StartMenu:Start";
            public const string SOCIAL = "Social";

            public const string SETTINGS = "Settings";
            public const string PANEL = "Panel";
            public const string SETTINGS_PANEL_OPEN = "Settings:Panel:Open";
            public const string MUSIC = "Music";
            public const string SOUND = "Sound";
            public const string PROGRESSION = "Progression";
            public const string LVL_TARGETS_POPUP = "LevelTargetsPopup";
            public const string WIN_POPUP = "WinPopup";
            /// <summary>
            /// Template that takes the move count, so 3 gives "3MovesLeft".
            /// </summary>
            public const string ALMOST_OUT_OF_MOVES = "{0}MovesLeft";

            /// <summary>
            /// Looked up on each access, so it reflects the resourceNames set by Init.
            /// </summary>
            public static string gold_currency {
                get { return GameAnalyticsConstants.ConvertResourceName("gold"); }
            }

            public const string CANNON = "Cannon";
            public const string LOSE_POPUP = "LosePopup";
            public const string PRE_LOSE = "Prelose";
            public const string PRE_LOSE_FORTUNE = "FortuneDrum";
            public const string BONUS_LVL = "BonusLvl";
            public const string TIME_BOUGHT = "TimeBought";
            public const string ADVERT = "Ad";
            public const string PICK_LEVEL = "PickLevel";
            public const string SESSION_TRACKING = "sessionTracking";
            public const string TIMING = "Timing";
        }

        public static class ProgressionEvents
        {
            public const string PROGRESSION_STATUS = "ProgressionStatus";
            public const string START = "Start";
            public const string COMPLETE = "Complete";
            public const string FAIL = "Fail";
            /// <summary>
            /// With 1 this gives "progression01"; the zero is literal, so 12 gives
            /// "progression012".
            /// </summary>
            public const string PROGRESSION_FORMAT = "progression0{0}";
            public const string PRE_WIN = "Final";
            public const string SCORE = "Score";
        }

        /// <summary>
        /// Returns the mapped name when present, otherwise the input unchanged.
        /// </summary>
        public static string ConvertResourceName(string resourceName) {
            var result = resourceName;
            if (resourceNames != null && resourceNames.ContainsKey(resourceName)) {
                result = resourceNames[resourceName];
            }
            return result;
        }

        /// <summary>
        /// Tries the mods only while a popup is active. The first mod whose itemId matches, and
        /// whose popupName equals the active popup's name either as is or with the "(Clone)" suffix
        /// Unity adds on instantiation, has its appendix appended. Example: a mod for "buyMoves" on
        /// "LosePopup" with appendix "_lose" turns "buyMoves" into "buyMoves_lose" while
        /// "LosePopup(Clone)" is open. With a popup active, itemIdMods is read directly, so Init
        /// must have run.
        /// </summary>
        public static string ModifyItemId(string itemId) {
            PopupManager popupManager = Singleton<PopupManager>.Instance;
            if (popupManager == null || popupManager.ActivePopup == null) {
                return itemId;
            }

            for (int i = 0; i < itemIdMods.Count; i++) {
                if (itemIdMods[i].itemId == itemId) {
                    if (itemIdMods[i].popupName == popupManager.ActivePopup.name
                        || (itemIdMods[i].popupName + "(Clone)") == popupManager.ActivePopup.name) {
                        return itemId + itemIdMods[i].itemIdAppendix;
                    }
                }
            }

            return itemId;
        }
    }
}
