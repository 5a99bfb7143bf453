/*
 * Holds resource names as string constants, plus a lookup that maps some of them to integer ids.
 * Several constants share a value with another: BoostSwapElementsName equals BoostSwapElements,
 * BoostCannonName equals BoostBailerResourceName, and BoostSwordName equals BoostCannonHorizontal.
 * Code comparing names therefore cannot tell the members of each pair apart.
 */
using System.Collections.Generic;

namespace GEM
{
	public class Resources
	{
		public const string LifeResourceName = "life";
		public const string RumResourceName = "rum";
		public const string MovesResourceName = "moves";
		public const string BoostHammerResourceName = "boostHammer";
		public const string BoostScrewResourceName = "boostScrew";
		public const string BoostBailerResourceName = "boostBailer";
		public const string BoostCannonHorizontal = "boostCannonHor";
		public const string BoostSwapElements = "boostSwapElements";
		public const string BoostWave = "boostWave";
		public const string BoostRndColorBomb = "boostRndColorBomb";
        public const string BoostColorBomb = "boostColorBomb";
        public const string BoostGun = "boostGun";
		public const string AdditionalMovesForAdsResourceName = "additionalMovesForAds";
		public const string AdditionalBombsForAdsResourceName = "additionalBombsForAds";
		public const string AdditionalMovesResourceName = "additionalMoves";
		public const string AdditionalBombsResourceName = "additionalBombs";
		public const string AdditionalSecondsResourceName = "additionalSeconds";
		public const string CompassResourceName = "compass";
		public const string HornResourceName = "horn";
		public const string AccessToBonusLevelResourceName = "accessToBonusLevel";
		public const string FreeWheelSpinResourceName = "wheelSpin";
		/// <summary>
		/// The three constants from here repeat existing values; changing one without its partner
		/// makes the pair stop matching.
		/// </summary>
		public const string BoostSwapElementsName = "boostSwapElements";
		public const string BoostCannonName = "boostBailer";
		public const string BoostSwordName = "boostCannonHor";
		public const string CoinResourceName = "coins";
		public const string GoldResourceName = "gold";
        public const string OpenedChestsResourceName = "chest";
		public const string AmuletMovesResourceName = "amuletMoves";
		public const string AmuletBombResourceName = "amuletBomb";
		public const string CollectableLifeResourceName = "collectableLife";
		public const string BonusGoldResourceName = "bonusGold";
		public const string BonusLifeResourceName = "bonusLife";
		public const string BonusHornResourceName = "bonusHorn";
		public const string BonusAmuletMovesResourceName = "bonusAmuletMoves";
		public const string BonusAmuletBombResourceName = "bonusAmuletBomb";
		public const string BonusBoostHammerResourceName = "bonusBoostHammer";

        /// <summary>
        /// Builds a new dictionary on each call, so callers may change it freely. It holds only 22
        /// names, so bonus, amulet, collectable and some boost names such as BoostGun have no id,
        /// and lookups for them need TryGetValue or ContainsKey. The ids have gaps at 18, 19, 25
        /// and 26. Adding one of the duplicate-value constants here would throw, because
        /// Dictionary.Add rejects a key that is already present.
        /// </summary>
        public static Dictionary<string, int> GetIDMap()
        {
            var map = new Dictionary<string, int>();
            map.Add(LifeResourceName, 3);
            map.Add(CoinResourceName, 4);
            map.Add(RumResourceName, 5);
            map.Add(MovesResourceName, 6);
            map.Add(BoostHammerResourceName, 7);
            map.Add(BoostScrewResourceName, 8);
            map.Add(BoostBailerResourceName, 9);
            map.Add(CompassResourceName, 10);
            map.Add(HornResourceName, 11);
            map.Add(AccessToBonusLevelResourceName, 12);
            map.Add(FreeWheelSpinResourceName, 13);
            map.Add(GoldResourceName, 14);
            map.Add(BoostRndColorBomb, 15);
            map.Add(BoostColorBomb, 16);
            map.Add(BoostWave, 17);
            map.Add(AdditionalMovesResourceName, 20);
            map.Add(AdditionalBombsResourceName, 21);
            map.Add(AdditionalSecondsResourceName, 22);
            map.Add(BoostCannonHorizontal, 23);
            map.Add(AdditionalMovesForAdsResourceName, 24);
            map.Add(AdditionalBombsForAdsResourceName, 27);
            map.Add(OpenedChestsResourceName, 28);
            return map;
        }
	}
}
