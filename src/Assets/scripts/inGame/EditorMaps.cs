/*
 * Holds the name-to-type tables that map string identifiers to cell, block, in-game resource and
 * win-condition model classes, plus a reverse type-to-name table for each. The forward tables are
 * filled by field initializers, which run before the static constructor body, so the constructor
 * can build the inverted tables from them. Because the inversion uses Add, every type may appear
 * under only one name in a forward table; a repeated type makes the static constructor throw, and
 * the class cannot then be used. The inverted tables reflect the forward tables only as they were
 * at type initialization; later edits to a forward table are not carried over.
 */
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame {

	public static class EditorMaps {
		
		/// <summary>
		/// Cell names are matched exactly with the default case-sensitive string comparer, so
		/// "honeycell" and "honeyCell" are different keys. A key's text need not match its class
		/// name: "crabGeneratorCell" resolves to ArisingBlockGeneratorCellModel.
		/// </summary>
		public static Dictionary<string, Type> CellModelTypes = new Dictionary<string, Type>(){
			{"dummy cell", typeof(CellModel)},
			{"simpleCell", typeof(SimpleCellModel)},
			{"block catch cell", typeof(BlockCatchCellModel)},
			{"block generator cell", typeof(BlockGeneratorCellModel)},
			{"teleport in cell", typeof(TeleportInCellModel)},
			{"teleport out cell", typeof(TeleportOutCellModel)},
  			{"plagueGeneratorCell", typeof(PlagueGeneratorCellModel)},
			{"honeycell", typeof(HoneyCellModel)},
			{"milk cell", typeof(MilkCellModel)},
			{"bear cell", typeof(BearCellModel)},
			{"wall cell", typeof(WallCellModel)},
			{"carpetCell", typeof(CarpetCellModel)},
  			{"crabGeneratorCell", typeof(ArisingBlockGeneratorCellModel)},
            {"ivyCell", typeof(IvyCellModel)},
		};

		/// <summary>
		/// Built in the static constructor from CellModelTypes, giving the name under which a cell
		/// model class is written.
		/// </summary>
		public static Dictionary<Type, string> CellModelTypesInverted;

		/// <summary>
		/// Block names follow the same exact-match rule as the cell table. Some keys differ from
		/// their class names, for example "sharpBlock" gives SharkBlockModel and "surpriseBlock"
		/// gives SupriseBlockModel.
		/// </summary>
		public static Dictionary<string, Type> BlockModelTypes = new Dictionary<string, Type>(){
			{"colorBlock", typeof(BlockModel)},
            {"damage on near burst block", typeof(DamageOnNearBurstBlockModel)},
            {"unShufflableBlock", typeof(UnShufflableBlockModel)},
            {"cell generator block", typeof(CellGeneratorBlockModel)},
            {"UDModificationApplyBlockModel", typeof(UdModificationApplyBlockModel)},
            {"stripBlock", typeof(StripBlockModel)},
            {"crossBlock", typeof(CrossBlockModel)},
            {"fireworkBlock", typeof(FireworkBlockModel)},
            {"bigBombBlock", typeof(BigBombBlockModel)},
            {"tntBombBlock", typeof(TntBombBlockModel)},
            {"bigTntBombBlock", typeof(BigTntBombBlockModel)},
            {"tntBlock", typeof(TntBlockModel)},
			{"multicolorBlock", typeof(MulticolorBlockModel)},
			{"colorShuffleBlock", typeof(ColorShuffleBlockModel)},
			{"movableBlock", typeof(MovableBlockModel)},
			{"crabBlock", typeof(CrabBlockModel)},
			{"compositionBlock", typeof(CompositionBlockModel)},
			{"tornadoBlock", typeof(TornadoBlockModel)},
			{"crabGeneratorBlock", typeof(CrabGeneratorBlockModel)},
			{"iceGeneratorBlock", typeof(IceGeneratorBlockModel)},
			{"labelGeneratorBlock", typeof(LabelGeneratorBlockModel)},
			{"shufflerBlock", typeof(ShufflerBlockModel)},
            {"sharpBlock", typeof(SharkBlockModel)},
			{"bucketBlock", typeof(BucketBlockModel)},
            {"stingrayBlock", typeof(StingrayBlockModel)},
            {"lampBlock", typeof(LampBlockModel)},
            {"turtleBlock", typeof(TurtleBlockModel)},
            {"pearlBlock", typeof(PearlBlockModel)},
            {"climberBlock", typeof(ClimberBlockModel)},
            {"hlineBlock", typeof(HlineBlockModel)},
            {"vlineBlock", typeof(VlineBlockModel)},
            {"bombBlock", typeof(BombBlockModel)},
            {"helperBlock", typeof(HelperBlockModel)},
	        {"movesChangeBlock", typeof(MovesChangeBlockModel)},
    	    {"rockBlock", typeof(RockBlockModel)},
            {"autoCollectingBlock", typeof(AutoCollectingBlockModel)},
            {"fireworkBoxBlock", typeof(FireworksBoxBlockModel)},
            {"fireflyJarBlock", typeof(FireflyJarBlockModel)},
            {"fireflyBlock", typeof(FireflyBlockModel)},
            {"butterflyBlock", typeof(ButterflyBlockModel) },
            {"appleBasketBlock", typeof(AppleBasketBlockModel)},
            {"appleBlock", typeof(AppleBlockModel)},
            {"jellyBlock", typeof(JellyBlockModel)},
            {"surpriseBlock", typeof(SupriseBlockModel)},
            {"arisingBlock", typeof(ArisingBlockModel) },
            {"towelRollBlock", typeof(TowelRollBlockModel) },
            {"lanternBlock", typeof(LanternBlockModel) },
            {"ivyBlock", typeof(IvyBlockModel)},
		};

		/// <summary>
		/// Reverse of BlockModelTypes, built once in the static constructor.
		/// </summary>
		public static Dictionary<Type, string> BlockModelTypesInverted;

		/// <summary>
		/// Resource names for the in-game resource models; each type here must also be unique for
		/// the inversion to succeed.
		/// </summary>
		public static Dictionary<string, Type> InGameResourceModelTypes = new Dictionary<string, Type>(){
			{"inGameResourceStepType", typeof(StepsInGameResourceModel)},
			{"inGameResourceTime", typeof(TimesInGameResourceModel)},

			//tnt
			{"tntInGameResource", typeof(TntInGameResourceModel)}
		};

		/// <summary>
		/// Reverse of InGameResourceModelTypes, built once in the static constructor.
		/// </summary>
		public static Dictionary<Type, string> InGameResourceModelTypesInverted;

		/// <summary>
		/// Win-condition names, looked up with the same exact, case-sensitive matching.
		/// </summary>
		public static Dictionary<string, Type> WinConditionModelTypes = new Dictionary<string, Type>(){
			{"winConditionScoresOnStars", typeof(ScoreWinConditionModel)},
			{"get some block", typeof(BlockWinConditionModel)},
			{"get some cell", typeof(CellWinConditionModel)},
			{"make some cell", typeof(MakeCellWinConditionModel)},
			{"passTheTunnel", typeof(TunnelWinConditionModel)},
		};

		/// <summary>
		/// Reverse of WinConditionModelTypes, built once in the static constructor.
		/// </summary>
		public static Dictionary<Type, string> WinConditionModelTypesInverted;

		/// <summary>
		/// Each inverted table is a fresh dictionary filled from its forward table; Add throws on a
		/// type that is already present, so a duplicated value stops the whole initialization
		/// rather than silently keeping one name.
		/// </summary>
		static EditorMaps() {
			CellModelTypesInverted = new Dictionary<Type, string>();
			foreach (var entry in CellModelTypes) {
				CellModelTypesInverted.Add(entry.Value, entry.Key);
			}

			BlockModelTypesInverted = new Dictionary<Type, string>();
			foreach (var entry in BlockModelTypes) {
				BlockModelTypesInverted.Add(entry.Value, entry.Key);
			}

			InGameResourceModelTypesInverted = new Dictionary<Type, string>();
			foreach (var entry in InGameResourceModelTypes) {
				InGameResourceModelTypesInverted.Add(entry.Value, entry.Key);
			}

			WinConditionModelTypesInverted = new Dictionary<Type, string>();
			foreach (var entry in WinConditionModelTypes) {
				WinConditionModelTypesInverted.Add(entry.Value, entry.Key);
			}
		}
	}
}
