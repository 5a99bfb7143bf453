/*
 * Holds static lookup tables for analytics. Only itemIdsAndTypes has entries, mapping six gold
 * pack ids to the buyGold type, while the other maps, the product array and the mod list start
 * empty.
 */
using System.Collections.Generic;

namespace UniversalAnalytics
{
    public static class PCGameAnalyticsConstants
    {
        /// <summary>
        /// These fields are public and not readonly, so other code can replace or fill the tables
        /// at runtime.
        /// </summary>
        public static Dictionary<string, string> itemIdsAndTypes = new Dictionary<string, string>()
        {
            {"gold_pack_1", "buyGold"},
            {"gold_pack_2", "buyGold"},
            {"gold_pack_3", "buyGold"},
            {"gold_pack_4", "buyGold"},
            {"gold_pack_5", "buyGold"},
            {"gold_pack_6", "buyGold"},
        };

        public static Dictionary<string, string> productIdToGAId = new Dictionary<string, string>();

        public static Dictionary<string, string> idSubStrs = new Dictionary<string, string>();

        public static string[] unsendableResourcesProducts = new string[] {};

        public static Dictionary<string, string> resourceNames = new Dictionary<string, string>();

        public static List<DefaultGameAnalyticsConstants.ItemIdMod> itemIdMods = new List<DefaultGameAnalyticsConstants.ItemIdMod>();
    }
}
