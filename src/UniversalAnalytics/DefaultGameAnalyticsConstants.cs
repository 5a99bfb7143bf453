/*
 * Static lookup tables for analytics item naming: item ids mapped to category names, product ids
 * mapped to item ids, resource names mapped to other names, and a list of products flagged as
 * unsendable. The fields are public and mutable, and idSubStrs and itemIdMods start empty.
 */
using System.Collections.Generic;

namespace UniversalAnalytics
{
    public static class DefaultGameAnalyticsConstants
    {
        /// <summary>
        /// Keys are item ids and values are the category each id belongs to; several ids share a
        /// category such as continuity.
        /// </summary>
        public static Dictionary<string, string> itemIdsAndTypes = new Dictionary<string, string>()
        {
            {"big_gun", "lastChanceItem"},
            {"lifeRegen", "continuity"},
            {"lifeMax1", "continuity"},
            {"lifeMax3", "continuity"},
            {"life5", "continuity"},
            {"lives_unlim_3day", "continuity"},
            {"lives_unlim_1day", "continuity"},
            {"lives_unlim_2hour", "continuity"},
            {"lives_unlim_1week", "continuity"},
            {"wheelSpinRegen", "drumFortune"},
            {"paidSpin", "drumFortune"},
            {"drumSpin", "drumFortune"},
            {"drumPrize", "drumFortune"},
            {"levelCancel", "continuity"},
            {"startedGame", "continuity"},
            {"winReward", "continuity"},
            {"freeResource", "continuity"},
            {"buyBooster", "booster"},
            {"unlocker", "unlockEpisode"},
            {"unlockByGold", "unlockEpisode"},
            {"unlockerUnlimWeek", "unlockEpisode"},
            {"add_moves_boostHammer", "preLoseRestore"},
            {"add_moves_boostCannonHor", "preLoseRestore"},
            {"add_moves_boostColorBomb", "preLoseRestore"},
            {"add_seconds", "preLoseRestore"},
            {"add_moves_5", "preLoseRestore"},
            {"add_bombs", "preLoseRestore"},
            {"moves_for_ads", "videoAdReward"},
            {"moves_bombs_for_ads", "videoAdReward"}
        };

        /// <summary>
        /// Groups an item id with a popup name and an appendix string, all set together through the
        /// constructor.
        /// </summary>
        public struct ItemIdMod
        {
            public string itemId;
            public string popupName;
            public string itemIdAppendix;

            public ItemIdMod(string newItemId, string newPopupName, string newItemIdAppendix)
            {
                itemId = newItemId;
                popupName = newPopupName;
                itemIdAppendix = newItemIdAppendix;
            }
        }

        /// <summary>
        /// Both values are keys of itemIdsAndTypes, so a product id can be translated and then
        /// categorized, for example wheel_spin to paidSpin to drumFortune.
        /// </summary>
        public static Dictionary<string, string> productIdToGAId = new Dictionary<string, string>()
        {
            {"lives_unlim", "lives_unlim_3day"},
            {"wheel_spin", "paidSpin"}
        };

        public static Dictionary<string, string> idSubStrs = new Dictionary<string, string>();

        public static string[] unsendableResourcesProducts = { "tournament_worldChamp" };
        /// <summary>
        /// Maps a resource name to another name, for example rum to unlocker.
        /// </summary>
        public static Dictionary<string, string> resourceNames = new Dictionary<string, string>()
        {
            {"rum", "unlocker" },
            {"additionalMovesForAds", "additionalMoves" },
            {"additionalBombsForAds", "additionalBombs" }
        };

        public static List<ItemIdMod> itemIdMods = new List<ItemIdMod>();
    }
}
