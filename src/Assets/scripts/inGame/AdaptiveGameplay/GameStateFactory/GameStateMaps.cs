/*
 * Static lookup tables that translate cell and block view names into numeric codes, and some of
 * those codes back into names. Keys come from CellModelProvider.CellViewEnum2String and
 * BlockModelProvider.BlockViewEnum2String, or are written as literal strings. Forward tables map a
 * name to a small type code, to a bit or bit-field value inside one int, to a shift amount, or to
 * a win-condition target number. Reverse tables map selected codes back to one chosen name. Every
 * field is built by a static initializer on first use of GameStateMaps, so both provider
 * dictionaries must already contain each enum member named here; otherwise that first use throws.
 */
using Match3Editor;
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay.GameStateFactory
{
    using CellModelProvider = global::Match3Editor.CellModelProvider;

    /// <summary>
    /// The class has only static fields and no methods. Each collection initializer calls Add once
    /// per entry, in the order written. A repeated key in any Dictionary therefore throws
    /// ArgumentException during type initialization, and every later access to the class then
    /// throws TypeInitializationException. A new key must not equal any key already in the same
    /// table, including an enum-derived string that happens to match a literal one. The fields are
    /// public and not readonly, so any caller that adds, removes or replaces entries changes the
    /// lookups seen by every other caller for the rest of the process.
    /// </summary>
    public static class GameStateMaps
    {
        /// <summary>
        /// Maps the two simple cell views to the same byte code, 1. A lookup therefore shows that a
        /// cell is one of these two kinds, but not which one. The indexer throws
        /// KeyNotFoundException for any other view name, including the ice, dust and carpet views,
        /// which appear only in cellDecoratorMap. Use TryGetValue when the name may fall outside
        /// this table. The values are bytes, so a literal added here must lie between 0 and 255 or
        /// the initializer will not compile. Zero is not used, so default(byte) differs from every
        /// code listed here.
        /// </summary>
        public static Dictionary<string, byte> cellMap = new Dictionary<string, byte>
        {
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.simple1], 1},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.simple2], 1}
        };
        /// <summary>
        /// Maps cell overlay views to values laid out as bit fields that do not overlap. The three
        /// ice levels form a two-bit field that starts at bit 2, with level n stored as n &lt;&lt;
        /// 2: jb_ice1 gives 4, jb_ice2 gives 8 and jb_ice3 gives 12, and (12 &gt;&gt; 2) &amp; 3
        /// gives back level 3. jb_halloween_dust shares the level-1 value 4 with jb_ice1, so the
        /// number alone cannot tell them apart. The carpet value 4096 is bit 12 on its own, well
        /// above the ice field. A carpet and any ice level can therefore be combined without
        /// collision, for example 4096 | 8 = 4104.
        /// </summary>
        public static Dictionary<string, int> cellDecoratorMap = new Dictionary<string, int>
        {
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice1], 4},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_halloween_dust], 4},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice2], 8},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice3], 12},
            {"carpetCellView", 4096}
        };
        /// <summary>
        /// Holds the same four view names that carry the ice field in cellDecoratorMap, leaving out
        /// the carpet. A Contains test therefore separates those overlays from other cell
        /// decorators in constant time. cellWinConditionTargets also lists exactly these four
        /// names, so a new ice-type view has to be added to all three tables to keep them
        /// consistent. HashSet.Add ignores a repeated element instead of throwing. If two enum
        /// members ever produced the same string, the set would quietly hold fewer than four names,
        /// whereas the dictionaries in this class would fail during initialization.
        /// </summary>
        public static HashSet<string> iceViews = new HashSet<string>
        {
            CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice1],
            CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_halloween_dust],
            CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice2],
            CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice3]
        };

        /// <summary>
        /// Maps each block view name to a byte type code. Codes 1 to 7 are colors. Each colored
        /// family (plain, Hline, Vline, Bomb, Helper and jb_ TNT) reuses the same seven codes in
        /// the order red, blue, yellow, purple, green, cyan, black. For example, blueVlineBlock,
        /// blueBombBlock and jb_blueTnt all give 2. For the Bomb, Helper and TNT views, the variant
        /// is carried instead by a flag in blockDecoratorMap. Multi-part views also share one code:
        /// the four octopus corners give 11, and cats_barrel1 to cats_barrel6 all give 51. No name
        /// maps to 0, 12, 13, 18, 19 or 98. Values must stay within 0 to 255.
        /// </summary>
        public static Dictionary<string, byte> blockMap = new Dictionary<string, byte>
        {
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redHlineBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueHlineBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowHlineBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleHlineBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenHlineBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanHlineBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackHlineBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redVlineBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueVlineBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowVlineBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleVlineBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenVlineBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanVlineBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackVlineBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redBombBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueBombBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowBombBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleBombBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenBombBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanBombBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackBombBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redHelperBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueHelperBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowHelperBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleHelperBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenHelperBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanHelperBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackHelperBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_redTnt], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blueTnt], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_yellowTnt], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_purpleTnt], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_greenTnt], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cyanTnt], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackTnt], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.multicolor], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_barrel], 20},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing1], 21},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing2], 22},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing3], 23},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing4], 24},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing5], 25},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor1], 26},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor2], 27},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell1], 28},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell2], 29},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_starfish], 30},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck1], 31},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck2], 32},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck3], 33},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck4], 34},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing1], 35},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing2], 36},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing3], 37},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing4], 38},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing5], 39},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_wall], 9},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_plagueEmitter], 10},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusBottmRight], 11},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusBottomLeft], 11},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusTopLeft], 11},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusTopRight], 11},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crabCave], 14},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_spider], 15},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateTopLeft], 16},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateTopRight], 16},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateBottomLeft], 17},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateBottomRight], 16},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel1], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel2], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel3], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel4], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel5], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel6], 51},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.pearl], 52},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.pearl2], 52},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal1], 60},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal2], 61},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal3], 62},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal4], 63},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal5], 64},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.red_shield], 70},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blue_shield], 71},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellow_shield], 72},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purple_shield], 73},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.green_shield], 74},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyan_shield], 75},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.black_shield], 76},
            {"fireworkBlockView", 77},
            {"bigBombBlockView", 78},
            {"tntBombBlockView", 79},
            {"bigTntBombBlockView", 80},
            {"movesChangeBlockView", 81},
            {"fireflyJar", 87},
            {"jb_bucket", 88},
            {"torvorio_bucket", 89},
            {"emeraldBlockView", 90},
            {"fireworkRed", 91},
            {"fireworkBlue", 92},
            {"fireworkYellow", 93},
            {"fireworkPurple", 94},
            {"fireworkGreen", 95},
            {"fireworkCyan", 96},
            {"fireworkBlack", 97},
            {"blue_box_1", 70},
            {"blue_box_2", 70},
            {"blue_box_3", 70},
            {"yellow_box_1", 71},
            {"yellow_box_2", 71},
            {"yellow_box_3", 71},
            {"purple_box_1", 72},
            {"purple_box_2", 72},
            {"purple_box_3", 72},
            {"red_box_1", 73},
            {"red_box_2", 73},
            {"red_box_3", 73},
            {"green_box_1", 74},
            {"green_box_2", 74},
            {"green_box_3", 74},
            {"orange_box_1", 75},
            {"orange_box_2", 75},
            {"orange_box_3", 75},
            {"cherryBlockView", 99},
            {"basketBottomLeft", 100},
            {"basketBottomRight", 100},
            {"basketTopLeft", 100},
            {"basketTopRight", 100},
            {"statueBlockView1", 101},
            {"statueBlockView2", 101},
            {"statueBlockView3", 101},
            {"surpriseBlockView", 102},
            {"redCrabBlock", 103},
            {"blueCrabBlock", 104},
            {"yellowCrabBlock", 105},
            {"purpleCrabBlock", 106},
            {"greenCrabBlock", 107},
            {"cyanCrabBlock", 108},
            {"blackCrabBlock", 109},
            {"lanternBlockView", 110},
            {"towelRollBlockView", 111}
        };

        /// <summary>
        /// Decodes a type code back into one view name. For the color codes 1 to 7, it returns only
        /// the plain block, never the line, bomb, helper or TNT view that shares the code in
        /// blockMap. A trip through blockMap and then this table turns redHlineBlock (1) into
        /// redBlock, and tntBlockMap holds the TNT names for those same codes. Code 52 returns
        /// pearl, not pearl2. Codes 77 to 80 and 110 use the same literal strings as blockMap, so
        /// those names survive the round trip unchanged. Codes with no entry here, such as 8, 11 or
        /// 20, make the indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, string> colorBlockMap = new Dictionary<int, string>
        {
            {1, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redBlock]},
            {2, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueBlock]},
            {3, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowBlock]},
            {4, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleBlock]},
            {5, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenBlock]},
            {6, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanBlock]},
            {7, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackBlock]},
            {52, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.pearl]},
            {77, "fireworkBlockView"},
            {78, "bigBombBlockView"},
            {79, "tntBombBlockView"},
            {80, "bigTntBombBlockView"},
            {91, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redFireworkBox]},
            {92, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueFireworkBox]},
            {93, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowFireworkBox]},
            {94, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleFireworkBox]},
            {95, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenFireworkBox]},
            {96, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanFireworkBox]},
            {97, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackFireworkBox]},
            {110, "lanternBlockView"}
        };

        /// <summary>
        /// Decodes the shared color codes 1 to 7 into the jb_ TNT view of that color, in the same
        /// order blockMap uses. It pairs with the 256 value that blockDecoratorMap gives every jb_
        /// TNT view. For example, jb_greenTnt maps to 5 in blockMap and to 256 in
        /// blockDecoratorMap, and tntBlockMap[5] returns jb_greenTnt. Only colors are covered: 0, 8
        /// and every higher code are absent, so the indexer throws for them. A new color would need
        /// matching codes in blockMap, colorBlockMap and this table for a name to survive the trip
        /// from name to code and back.
        /// </summary>
        public static Dictionary<int, string> tntBlockMap = new Dictionary<int, string>
        {
            {1, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_redTnt]},
            {2, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blueTnt]},
            {3, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_yellowTnt]},
            {4, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_purpleTnt]},
            {5, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_greenTnt]},
            {6, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cyanTnt]},
            {7, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackTnt]}
        };

        /// <summary>
        /// Inverts blockMap exactly over the codes 20 to 39. Each of these twenty names maps to the
        /// same number in both tables, and blockWinConditionTargets gives those names the same
        /// numbers too; jb_shell1, for instance, is 28 in all three. Within this range each code
        /// belongs to exactly one name, so going from name to code and back returns the original
        /// name, unlike colorBlockMap. Renumbering any of these views means changing all three
        /// tables together. Otherwise the tables will disagree about which view a given number
        /// stands for.
        /// </summary>
        public static Dictionary<int, string> duckBlockMap = new Dictionary<int, string>
        {
            {20, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_barrel]},
            {21, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing1]},
            {22, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing2]},
            {23, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing3]},
            {24, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing4]},
            {25, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing5]},
            {26, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor1]},
            {27, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor2]},
            {28, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell1]},
            {29, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell2]},
            {30, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_starfish]},
            {31, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck1]},
            {32, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck2]},
            {33, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck3]},
            {34, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck4]},
            {35, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing1]},
            {36, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing2]},
            {37, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing3]},
            {38, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing4]},
            {39, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing5]}
        };

        /// <summary>
        /// Maps block overlays and special variants to bits or bit fields within one int. From low
        /// to high: ivy uses bit 1 (2). A three-bit field at bit 3 holds n &lt;&lt; 3 for jb_box1
        /// to jb_box5 (8 to 40), for cats_prison1 to cats_prison3 (8 to 24) and for every cats_gift
        /// view (8). Chains use n &lt;&lt; 6, TNT bit 8 and jb_plague bit 9. Crabs use n &lt;&lt;
        /// 11, jb_webEmitter bit 13 and labels n &lt;&lt; 14. jb_vortex and dirtyBlockView share 63
        /// &lt;&lt; 17. Single bits 23 to 29 go to tornado, lightning, helper, bomb, iceBlock1,
        /// iceBlock2 and earth. Bits 0, 2, 10, 30 and 31 are free.
        /// </summary>
        public static Dictionary<string, int> blockDecoratorMap = new Dictionary<string, int>
        {
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackLabel], 16384},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shrimp], 32768},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_fish], 49152},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cuttlefish], 65536},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain1], 64},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain2], 128},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain3], 192},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_redTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blueTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_yellowTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_purpleTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_greenTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cyanTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackTnt], 256},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_plague], 512},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_vortex], 8257536},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab1], 2048},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab2], 4096},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_webEmitter], 8192},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box1], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box2], 16},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box3], 24},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box4], 32},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box5], 40},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_tornado], 8388608},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_lightning], 16777216},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackBombBlock], 67108864},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackHelperBlock], 33554432},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_gift1], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_gift2], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_gift3], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_prison1], 8},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_prison2], 16},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_prison3], 24},
            {"iceBlock1", 134217728},
            {"iceBlock2", 268435456},
            {"earthBlockView", 536870912},
            {"ivyBlockView", 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.dirtyBlockView], 8257536}
        };

        /// <summary>
        /// Inverts the four label entries of blockDecoratorMap. The keys are the whole shifted
        /// field values, not the levels, so jb_fish is found under 49152 (3 &lt;&lt; 14) and not
        /// under 3. A decorator word must be reduced to just the label field before the lookup. If
        /// other bits are set, for example 49152 | 256 = 49408 for a fish label plus the TNT bit,
        /// the full word is not a key and the indexer throws KeyNotFoundException. A clear field
        /// (0) has no entry. Neither do the remaining field values 81920 to 114688 (5 &lt;&lt; 14
        /// to 7 &lt;&lt; 14).
        /// </summary>
        public static Dictionary<int, string> labelBlockMap = new Dictionary<int, string>
        {
            {16384, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackLabel]},
            {32768, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shrimp]},
            {49152, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_fish]},
            {65536, BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cuttlefish]}
        };

        /// <summary>
        /// Per-name values for blocks whose decorator encodes a level or life count. The chain
        /// value 6, box value 3 and crab value 11 equal the lowest bit of each one's field in
        /// blockDecoratorMap. For example, jb_chain2 = 128 = 2 &lt;&lt; 6, so shifting right by 6
        /// gives level 2. jellyBlockView has no entry in blockDecoratorMap, and its value 13 is
        /// used only here, as GameState.JELLY_BASE in the cell decorator.
        /// </summary>
        public static Dictionary<string, int> lifeDependentBlockMap = new Dictionary<string, int>
        {
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain1], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain2], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain3], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box1], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box2], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box3], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box4], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box5], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab1], 11},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab2], 11},
            {"jellyBlockView", 13}
        };

        /// <summary>
        /// Maps block views to target numbers that follow a numbering separate from blockMap, so
        /// values from the two tables cannot be swapped. Colors 1 to 7 and the range 20 to 39 agree
        /// with blockMap. Shields, however, are 100 to 106 here but 70 to 76 there, and 60 to 63
        /// here are the four label views, while blockMap uses 60 to 64 for cats_animal. Several
        /// names share one target, so the number alone does not say which of them was meant.
        /// cats_barrel1 to cats_barrel6 give 90, pearl and pearl2 give 86, iceBlock1 and iceBlock2
        /// give 130, the three statues give 132 and the seven colored crabs give 133.
        /// </summary>
        public static Dictionary<string, int> blockWinConditionTargets = new Dictionary<string, int>
        {
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.redBlock], 1},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blueBlock], 2},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellowBlock], 3},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purpleBlock], 4},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.greenBlock], 5},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyanBlock], 6},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blackBlock], 7},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_barrel], 20},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing1], 21},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing2], 22},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing3], 23},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing4], 24},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_thing5], 25},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor1], 26},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_anchor2], 27},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell1], 28},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shell2], 29},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_starfish], 30},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck1], 31},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck2], 32},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck3], 33},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_duck4], 34},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing1], 35},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing2], 36},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing3], 37},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing4], 38},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_thing5], 39},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blackLabel], 60},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shrimp], 61},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_fish], 62},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cuttlefish], 63},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_redTnt], 70},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blueTnt], 71},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_yellowTnt], 72},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_purpleTnt], 73},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_greenTnt], 74},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cyanTnt], 75},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box1], 80},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box2], 81},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box3], 82},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box4], 83},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box5], 84},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel1], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel2], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel3], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel4], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel5], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_barrel6], 90},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.pearl], 86},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.pearl2], 86},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal1], 91},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal2], 92},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal3], 93},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal4], 94},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cats_animal5], 95},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.red_shield], 100},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.blue_shield], 101},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.yellow_shield], 102},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.purple_shield], 103},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.green_shield], 104},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.cyan_shield], 105},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.black_shield], 106},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain1], 107},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain2], 108},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain3], 109},
            {"fireflyBlockView", 113},
            {"fireworkBlockView", 114},
            {"bigBombBlockView", 115},
            {"tntBombBlockView", 116},
            {"bigTntBombBlockView", 117},
            {"emeraldBlockView", 118},
            {"fireworkRed", 119},
            {"fireworkBlue", 120},
            {"fireworkYellow", 121},
            {"fireworkPurple", 122},
            {"fireworkGreen", 123},
            {"fireworkCyan", 124},
            {"fireworkBlack", 125},
            {"multicolorBlock", 126},
            {"cherryBlockView", 128},
            {"appleBlockView", 129},
            {"iceBlock1", 130},
            {"iceBlock2", 130},
            {BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_plague], 131},
            {"statueBlockView1", 132},
            {"statueBlockView2", 132},
            {"statueBlockView3", 132},
            {"redCrabBlock", 133},
            {"blueCrabBlock", 133},
            {"yellowCrabBlock", 133},
            {"purpleCrabBlock", 133},
            {"greenCrabBlock", 133},
            {"cyanCrabBlock", 133},
            {"blackCrabBlock", 133},
            {"lanternBlockView", 134},
            {"ivyBlockView", 135}
        };

        /// <summary>
        /// Maps cell views to target numbers. Compared with blockWinConditionTargets, the values 8,
        /// 9, 10, 112 and 127 appear in no block entry, while 135 is given both to ivyCellView here
        /// and to ivyBlockView there. The ice values 8 to 10 number levels 1 to 3 in sequence and
        /// differ from the bit values 4, 8 and 12 in cellDecoratorMap. So jb_ice2 is 9 here but 8
        /// there, and a number taken from one table cannot stand in for the other.
        /// jb_halloween_dust shares 8 with jb_ice1 here, just as it shares 4 with it in
        /// cellDecoratorMap.
        /// </summary>
        public static Dictionary<string, int> cellWinConditionTargets = new Dictionary<string, int>
        {
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice1], 8},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_halloween_dust], 8},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice2], 9},
            {CellModelProvider.CellViewEnum2String[CellModelProvider.CellView.jb_ice3], 10},
            {"bear_cell", 112},
            {"carpetCellView", 127},
            {"ivyCellView", 135}
        };
    }
}
