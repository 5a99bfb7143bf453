/*
 * Simulates a 9-row by 12-column match-three board so that candidate player moves can be
 * generated, applied and scored. GeneratePlayerMoves clones the state for each legal swap. Swaps
 * that involve a multicolor or bomb block go through DoComboMove; swaps that form a line of three
 * go through Blow. Both feed cells into a damage queue that ProcessDamagingQueue drains through
 * DamageCell, and the flags DamageCell returns can add more cells to the same pass. Blow finds
 * runs with MarkSegmentsOfThree, groups them with BFS and hands each group to ProcessComponent,
 * while Collapse and CollapseDucks move blocks along gravity and collect ducks at an exit.
 * GetTotalEstimate turns progress plus a board heuristic into a distance that CompareByEstimate
 * sorts by; Init fills static type tables lazily, and the scratch buffers are static, so one
 * state's Blow, DoComboMove or estimate must finish before another state starts one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.scripts.inGame;
using UnityEngine;
using Random = System.Random;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    /// <summary>
    /// Per-instance arrays (blockType, blockDecorator, cellDecorator, movesToAction and the three
    /// progress arrays) describe one board position and are deep-copied by Clone. Board geometry,
    /// gravity, win condition types and denominators are static and shared by every instance, so
    /// every live state is read against the level currently loaded into those statics.
    /// </summary>
    public class GameState
    {
        public float inGameDuration;

        /// <summary>
        /// One condition type code per win-condition index; AddProgressToConditionType and
        /// IsTargetCell compare these codes with the *_CONDITION constants. GetTotalEstimate and
        /// IsProgressInsideTargets index the per-instance progress arrays with this array's
        /// indices, so all of them must have the same length.
        /// </summary>
        public static byte[] winConditions;
        /// <summary>
        /// Number of collected items that brings a condition's progress to 1.0. Each increment adds
        /// delta / denominator × progressMultiplier, so with a denominator of 20 and a multiplier
        /// of 1 one collected item adds 0.05.
        /// </summary>
        public static int[] winConditionDenominator;
        /// <summary>
        /// Progress per condition. Nothing caps it, so overcollecting pushes it above 1; IsFinal
        /// treats 0.9999 as reached.
        /// </summary>
        public float[] winConditionProgresses;
        /// <summary>
        /// Lower and upper bound of the progress a generated state should aim for. GetTotalEstimate
        /// scores the distance from their midpoint, and IsProgressInsideTargets checks progress
        /// against both bounds with a 1e-6 tolerance.
        /// </summary>
        public float[] winConditionMinTargteProgress;	// Фактически дельта, показ. крайние значения
        public float[] winConditionMaxTargteProgress;

        /// <summary>
        /// Direction indices match positions in di and dj: direction d moves di[d] rows and dj[d]
        /// columns. Bit 1 &lt;&lt; d of cellBlockedDirections forbids swapping a cell that way in
        /// GeneratePlayerMoves.
        /// </summary>
        public const int DIRECTION_UP = 0;
        public const int DIRECTION_DOWN = 1;
        public const int DIRECTION_LEFT = 2;
        public const int DIRECTION_RIGHT = 3;

        /// <summary>
        /// Number of shuffled clones GenerateShuffles returns in one call.
        /// </summary>
        public const int NUM_SHUFFLES = 10;
        /// <summary>
        /// Length of the lookup tables indexed by a blockType byte. Every block type code must stay
        /// below 200, or those lookups throw.
        /// </summary>
        public const int MAX_BLOCK_TYPE = 200;
        /// <summary>
        /// Board size. The flat scratch queues are allocated with NUM_ROWS * NUM_COLS = 108
        /// entries.
        /// </summary>
        public const int NUM_ROWS = 9;
        public const int NUM_COLS = 12;

        /// <summary>
        /// Row and column offsets of the four edge neighbours, in DIRECTION_* order. Every
        /// neighbour loop in the class walks these two arrays together.
        /// </summary>
        private static int[] di = new[] {-1, 1, 0, 0};
        private static int[] dj = new[] {0, 0, -1, 1};

        /// <summary>
        /// Marker for "no stored move". Rows and columns never reach 255, so after Clone the bonus
        /// placement in ProcessComponent matches no cell until StoreLastMove records a real swap.
        /// </summary>
        private const byte NO_MOVE = 255;

        /// <summary>
        /// Bits of the static mark grid. MarkSegmentsOfThree sets the two run bits, BFS adds
        /// CELL_VISITED, and ProcessComponent clears a cell back to 0 once its group has been
        /// handled.
        /// </summary>
        private const int CELL_MARKED_RIGHT = 1; // horizontal trios
        private const int CELL_MARKED_DOWN = 4; // vertical trios
        private const int CELL_VISITED = 2; // used in BFS
        private const int CELL_MARKED = CELL_MARKED_RIGHT | CELL_MARKED_DOWN;

        /// <summary>
        /// Values of the static damagedCells grid during one damage pass. 0 means the cell is not
        /// queued yet and CELL_DAMAGED means it is queued. CELL_BOSS_DAMAGED on a boss main cell
        /// means the boss already lost a point in this pass.
        /// </summary>
        private const int CELL_DAMAGED = 1; // processed by DamageComponent

        private const int CELL_BOSS_DAMAGED = 2; // Boss damaged

        /// <summary>
        /// Flags DamageCell returns to ask ProcessDamagingQueue for extra damage. They can be ORed:
        /// a colored block carrying both BOMB2_DECORATOR and HELPER_DECORATOR returns
        /// SIDE_DAMAGE_AROUND | SIDE_DAMAGE_TARGET, and both areas are then queued.
        /// </summary>
        private const int SIDE_DAMAGE_HORIZONTAL = 1 << 0;
        private const int SIDE_DAMAGE_VERTICAL = 1 << 1;
        private const int SIDE_DAMAGE_LEAST_AMOUNT = 1 << 2;
        private const int SIDE_DAMAGE_AROUND = 1 << 3;
        private const int SIDE_DAMAGE_TARGET = 1 << 4;
        private const int SIDE_DAMAGE_BOMB1 = 1 << 5;
        private const int SIDE_DAMAGE_BOMB2 = 1 << 6;
        private const int SIDE_DAMAGE_BOMB3 = 1 << 7;
        private const int SIDE_DAMAGE_BOMB4 = 1 << 8;

        /// <summary>
        /// Column and row pair used for the gravity start positions that Collapse walks from.
        /// </summary>
        public struct intVec2
        {
            public int c;
            public int r;

            public intVec2(int c, int r)
            {
                this.c = c;
                this.r = r;
            }
        }

/// <summary>
/// Win-condition type codes; their ranges map onto block or decorator values by offset. Color
/// condition n targets colored block n. Ice conditions 8..10 target cells whose initial ice level
/// is 1..3. Duck conditions reuse the duck block codes themselves. Mark, box and chain conditions
/// are MIN plus level minus 1.
/// </summary>
public const int COLOR_MIN_CONDITION = 1;
public const int COLOR_MAX_CONDITION = 7;
        public const int ICE_CONDITION_BASE = 8;
        public const int MAX_ICE_LEVEL = 3;
        public const int DUCK_CONDITION_MIN = 20;
        public const int DUCK_CONDITION_MAX = 50;
        public const int MARK_CONDITION_MIN = 60;
        public const int MARK_CONDITION_MAX = 64;
        /// <summary>
        /// Conditions 70..75 count colored blocks with BOMB_DECORATOR by color, 70 for color 1.
        /// BOMB1_CONDITION..BOMB4_CONDITION instead count destroyed bomb blocks
        /// BOMB1_BLOCK..BOMB4_BLOCK.
        /// </summary>
        public const int BOMB_MIN_CONDITION = 70;
        public const int BOMB_MAX_CONDITION = 75;
        public const int BOX_MIN_CONDITION = 80;
        public const int BOX_MAX_CONDITION = 84;
        public const int PEARL_CONDITION = 86;
        public const int BARREL_CONDITION = 90;
        /// <summary>
        /// Animal and shield conditions follow block order: ANIMAL_MIN (60) maps to 91 and
        /// SHIELD_MIN (70) maps to 100, so shield block 72 counts toward condition 102.
        /// </summary>
        public const int ANIMAL_MIN_CONDITION = 91;
        public const int ANIMAL_MAX_CONDITION = 97;
        public const int SHIELD_MIN_CONDITION = 100;
        public const int SHIELD_MAX_CONDITION = 106;
        public const int CHAIN_MIN_CONDITION = 107;
        public const int CHAIN_MAX_CONDITION = 111;
        public const int BEAR_CONDITION = 112;
        public const int FIREFLY_CONDITION = 113;
        public const int BOMB1_CONDITION = 114;
        public const int BOMB2_CONDITION = 115;
        public const int BOMB3_CONDITION = 116;
        public const int BOMB4_CONDITION = 117;
        public const int EMERALD_CONDITION = 118;
        public const int FIREWORK_BOX_MIN_CONDITION = 119;
        public const int FIREWORK_BOX_MAX_CONDITION = 125;
        public const int MULTICOLOR_CONDITION = 126;
        public const int CARPET_CONDITION = 127;
        public const int CHERRY_CONDITION = 128;
        public const int APPLE_CONDITION = 129;
        public const int ICE_BLOCK_CONDITION = 130;
        public const int PLAGUE_CONDITION = 131;
        public const int STATUE_CONDITION = 132;
        public const int CRAB_CONDITION = 133;
        public const int LANTERN_CONDITION = 134;
        public const int IVY_CONDITION = 135;

        /// <summary>
        /// cellType values. A hole is never filled, matched, swapped or pulled from by gravity.
        /// </summary>
        public const byte HOLE = 0;
        public const byte NON_HOLE = 1;

        /// <summary>
        /// Bits that belong to the cell rather than its block, so Shift and SwapElements leave them
        /// in place. Bits 0-1 hold current ice, 2-3 initial ice, 4-11 a bear's width and height, 12
        /// carpet, and 13-15 jelly layers.
        /// </summary>
        public int[,] cellDecorator;

        /// <summary>
        /// Current ice level in bits 0-1. DamageCell lowers it by one each time a colored or
        /// multicolor block on the cell is destroyed, and the step that reaches 0 credits
        /// ICE_CONDITION_BASE + initial level - 1. With initial and current level 2, two blocks
        /// must be destroyed there, and the second credits condition 9.
        /// </summary>
        public const int ICE_CURRENT_BASE = 0;
        private const int ICE_CURRENT_DECORATOR = 0b11 << ICE_CURRENT_BASE;
        private const int CURRENT_ICE_DAMAGE = 1;

        /// <summary>
        /// Initial ice level. DamageCell never changes it, so it survives melting, and IsTargetCell
        /// and GetIceConditionEstimate key on it.
        /// </summary>
        public const int ICE_BEGIN_BASE = 2;
        private const int ICE_BEGIN_DECORATOR = 0b11 << ICE_BEGIN_BASE;

        /// <summary>
        /// A bear is stored on one anchor cell, with its width in bits 4-7 and its height in bits
        /// 8-11. BEAR_DECORATOR covers both nibbles, and ProcessBearCells and InitBonusComputation
        /// read them at BEAR_BASE and BEAR_BASE + 4.
        /// </summary>
        public const int BEAR_BASE = 4;
        public const int BEAR_WIDTH_BASE = 4;
        public const int BEAR_HEIGHT_BASE = 8;
        public const int BEAR_DECORATOR = 0xFF << BEAR_BASE;
        public const int CARPET_DECORATOR = 1 << 12; // carpet under block

        /// <summary>
        /// Jelly layer count in bits 13-15. A hit not absorbed by an earlier layer removes one
        /// jelly layer and leaves the block untouched.
        /// </summary>
        public const int JELLY_BASE = 13;
        public const int JELLY_DECORATOR = 0b111 << JELLY_BASE;
        /// <summary>
        /// When == and VerifyStateModifications compare cell decorators, only current ice and bear
        /// bits count; carpet, jelly and initial ice differences are ignored.
        /// </summary>
        private const int MEANINGFUL_CELL_DECORATOR = ICE_CURRENT_DECORATOR | BEAR_DECORATOR;

        /// <summary>
        /// blockType codes. Colored blocks 1..7 share numbers with color conditions, and ducks
        /// 20..50 share numbers with duck conditions, which lets several formulas reuse the code
        /// directly.
        /// </summary>
        public const byte NO_BLOCK = 0;

        public const byte COLORED_MIN = 1;
        public const byte COLORED_MAX = 7;
        public const byte MULTICOLOR_BLOCK = 8;
        public const byte WALL_BLOCK = 9;
        public const byte PLAGUE_EMITTER_BLOCK = 10;
        public const byte HEDGEHOG_FISH_BLOCK = 11;
        public const byte TORNADO_BLOCK = 12;
        public const byte AFTER_TORNADO_BLOCK = 13;
        public const byte SEAHORSE_EMITTER_BLOCK = 14;
        public const byte WEB_EMITTER_BLOCK = 15;
        /// <summary>
        /// BOSS_BLOCK_MAIN anchors a 2×2 boss whose other three cells hold BOSS_BLOCK at +1 row, +1
        /// column and both. Only the main cell's counter decides when the whole boss is removed.
        /// </summary>
        public const byte BOSS_BLOCK = 16;
        public const byte BOSS_BLOCK_MAIN = 17;

        public const byte DUCK_BLOCK_MIN = 20;
        public const byte DUCK_BLOCK_MAX = 50;
        public const byte BARREL = 51;
        public const byte PEARL = 52;

        public const byte ANIMAL_MIN = 60;
        public const byte ANIMAL_MAX = 66;

        public const byte SHIELD_MIN = 70;
        public const byte SHIELD_MAX = 76;
        public const byte BOMB1_BLOCK = 77;
        public const byte BOMB2_BLOCK = 78;
        public const byte BOMB3_BLOCK = 79;
        public const byte BOMB4_BLOCK = 80;
        public const byte MOVES_ADD_BLOCK = 81;
        public const byte BOX1_BLOCK = 82;
        public const byte BOX2_BLOCK = 83;
        public const byte BOX3_BLOCK = 84;
        public const byte BOX4_BLOCK = 85;
        public const byte BOX5_BLOCK = 86;
        public const byte FIREFLY_JAR_BLOCK = 87;
        public const byte COLOR7_GENERATOR_BLOCK = 88;
		public const byte COLOR4_GENERATOR_BLOCK = 89;
        public const byte EMERALD_BLOCK = 90;
        public const byte FIREWORK_BOX_BLOCK_MIN = 91;
        public const byte FIREWORK_BOX_BLOCK_MAX = 97;
        public const byte EARTH_BLOCK = 98;
        public const byte CHERRY_BLOCK = 99;
        public const byte APPLE_BASKET_BLOCK = 100;
        public const byte STATUE_BLOCK = 101;
        public const byte SURPRISE_BLOCK = 102;
        public const byte CRAB_BLOCK_MIN = 103;
        public const byte CRAB_BLOCK_MAX = 109;
        public const byte LANTERN_BLOCK = 110;
        public const byte TOWEL_ROLL_BLOCK = 111;

        /// <summary>
        /// Block in each cell and its decorator bits. Both travel with the block in Shift,
        /// SwapElements and shuffles.
        /// </summary>
        public byte[,] blockType;
        /// <summary>
        /// Bits 0-1 hold ivy, 3-5 box level, 6-7 chain level, 8 bomb, 9 plague, 11-12 seahorse, 13
        /// web and 14-16 mark level. From bit 17 comes the vortex color set, then 23 tornado, 24
        /// tornado wreckage, 25 helper, 26 BOMB2_DECORATOR, 27-28 ice block and 29 earth.
        /// </summary>
        public int[,] blockDecorator;

        public const int ALL_DECORATORS = 0x3FFFFFFF;

        public const int IVY_DECORATOR_BASE = 0;
        public const int IVY_DECORATOR = 0b11 << IVY_DECORATOR_BASE;
        /// <summary>
        /// DamageCell subtracts this unit directly, so a two-level ivy needs two hits, and only the
        /// hit that clears both bits credits IVY_CONDITION.
        /// </summary>
        public const int IVY_DAMAGE = 1 << IVY_DECORATOR_BASE;

        /// <summary>
        /// Box level 1..7 in three bits. Each hit subtracts BOX_DAMAGE and credits the level the
        /// box had before the hit, so a level-2 box gives one item to condition 81 and then one to
        /// condition 80.
        /// </summary>
        public const int BOX_BASE = 3;
        public const int BOX_DECORATOR = 0b111 << BOX_BASE;

        /// <summary>
        /// Chain level in two bits, damaged and credited like boxes, starting from
        /// CHAIN_MIN_CONDITION.
        /// </summary>
        public const int CHAIN_BASE = 6;
        public const int CHAIN_DECORATOR = 0b11 << CHAIN_BASE;

        /// <summary>
        /// A colored block with a countdown stored in movesToAction; ProcessBombs lowers it each
        /// turn.
        /// </summary>
        public const int BOMB_DECORATOR = 1 << 8;
        public const int PLAGUE_DECORATOR = 1 << 9;

        /// <summary>
        /// One bit per allowed color, starting at this base. ProcessVortexes uses the set to
        /// recolor the block, and VerifyStateModifications ignores that block's type.
        /// </summary>
        public const int COLOR_BASE = 17;
        public const int COLOR_DECORATOR = 0x3F << COLOR_BASE;

        public const int SEAHORSE_BASE = 11;
        public const int SEAHORSE_DECORATOR = 0b11 << SEAHORSE_BASE;

        public const int WEB_DECORATOR = 1 << 13;

        /// <summary>
        /// Mark level 1..7. Destroying a marked colored or multicolor block credits
        /// MARK_CONDITION_MIN + level - 1 and adds SCORE_FOR_MARK.
        /// </summary>
        public const int MARK_DECORATOR_BASE = 14;
        public const int MARK_DECORATOR = 0b111 << MARK_DECORATOR_BASE;

        /// <summary>
        /// ProcessTornados moves TORNADO_DECORATOR onto random plain colored blocks and leaves
        /// WRECKAGE on the cells the tornadoes left, until its next call.
        /// </summary>
        public const int TORNADO_DECORATOR = 1 << 23;
        public const int WRECKAGE_AFTER_TORNADO_DECORATOR = 1 << 24;

        /// <summary>
        /// These make a colored block a bonus block. HELPER_DECORATOR makes DamageCell return
        /// SIDE_DAMAGE_TARGET and BOMB2_DECORATOR returns SIDE_DAMAGE_AROUND, and such blocks give
        /// no color progress.
        /// </summary>
        public const int HELPER_DECORATOR = 1 << 25;
        public const int BOMB2_DECORATOR = 1 << 26;

        /// <summary>
        /// Ice block hit count in two bits. Each hit removes one level and credits
        /// ICE_BLOCK_CONDITION, and a cell with any of it cannot take part in a swap.
        /// </summary>
        public const int ICE_BLOCK_DECORATOR_BASE = 27;
        public const int ICE_BLOCK_DECORATOR = 0b11 << ICE_BLOCK_DECORATOR_BASE;

/// <summary>
/// Earth layer whose remaining hits are kept in movesToAction; the hit that brings the counter to 0
/// removes the layer.
/// </summary>
public const int EARTH_DECORATOR = 1 << 29;

        // decorators that can not be shuffled
        private const int UNSHUFFLABLE_DECORATORS = ICE_BLOCK_DECORATOR;

        /// <summary>
        /// A block carrying any of these never falls (CanCollapseFrom) and keeps a bear in place;
        /// as UNMOVABLE_DECORATORS, with the same bits, it cannot be swapped.
        /// UNMATCHABLE_DECORATORS leaves out chains and webs, so a chained or webbed block still
        /// joins a run, and the hit then strips the layer instead of the block.
        /// </summary>
        private const int IMMOBILE_DECORATORS = BOX_DECORATOR | CHAIN_DECORATOR | PLAGUE_DECORATOR | SEAHORSE_DECORATOR |
                                                WEB_DECORATOR | TORNADO_DECORATOR | WRECKAGE_AFTER_TORNADO_DECORATOR |
                                                EARTH_DECORATOR;
        private const int UNMATCHABLE_DECORATORS = BOX_DECORATOR | PLAGUE_DECORATOR | SEAHORSE_DECORATOR | TORNADO_DECORATOR |
                                                   WRECKAGE_AFTER_TORNADO_DECORATOR | EARTH_DECORATOR;
        private const int UNMOVABLE_DECORATORS = BOX_DECORATOR | CHAIN_DECORATOR | PLAGUE_DECORATOR | SEAHORSE_DECORATOR |
                                                 WEB_DECORATOR | TORNADO_DECORATOR | WRECKAGE_AFTER_TORNADO_DECORATOR |
                                                 EARTH_DECORATOR;
        private const int DAMAGABLE_DECORATORS = BOX_DECORATOR | CHAIN_DECORATOR | PLAGUE_DECORATOR | SEAHORSE_DECORATOR |
                                                 WEB_DECORATOR | EARTH_DECORATOR;
        /// <summary>
        /// Decorators hit when an edge-adjacent cell is cleared by a match, through
        /// DamageNeighbours.
        /// </summary>
        private const int NEIGHBOUR_DAMAGABLE_DECORATORS = BOX_DECORATOR | PLAGUE_DECORATOR | EARTH_DECORATOR;
        /// <summary>
        /// Colored blocks carrying either of these count as bonus blocks rather than plain color in
        /// DamageCell, IsTargetCell and GetConditionEstimate.
        /// </summary>
        private const int SECOND_LEVEL_DECORATORS = BOMB2_DECORATOR | HELPER_DECORATOR;
        /// <summary>
        /// Damage units: one level of a multi-bit field, or the whole bit for a single-bit layer,
        /// so subtracting PLAGUE_DAMAGE, WEB_DAMAGE or EARTH_DAMAGE clears that layer.
        /// </summary>
        private const int BOX_DAMAGE = 1 << BOX_BASE;
        private const int CHAIN_DAMAGE = 1 << CHAIN_BASE;
        private const int PLAGUE_DAMAGE = PLAGUE_DECORATOR;
        private const int SEAHORSE_DAMAGE = 1 << SEAHORSE_BASE;
        private const int WEB_DAMAGE = WEB_DECORATOR;
        private const int EARTH_DAMAGE = EARTH_DECORATOR;

        private const int JELLY_DAMAGE = 1 << JELLY_BASE;

        /// <summary>
        /// Per-type tables indexed by blockType and filled by Init. Init must have run before any
        /// method that reads them; several public entry points call it lazily.
        /// </summary>
        private static byte[] movableType;
        private static byte[] matchableType;
        private static bool[] passableType;
        private static bool[] neighbourDamagableType;

        /// <summary>
        /// Score amounts added per item by DamageCell and by duck collection.
        /// </summary>
        public const int SCORE_FOR_COLOR = 100;
        public const int SCORE_FOR_BONUS = 300;
        public const int SCORE_FOR_DUCKABLE = 5000;
        public const int SCORE_FOR_MARK = 1000;
        public const int SCORE_FOR_ICE = 1000;

        /// <summary>
        /// Scratch buffers shared by every instance and allocated on first use. Their contents are
        /// overwritten by the next call that uses them, so ComputeBonus must run right after the
        /// move that filled damagedCells.
        /// </summary>
        static int[] queueI, queueJ;
        static int[,] mark;
        static int[,] damagedCells;
        static int[] damageQueueI, damageQueueJ;
        /// <summary>
        /// Number of cells queued so far. ProcessComponent and DoComboMove reset it to 0, and each
        /// enqueue writes at this index and then increments it.
        /// </summary>
        static int damageQueueTail;
        static int[] countByColor;
        static int[,] possibleBlockMatches;
        static int[,] possibleCellMatches;
        static int[] shuffleI, shuffleJ, shuffleIndex;
        static float[,] bonusForDamage;

        /// <summary>
        /// Offset (x column, y row) from a cell to the cell that feeds it, indexed by gravity
        /// direction 0..3. Collapse pulls the block found there into the empty cell.
        /// </summary>
        public static IntVector2[] gravityToFallDir =
            {new IntVector2(0, -1), new IntVector2(-1, 0), new IntVector2(0, 1), new IntVector2(1, 0)};
        /// <summary>
        /// Two diagonal feed offsets per gravity direction, at 2·d and 2·d + 1. For direction 0
        /// both are one row lower in index, first one column to the right and then one column to
        /// the left.
        /// </summary>
        public static IntVector2[] gravityToDiagonalFallDir = {
            new IntVector2(1, -1), new IntVector2(-1, -1),
            new IntVector2(-1, 1), new IntVector2(-1, -1),
            new IntVector2(1, 1), new IntVector2(-1, 1),
            new IntVector2(1, 1), new IntVector2(1, -1)
        };

        /// <summary>
        /// Gravity direction of each cell. Collapse follows gravityFallDirections and ends a walk
        /// at a negative entry, while CanCollapse and GetDuckConditionEstimate read
        /// gravityDirections.
        /// </summary>
        public static int[,] gravityDirections;
        public static int[,] gravityFallDirections;

        /// <summary>
        /// Static level layout: the kind of each cell, where each Collapse walk begins, each cell's
        /// forbidden swap directions, and whether destroying blocks next to carpet spreads it.
        /// </summary>
        public static byte[,] cellType;
        public static intVec2[] startPositions;
        public static byte[,] cellBlockedDirections;
        public static bool haveCarpetCondition;
        
		/// <summary>
		/// Set by Init so that the tables are built once per process.
		/// </summary>
		private static bool globalInited = false;

        /// <summary>
        /// Per-cell counter that moves with the block. It holds hits left for statues, barrels,
        /// pearls, towel rolls, shields and earth, a bomb's timer, a boss's hit points or a
        /// hedgehog's activity. It is a byte, so decrementing 0 wraps to 255.
        /// </summary>
        public byte[,] movesToAction;
        /// <summary>
        /// Last swap of this state. ProcessComponent puts a new bonus block on one of these cells
        /// when the matched group contains it.
        /// </summary>
        private byte moveI1;
        private byte moveJ1;
        private byte moveI2;
        private byte moveJ2;

        /// <summary>
        /// Heuristic weights. GetConditionEstimate adds them per special block on the board, and
        /// AddCellDamageBonus adds ten times them to lastMoveBonus when such a block is hit; the
        /// three penalties default to 0.
        /// </summary>
        public static float MULTICOLOR_ADD = 0.01f;
        public static float WAVE_ADD = 0.004f;
        public static float PLAGUE_PENALTY = 0;
        public static float BOX_PENALTY = 0;
        public static float BOMB_PENALTY = 0;
        public static float B1_ADD = 0.001f;
        public static float B2_ADD = 0.002f;
        public static float B3_ADD = 0.004f;
        public static float B4_ADD = 0.008f;
        public static float DUCK_SUM_BASE = 1;
        public static float DUCK_SUM_DENOMINATOR = 100;

        /// <summary>
        /// Contribution of each target block to the condition estimates, depending on whether some
        /// swap would put it into a run.
        /// </summary>
        public static float MARK_CONDITION_NO_MATCH = 0.1f;
        public static float MARK_CONDITION_POSSIBLE_MATCH = 0.8f;
        public static float COLOR_CONDITION_NO_MATCH = 0.1f;
        public static float COLOR_CONDITION_POSSIBLE_MATCH = 0.8f;
        public static float ICE_CONDITION_MATCH = 0.8f;
        public static float ICE_CONDITION_BOSS = -0.3f;
        public static float ICE_CONDITION_UNMOVABLE = -0.4f;

        /// <summary>
        /// Per-direction start value and per-cell step of the bonus AddTargetBonus spreads from a
        /// target. Direction 0 falls by 0.0001 per cell and lasts about ten cells; the others fall
        /// by 0.0005, giving 0.0005 to the neighbour and about nothing beyond.
        /// </summary>
        public static float[] DAMAGE_CELL_BONUS_START = {0.001f, 0.001f, 0.001f, 0.001f};
        public static float[] DAMAGE_CELL_BONUS_DELTA = {-0.0001f, -0.0005f, -0.0005f, -0.0005f};
        public static float TARGET_DAMAGE_BONUS = 0.005f;
        public static float BEAR_DAMAGE_BONUS = 0.05f;

        /// <summary>
        /// Offsets from a BOSS_BLOCK part to its main cell, and from the main cell to its three
        /// parts, in (row, column).
        /// </summary>
        private static int[] BOSS_DI_TO_MAIN = {-1, -1, 0};
        private static int[] BOSS_DJ_TO_MAIN = {-1, 0, -1};

        private static int[] BOSS_DI_FROM_MAIN = {+1, +1, 0};
        private static int[] BOSS_DJ_FROM_MAIN = {+1, 0, +1};

        /// <summary>
        /// Offsets of the four cells of a hedgehog group relative to one cell, in (row, column):
        /// (0,0), (+1,-1), (+1,0) and (0,-1).
        /// </summary>
        private static int[] diHedgehog = { 0, 1, 1, 0 };
        private static int[] djHedgehog = { 0, -1, 0, -1 };

        /// <summary>
        /// Scales every progress increment and the board estimate in GetTotalEstimate; Clone copies
        /// it.
        /// </summary>
        public float progressMultiplier = 1.0f; // Множитель, учитывающий непонятные вещи, например, что не все блоки ходом ниже равны отдельным блокам
        public int currentScore;

        /// <summary>
        /// Heuristic bonus of the last move. InitBonusComputation zeroes it, and AddCellDamageBonus
        /// and ComputeBonus add to it. Clone does not copy it, so a clone starts at 0.
        /// </summary>
        public float lastMoveBonus;

        // Результат функции GetTotalEstimate кешируется.
        private float? estimate;

        /// <summary>
        /// Switches match bonuses from multicolor blocks to bomb blocks. It also makes a multicolor
        /// block survive a hit and makes a single-multicolor combo hit the neighbours of every
        /// cleared cell.
        /// </summary>
        public static bool USE_TORVORIO_BONUSES = false;
        /// <summary>
        /// When set, Collapse does not look past a hole for a block to pull in.
        /// </summary>
        public static bool DISABLE_HOLE_FLYTHROUGH = false;

        /// <summary>
        /// Reset at the start of Blow and set whenever DamageCell removes a plague layer;
        /// ProcessMovingElements then skips spreading plague.
        /// </summary>
        private bool lastBlowPlagueDamaged = false;

        /// <summary>
        /// Leaves every array null; callers must assign the board arrays, or get a ready state from
        /// Clone.
        /// </summary>
        public GameState()
        {
        }

        /// <summary>
        /// Returns the stored swap. In a clone that has not yet been given a move, every coordinate
        /// is 255.
        /// </summary>
        public Move GetLastMove()
        {
            return new Move(moveI1, moveJ1, moveI2, moveJ2);
        }

        /// <summary>
        /// Coordinates are narrowed to bytes, which holds any cell of the 9×12 board.
        /// </summary>
        void StoreLastMove(int i1, int j1, int i2, int j2)
        {
            moveI1 = (byte) i1;
            moveI2 = (byte) i2;
            moveJ1 = (byte) j1;
            moveJ2 = (byte) j2;
        }

        /// <summary>
        /// Builds the per-type tables. Colored blocks 1..7, MULTICOLOR_BLOCK and the four bomb
        /// blocks are both movable and matchable. Ducks 20..50 are movable only, so they fall and
        /// take part in plain swaps but never in combos or in HaveMoves.
        /// </summary>
        private static void Init()
        {
            globalInited = true;

            movableType = new byte[MAX_BLOCK_TYPE];
            matchableType = new byte[MAX_BLOCK_TYPE];
            passableType = new bool[MAX_BLOCK_TYPE];
            neighbourDamagableType = new bool[MAX_BLOCK_TYPE];

            for (int i = 0; i < movableType.Length; ++i)
            {
                movableType[i] = 0;
                matchableType[i] = 0;
                passableType[i] = false;
                neighbourDamagableType[i] = false;
            }

            for (int i = COLORED_MIN; i <= COLORED_MAX; ++i)
            {
                movableType[i] = 1;
            }

            for (int i = COLORED_MIN; i <= COLORED_MAX; ++i)
            {
                matchableType[i] = 1;
            }


            // The bounds are the duck condition codes, which equal DUCK_BLOCK_MIN and
            // DUCK_BLOCK_MAX.
            for (int i = DUCK_CONDITION_MIN; i <= DUCK_CONDITION_MAX; ++i)
            {
                movableType[i] = 1;
            }

            movableType[MULTICOLOR_BLOCK] = 1;
            matchableType[MULTICOLOR_BLOCK] = 1;

            passableType[HEDGEHOG_FISH_BLOCK] = true;
            passableType[BOSS_BLOCK] = true;
            passableType[BOSS_BLOCK_MAIN] = true;
            passableType[WALL_BLOCK] = true;

            // These block types are hit whenever a match clears an edge-adjacent cell.
            neighbourDamagableType[HEDGEHOG_FISH_BLOCK] = true;
            neighbourDamagableType[BOSS_BLOCK] = true;
            neighbourDamagableType[BOSS_BLOCK_MAIN] = true;

            neighbourDamagableType[BARREL] = true;
            neighbourDamagableType[PEARL] = true;

            neighbourDamagableType[BOX1_BLOCK] = true;
            neighbourDamagableType[BOX2_BLOCK] = true;
            neighbourDamagableType[BOX3_BLOCK] = true;
            neighbourDamagableType[BOX4_BLOCK] = true;
            neighbourDamagableType[BOX5_BLOCK] = true;
            neighbourDamagableType[FIREFLY_JAR_BLOCK] = true;
            neighbourDamagableType[COLOR4_GENERATOR_BLOCK] = true;
            neighbourDamagableType[COLOR7_GENERATOR_BLOCK] = true;
            neighbourDamagableType[EARTH_BLOCK] = true;
            neighbourDamagableType[SURPRISE_BLOCK] = true;

            neighbourDamagableType[LANTERN_BLOCK] = false;

            movableType[BOMB1_BLOCK] = 1;
            movableType[BOMB2_BLOCK] = 1;
            movableType[BOMB3_BLOCK] = 1;
            movableType[BOMB4_BLOCK] = 1;

            matchableType[BOMB1_BLOCK] = 1;
            matchableType[BOMB2_BLOCK] = 1;
            matchableType[BOMB3_BLOCK] = 1;
            matchableType[BOMB4_BLOCK] = 1;
        }

        /// <summary>
        /// Adds to every index whose type matches, so a type listed twice gains twice, and a type
        /// not listed changes nothing. With denominator 40, multiplier 0.5 and delta 1, the
        /// increment is 1 / 40 × 0.5 = 0.0125.
        /// </summary>
        public void AddProgressToConditionType(int conditionType, int delta)
        {
            for (int i = 0; i < winConditions.Length; i++)
            {
                if (winConditions[i] == conditionType)
                {
                    winConditionProgresses[i] += (float) delta  / (float) winConditionDenominator[i] * progressMultiplier;
                }
            }
        }

        /// <summary>
        /// Moves a block together with its decorator and counter and empties the source;
        /// cellDecorator stays with the cell.
        /// </summary>
        private void Shift(int fi, int fj, int ti, int tj)
        {
            blockType[ti, tj] = blockType[fi, fj];
            blockDecorator[ti, tj] = blockDecorator[fi, fj];
            movesToAction[ti, tj] = movesToAction[fi, fj];

            blockType[fi, fj] = NO_BLOCK;
            blockDecorator[fi, fj] = 0;
            movesToAction[fi, fj] = 0;
        }

        /// <summary>
        /// Repeats full passes until one moves nothing, so blocks fall by chains of single pulls.
        /// Each pass walks every gravity path from its start position, last start first. At each
        /// empty non-hole cell it pulls a block from the straight feeding cell, otherwise from one
        /// of the two diagonals, and it collects a duck that lands on a cell with only holes at
        /// lower row indices.
        /// </summary>
        public void Collapse()
        {
            if (!globalInited) Init();

            estimate = null;

            bool collapsed = true;
            while (collapsed)
            {
                collapsed = false;
                for (int i = startPositions.Length - 1; i >= 0; --i)
                {
                    int r, c, tr, tc, fr = 0, fc = 0;
                    // The step uses the direction of the cell handled last (fr, fc), and the walk
                    // ends when it leaves the board or meets a negative direction.
                    for (c = startPositions[i].c, r = startPositions[i].r;
                        c >= 0 && c < NUM_COLS && r >= 0 && r < NUM_ROWS && gravityFallDirections[r, c] >= 0;
                        c += gravityToFallDir[gravityFallDirections[fr, fc]].x,
                        r += gravityToFallDir[gravityFallDirections[fr, fc]].y)
                    {
                        // Recorded before the continue checks, because the loop's step reads fr
                        // and fc even for skipped cells.
                        fr = r;
                        fc = c;
                        if (cellType[r, c] == HOLE)
                            continue;
                        if (blockType[r, c] != NO_BLOCK)
                            continue;
                        // By default, the feeding cell is found by skipping over any holes along
                        // the gravity path, so blocks can fall through gaps in the board. Each step
                        // moves both coordinates by the direction of the hole just passed.
                        if (!DISABLE_HOLE_FLYTHROUGH)
                        {
                            // The search stops at the first non-hole cell. If it leaves the board
                            // or meets a negative direction first, tr and tc are left there, and
                            // the check below rejects them unless they are a non-hole movable
                            // cell.
                            for (tc = c + gravityToFallDir[gravityFallDirections[r, c]].x,
                                tr = r + gravityToFallDir[gravityFallDirections[r, c]].y;
                                tc >= 0 && tc < NUM_COLS && tr >= 0 && tr < NUM_ROWS &&
                                gravityFallDirections[tr, tc] >= 0;
                                (tc, tr) = (tc + gravityToFallDir[gravityFallDirections[tr, tc]].x,
                                tr + gravityToFallDir[gravityFallDirections[tr, tc]].y))
                            {
                                if (cellType[tr, tc] == HOLE)
                                    continue;
                                break;
                            }
                        }
                        else
                        {
                            // A hole directly in the fall direction pushes tr out of range, so the
                            // straight pull fails and only the diagonals are tried.
                            tc = c + gravityToFallDir[gravityFallDirections[r, c]].x;
                            tr = r + gravityToFallDir[gravityFallDirections[r, c]].y;
                            if (tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && cellType[tr, tc] == HOLE)
                                tr = NUM_ROWS;
                        }

                        // Straight pull, taken only when the feeding cell is on the board, not a
                        // hole, movable and free of immobile decorators.
                        if (tr < NUM_ROWS && tr >= 0 && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                        {
                            Shift(tr, tc, r, c);
                            collapsed = true;
                        }
                        else
                        {
                            // gravityToDiagonalFallDir holds two diagonal offsets per direction,
                            // at indices dir*2 and dir*2+1. The second is tried only if the first
                            // left the cell empty.
                            tr = r + gravityToDiagonalFallDir[gravityFallDirections[r, c] * 2].y;
                            tc = c + gravityToDiagonalFallDir[gravityFallDirections[r, c] * 2].x;
                            if (tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                            {
                                Shift(tr, tc, r, c);
                                collapsed = true;
                            }

                            tr = r + gravityToDiagonalFallDir[gravityFallDirections[r, c] * 2 + 1].y;
                            tc = c + gravityToDiagonalFallDir[gravityFallDirections[r, c] * 2 + 1].x;
                            if (blockType[r, c] == NO_BLOCK && tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                            {
                                Shift(tr, tc, r, c);
                                collapsed = true;
                            }
                        }

                        // isTop holds when every cell of this column with a lower row index is a
                        // hole, or when r is 0, which means a duck pulled into (r, c) has reached
                        // the exit.
                        bool isTop = true;
                        for (int j = r - 1; j >= 0; --j)
                        {
                            if (cellType[j, c] != HOLE)
                            {
                                isTop = false;
                                break;
                            }
                        }

                        // Only a block that arrived in this step is tested. A duck already resting
                        // on such a cell is skipped by the non-empty check above and is left to
                        // CollapseDucks.
                        if (isTop && (blockType[r, c] >= DUCK_CONDITION_MIN && blockType[r, c] <= DUCK_CONDITION_MAX))
                        {
                            // The offset arithmetic cancels out, so the condition type is the
                            // duck's own block code.
                            AddProgressToConditionType(blockType[r, c] - DUCK_CONDITION_MIN + DUCK_CONDITION_MIN, 1);
                            currentScore += SCORE_FOR_DUCKABLE;

                            blockType[r, c] = NO_BLOCK;
                            blockDecorator[r, c] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A cell can feed a fall if it is a non-hole cell holding a movable type without immobile
        /// decorators. An empty cell has type 0, which is not movable.
        /// </summary>
        public bool CanCollapseFrom(int i, int j)
        {
            if (!globalInited) Init();
            return cellType[i, j] == NON_HOLE && movableType[blockType[i, j]] == 1 &&
                   (blockDecorator[i, j] & (IMMOBILE_DECORATORS)) == 0;
        }

        // пусто в своей колонке и под ней
        public bool CanBeGeneratedOrCollapsedInto(int i, int j)
        {
            // Scans the cells of column j with a higher row index than i. Any occupied non-hole
            // cell there with an unmovable type or an immobile decorator makes the result false,
            // while holes and empty cells pass, so the last row always returns true. It reads
            // movableType without calling Init.
            for (int tI = i + 1; tI < NUM_ROWS; ++tI)
            {
                if (cellType[tI, j] == NON_HOLE && (blockType[tI, j]) != NO_BLOCK)
                {
                    if (movableType[blockType[tI, j]] == 0 || (blockDecorator[tI, j] & (IMMOBILE_DECORATORS)) != 0)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True if a straight or diagonal pull is possible, or if some column has an empty topmost
        /// cell.
        /// </summary>
        public bool CanCollapseOrGenerate()
        {
            return (CanCollapse() || CanGenerate());
        }

        /// <summary>
        /// For each column, only the non-hole cell with the highest row index is checked. A column
        /// made only of holes never reports generation.
        /// </summary>
        bool CanGenerate()
        {
            for (int j = 0; j < NUM_COLS; ++j)
            {
                for (int i = NUM_ROWS - 1; i >= 0; --i)
                {
                    if (cellType[i, j] != NON_HOLE)
                        continue;
                    if ((blockType[i, j]) == NO_BLOCK)
                        return true;
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// One-step check mirroring a Collapse pull from the straight and the two diagonal feeding
        /// cells. It reads gravityDirections rather than gravityFallDirections, does not look past
        /// holes, skips row NUM_ROWS - 1 and does not call Init.
        /// </summary>
        bool CanCollapse()
        {
            for (int r = 0; r < NUM_ROWS - 1; ++r)
            {
                for (int c = 0; c < NUM_COLS; ++c)
                {
                    if (cellType[r, c] == HOLE)
                        continue;
                    if (blockType[r, c] != NO_BLOCK)
                        continue;
                    int tr = r + gravityToFallDir[gravityDirections[r, c]].y,
                        tc = c + gravityToFallDir[gravityDirections[r, c]].x;

                    if (tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                        return true;

                    tr = r + gravityToDiagonalFallDir[gravityDirections[r, c] * 2].y;
                    tc = c + gravityToDiagonalFallDir[gravityDirections[r, c] * 2].x;
                    if (tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                        return true;

                    tr = r + gravityToDiagonalFallDir[gravityDirections[r, c] * 2 + 1].y;
                    tc = c + gravityToDiagonalFallDir[gravityDirections[r, c] * 2 + 1].x;
                    if (tr >= 0 && tr < NUM_ROWS && tc >= 0 && tc < NUM_COLS && CanCollapseFrom(tr, tc))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks every cell of each horizontal and vertical run of at least three equal colored
        /// blocks. Only types 1..7 on non-hole cells without unmatchable decorators count, so
        /// multicolor, bomb and duck blocks never form runs here. The caller clears mark first.
        /// </summary>
        private void MarkSegmentsOfThree()
        {
            int i, j, j1, i1;

            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if (blockType[i, j] < COLORED_MIN || blockType[i, j] > COLORED_MAX)
                        continue;
                    if ((blockDecorator[i, j] & UNMATCHABLE_DECORATORS) != 0)
                        continue;
                    // Cells already inside a marked run are skipped, so each run is measured once
                    // from its first cell. With colors 3 3 3 3 2 in columns 0..4, the scan from
                    // column 0 marks a run of four, and columns 1..3 are then skipped.
                    if ((mark[i, j] & CELL_MARKED_RIGHT) != 0)
                        continue;
                    for (j1 = j; j1 < NUM_COLS - 1 && cellType[i, j1 + 1] == NON_HOLE &&
                                 blockType[i, j1 + 1] == blockType[i, j] &&
                                 (blockDecorator[i, j1 + 1] & UNMATCHABLE_DECORATORS) == 0;
                        ++j1) ;
                    if (j1 - j + 1 >= 3)
                    {
                        for (int k = j; k <= j1; ++k)
                            mark[i, k] |= CELL_MARKED_RIGHT;
                    }
                }
            }

            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if (blockType[i, j] < COLORED_MIN || blockType[i, j] > COLORED_MAX)
                        continue;
                    if ((blockDecorator[i, j] & UNMATCHABLE_DECORATORS) != 0)
                        continue;
                    if ((mark[i, j] & CELL_MARKED_DOWN) != 0)
                        continue;
                    for (i1 = i; i1 < NUM_ROWS - 1 && cellType[i1 + 1, j] == NON_HOLE &&
                                 blockType[i1 + 1, j] == blockType[i, j] &&
                                 (blockDecorator[i1 + 1, j] & UNMATCHABLE_DECORATORS) == 0;
                        ++i1) ;
                    if (i1 - i + 1 >= 3)
                    {
                        for (int k = i; k <= i1; ++k)
                            mark[k, j] |= CELL_MARKED_DOWN;
                    }
                }
            }
        }

        /// <summary>
        /// Flood fill from (i, j) through edge neighbours of the same type that carry a run mark,
        /// tagging each one CELL_VISITED and storing it in the queues. It returns the index of the
        /// last queued cell, which is the group size minus one. Touching runs of one color merge:
        /// two parallel horizontal runs of three in adjacent rows form one group, and BFS returns
        /// 5.
        /// </summary>
        int BFS(int i, int j, int[] queueI, int[] queueJ)
        {
            int head, tail, i1, j1;
            head = tail = 0;
            queueI[0] = i;
            queueJ[0] = j;
            mark[i, j] |= CELL_VISITED;
            for (; head <= tail; ++head)
            {
                for (int d = 0; d < di.Length; ++d)
                {
                    i1 = queueI[head] + di[d];
                    j1 = queueJ[head] + dj[d];
                    if (i1 < 0 || i1 >= NUM_ROWS || j1 < 0 || j1 >= NUM_COLS)
                        continue;
                    if (blockType[i1, j1] == blockType[i, j] && (mark[i1, j1] & CELL_MARKED) != 0 &&
                        (mark[i1, j1] & CELL_VISITED) == 0)
                    {
                        mark[i1, j1] |= CELL_VISITED;
                        ++tail;
                        queueI[tail] = i1;
                        queueJ[tail] = j1;
                    }
                }
            }

            return tail;
        }
        
        /// <summary>
        /// Applies one hit and returns side-damage flags for ProcessDamagingQueue. The
        /// special-block bonus is recorded first, while the block is still there. The first
        /// protective layer found then absorbs the hit and 0 is returned, in this order: box,
        /// plague, ice block, seahorse, web, jelly, earth, chain, ivy. Only a cell with none of
        /// these damages the block itself.
        /// </summary>
        int DamageCell(int i, int j)
        {
            // Out-of-range coordinates are logged and ignored, with no damage and no flags.
            if (i >= NUM_ROWS || j >= NUM_COLS || i < 0 || j < 0)
            {
                DebugConsole.Log("Botva in damaging");
                return 0;
            }
            AddCellDamageBonus(i, j);
            if ((blockDecorator[i, j] & BOX_DECORATOR) != 0)
            {
                // Progress goes to the box level the cell had before this hit.
                AddProgressToConditionType(BOX_MIN_CONDITION + ((blockDecorator[i, j] & BOX_DECORATOR) >> BOX_BASE) - 1, 1);
                blockDecorator[i, j] -= BOX_DAMAGE;
                return 0;
            }
            if ((blockDecorator[i, j] & PLAGUE_DECORATOR) != 0)
            {
                blockDecorator[i, j] -= PLAGUE_DAMAGE;
                lastBlowPlagueDamaged = true;
                AddProgressToConditionType(PLAGUE_CONDITION, 1);
                return 0;
            }
            if ((blockDecorator[i, j] & ICE_BLOCK_DECORATOR) != 0)
            {
                AddProgressToConditionType(ICE_BLOCK_CONDITION, 1);
                blockDecorator[i, j] -= 1 << ICE_BLOCK_DECORATOR_BASE;    
                return 0;
            }
            if ((blockDecorator[i, j] & SEAHORSE_DECORATOR) != 0)
            {
                blockDecorator[i, j] -= SEAHORSE_DAMAGE;
                return 0;
            }
            if ((blockDecorator[i, j] & WEB_DECORATOR) != 0)
            {
                blockDecorator[i, j] -= WEB_DAMAGE; // WEB_DAMAGE
                return 0;
            }
            if ((cellDecorator[i, j] & JELLY_DECORATOR) != 0)
            {
                cellDecorator[i, j] -= JELLY_DAMAGE;
                return 0;
            }
            if ((blockDecorator[i, j] & EARTH_DECORATOR) != 0)
            {
                // Earth's remaining hits are kept in movesToAction, and the layer is removed when
                // they reach 0.
                movesToAction[i, j]--;
                if (movesToAction[i, j] == 0)
                {
                    blockDecorator[i, j] -= EARTH_DECORATOR;
                }
                return 0;
            }
            if ((blockDecorator[i, j] & CHAIN_DECORATOR) != 0)
            {
                AddProgressToConditionType(CHAIN_MIN_CONDITION + ((blockDecorator[i, j] & CHAIN_DECORATOR) >> CHAIN_BASE) - 1, 1);
                blockDecorator[i, j] -= CHAIN_DAMAGE;
                return 0;
            }
            if ((blockDecorator[i, j] & IVY_DECORATOR) != 0)
            {
                // Subtracting IVY_DAMAGE lowers the two-bit ivy level by one.
                blockDecorator[i, j] -= 1;
                if ((blockDecorator[i, j] & IVY_DECORATOR) == 0)
                {
                    AddProgressToConditionType(IVY_CONDITION, 1);
                }
                return 0;
            }
            // Apple baskets, firefly jars and lanterns only credit their condition on each hit and
            // stay on the board.
            if (blockType[i, j] == APPLE_BASKET_BLOCK)
            {
                AddProgressToConditionType(APPLE_CONDITION, 1);
            } else if (blockType[i, j] == HEDGEHOG_FISH_BLOCK)
            {
                // Counts down and stops at 0. ProcessMultiCellBlocks clears a hedgehog group only
                // once all four of its parts are at 0.
                if (movesToAction[i, j] > 0)
                    movesToAction[i, j]--;
            } else if (blockType[i, j] == EARTH_BLOCK)
            {
                movesToAction[i, j]--;
                if (movesToAction[i, j] == 0)
                {
                    blockType[i, j] = NO_BLOCK;
                }
            } else if (blockType[i, j] == STATUE_BLOCK)
            {
                movesToAction[i, j]--;
                if (movesToAction[i, j] == 0)
                {
                    AddProgressToConditionType(STATUE_CONDITION, 1);
                    blockType[i, j] = NO_BLOCK;
                }
            } else if (blockType[i, j] == BARREL)
            {
                movesToAction[i, j]--;
                // The counter is a byte, so <= 0 here is the same test as == 0.
                if (movesToAction[i, j] <= 0)
                {
                    AddProgressToConditionType(BARREL_CONDITION, 1);
                    blockType[i, j] = NO_BLOCK;
                    blockDecorator[i, j] = NO_BLOCK;
                }
            } else if (blockType[i, j] == TOWEL_ROLL_BLOCK)
            {
                movesToAction[i, j]--;
                if (movesToAction[i, j] <= 0)
                {
                    // A towel roll credits ten items to the carpet condition at once.
                    AddProgressToConditionType(CARPET_CONDITION, 10);
                    blockType[i, j] = NO_BLOCK;
                    blockDecorator[i, j] = NO_BLOCK;
                }
            } else if (blockType[i, j] == PEARL)
            {
                movesToAction[i, j]--;
                if (movesToAction[i, j] <= 0)
                {
                    AddProgressToConditionType(PEARL_CONDITION, 1);
                    blockType[i, j] = NO_BLOCK;
                    blockDecorator[i, j] = NO_BLOCK;

                    if (haveCarpetCondition)
                        TryPlaceCarpet(i, j);
                }
            } else if (blockType[i, j] == FIREFLY_JAR_BLOCK)
            {
                AddProgressToConditionType(FIREFLY_CONDITION, 1);
            } else if (blockType[i, j] >= CRAB_BLOCK_MIN && blockType[i, j] <= CRAB_BLOCK_MAX)
            {
                // Crabs are removed on the first hit.
                blockType[i, j] = NO_BLOCK;
                blockDecorator[i, j] = NO_BLOCK;
                AddProgressToConditionType(CRAB_CONDITION, 1);
            } else if (blockType[i, j] == BOSS_BLOCK || blockType[i, j] == BOSS_BLOCK_MAIN)
            {
                // A boss part finds its main cell through the three offsets toward it, while a
                // main cell is used as it is.
                int fi = i;
                int fj = j;

                if (blockType[i, j] == BOSS_BLOCK)
                {
                    for (int d = 0; d < BOSS_DI_TO_MAIN.Length; ++d)
                    {
                        int ti = i + BOSS_DI_TO_MAIN[d];
                        int tj = j + BOSS_DJ_TO_MAIN[d];

                        if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                            continue;

                        if (blockType[ti, tj] == BOSS_BLOCK_MAIN)
                        {
                            fi = ti;
                            fj = tj;
                        }
                    }
                }

                // The boss loses one point per damage pass however many of its parts are hit. The
                // first hit tags the main cell CELL_BOSS_DAMAGED and lowers the main's counter and
                // its three parts' counters, and the tagged parts are not queued again. A boss at
                // 3 hit by two matches in one Blow ends at 2.
                if (damagedCells[fi, fj] != CELL_BOSS_DAMAGED)
                {
                    movesToAction[fi, fj]--;
                    damagedCells[fi, fj] = CELL_BOSS_DAMAGED;

                    for (int d = 0; d < BOSS_DI_FROM_MAIN.Length; ++d)
                    {
                        int ti = fi + BOSS_DI_FROM_MAIN[d];
                        int tj = fj + BOSS_DJ_FROM_MAIN[d];

                        if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                            continue;

                        movesToAction[ti, tj]--;
                        damagedCells[ti, tj] = CELL_DAMAGED;
                    }
                }
            } else if (blockType[i, j] >= SHIELD_MIN && blockType[i, j] <= SHIELD_MAX)
            {
                // A shield credits progress only when its counter reaches 0; the condition is
                // SHIELD_MIN_CONDITION plus the shield's offset.
                movesToAction[i, j]--;
                if (movesToAction[i, j] == 0)
                {
                    AddProgressToConditionType(blockType[i, j] - SHIELD_MIN + SHIELD_MIN_CONDITION, 1);
                    blockType[i, j] = NO_BLOCK;
                    blockDecorator[i, j] = NO_BLOCK;
                }
            } else if (blockType[i, j] >= BOMB1_BLOCK && blockType[i, j] <= BOMB4_BLOCK)
            {
                // A bomb block is removed and returns the flag for its blast size. BOMB2_BLOCK
                // (78) credits condition 78 - 77 + 114 = 115.
                int side_damage = 0;
                if (blockType[i, j] == BOMB1_BLOCK)
                    side_damage = SIDE_DAMAGE_BOMB1;
                if (blockType[i, j] == BOMB2_BLOCK)
                    side_damage = SIDE_DAMAGE_BOMB2;
                if (blockType[i, j] == BOMB3_BLOCK)
                    side_damage = SIDE_DAMAGE_BOMB3;
                if (blockType[i, j] == BOMB4_BLOCK)
                    side_damage = SIDE_DAMAGE_BOMB4;

                AddProgressToConditionType(blockType[i, j] - BOMB1_BLOCK + BOMB1_CONDITION, 1);
                blockType[i, j] = NO_BLOCK;
                blockDecorator[i, j] = NO_BLOCK;

                if (haveCarpetCondition)
                    TryPlaceCarpet(i, j);

                return side_damage;
            } else if (blockType[i, j] >= BOX1_BLOCK && blockType[i, j] <= BOX5_BLOCK)
            {
                // Box blocks lose one level per hit by stepping down one type code, so BOX3_BLOCK
                // becomes BOX2_BLOCK. Only removing BOX1_BLOCK credits BOX_MIN_CONDITION.
                if (blockType[i, j] == BOX1_BLOCK)
                {
                    blockType[i, j] = NO_BLOCK;
                    AddProgressToConditionType(BOX_MIN_CONDITION, 1);

                    if (haveCarpetCondition)
                        TryPlaceCarpet(i, j);
                }
                else
                {
                    blockType[i, j]--;
                }
            }
            else if (blockType[i, j] == LANTERN_BLOCK)
            {
                AddProgressToConditionType(LANTERN_CONDITION, 1);
            } else
            {
                // Colored and multicolor blocks. A colored block without bonus decorators gives
                // color progress and score. One with BOMB_DECORATOR credits the bomb condition of
                // its color instead. One with only helper or BOMB2 decorators gives neither and
                // returns its flags. A multicolor block returns SIDE_DAMAGE_LEAST_AMOUNT.
                if ((blockType[i, j] >= COLOR_MIN_CONDITION && blockType[i, j] <= COLOR_MAX_CONDITION) || blockType[i, j] == MULTICOLOR_BLOCK)
                {
                    // With USE_TORVORIO_BONUSES, a multicolor block absorbs the hit and stays on
                    // the board.
                    if (USE_TORVORIO_BONUSES && blockType[i, j] == MULTICOLOR_BLOCK) return 0;
                    int side_damage = 0;
                    if ((blockDecorator[i, j] & MARK_DECORATOR) != 0)
                    {
                        AddProgressToConditionType(MARK_CONDITION_MIN + ((blockDecorator[i, j] & MARK_DECORATOR) >> MARK_DECORATOR_BASE) - 1, 1);
                        currentScore += SCORE_FOR_MARK;
                    }

                    if ((blockType[i, j] >= 1 && blockType[i, j] <= 7))
                    {
                        if ((blockDecorator[i, j] & (SECOND_LEVEL_DECORATORS | BOMB_DECORATOR)) == 0)
                        {
                             AddProgressToConditionType(blockType[i, j] - 1 + COLOR_MIN_CONDITION, 1);
                             currentScore += SCORE_FOR_COLOR;
                        } else if ((blockDecorator[i, j] & BOMB_DECORATOR) != 0)
                        {
                            AddProgressToConditionType(blockType[i, j] - 1 + BOMB_MIN_CONDITION, 1);
                        }
                    }

                    if (blockType[i, j] == MULTICOLOR_BLOCK)
                    {
                        side_damage |= SIDE_DAMAGE_LEAST_AMOUNT;
                        currentScore += SCORE_FOR_BONUS;
                    }
                    if ((blockDecorator[i, j] & BOMB2_DECORATOR) != 0)
                    {
                        side_damage |= SIDE_DAMAGE_AROUND;
                        currentScore += SCORE_FOR_BONUS;
                    }
                    if ((blockDecorator[i, j] & HELPER_DECORATOR) != 0)
                    {
                        side_damage |= SIDE_DAMAGE_TARGET;
                        currentScore += SCORE_FOR_BONUS;
                    }

                    blockType[i, j] = NO_BLOCK;
                    blockDecorator[i, j] = NO_BLOCK;

                    // Resets the cell's counter to 0 together with the block.
                    movesToAction[i, j] = NO_BLOCK; // anti-plague-pestilence

                    // Ice under a cell melts only when a colored or multicolor block on it is
                    // destroyed here, never through the other block branches.
                    if ((cellDecorator[i, j] & ICE_CURRENT_DECORATOR) > 0)
                    {
                        cellDecorator[i, j] -= CURRENT_ICE_DAMAGE;
                        if ((cellDecorator[i, j] & ICE_CURRENT_DECORATOR) == 0)
                        {
                            AddProgressToConditionType(ICE_CONDITION_BASE + ((cellDecorator[i, j] & ICE_BEGIN_DECORATOR) >> ICE_BEGIN_BASE) - 1, 1);
                            currentScore += SCORE_FOR_ICE;
                        }
                    }

                    // Carpet may spread into the cell that was just freed.
                    if (haveCarpetCondition)
                        TryPlaceCarpet(i, j);

                    return side_damage;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// True if any edge neighbour carries carpet.
        /// </summary>
        bool HaveCarpetNear(int i, int j)
        {
            for (int d = 0; d < di.Length; ++d)
            {
                int tI = i + di[d];
                int tJ = j + dj[d];

                if (tI < 0 || tI >= NUM_ROWS || tJ < 0 || tJ >= NUM_COLS)
                    continue;

                if ((cellDecorator[tI, tJ] & CARPET_DECORATOR) != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Places carpet only on a cell whose cellDecorator is entirely 0. Any ice, even melted ice
        /// since the initial level stays, as well as jelly or bear bits, prevents it. Each
        /// placement credits the carpet condition by one.
        /// </summary>
        void TryPlaceCarpet(int i, int j)
        {
            if (cellDecorator[i, j] != 0)
                return;

            if (HaveCarpetNear(i, j))
            {
                cellDecorator[i, j] = CARPET_DECORATOR;
                AddProgressToConditionType(CARPET_CONDITION, 1);
            }
        }

        /// <summary>
        /// Drains the damage queue. The bound is reread on every iteration, so cells appended by
        /// side damage, such as a bomb's area or a whole color, are hit in the same loop, and chain
        /// reactions follow. It does not reset the tail; callers do.
        /// </summary>
        void ProcessDamagingQueue()
        {
            int i, j;

            for (int queueJ = 0; queueJ < damageQueueTail; ++queueJ)
            {
                int res = DamageCell(damageQueueI[queueJ], damageQueueJ[queueJ]);
                i = damageQueueI[queueJ];
                j = damageQueueJ[queueJ];
                
                if ((res & SIDE_DAMAGE_HORIZONTAL) != 0)
                    ApplyHDamage(damageQueueI[queueJ]);
                if ((res & SIDE_DAMAGE_VERTICAL) != 0)
                    ApplyVDamage(damageQueueJ[queueJ]);
                if ((res & SIDE_DAMAGE_AROUND) != 0)
                    ApplyAroundDamage(i, j);
                if ((res & SIDE_DAMAGE_TARGET) != 0)
                    ApplyTargetDamage();
                if ((res & SIDE_DAMAGE_LEAST_AMOUNT) != 0)
                    ApplyLeastAmountDamage();
                // Bomb levels map to (square half-width, Manhattan radius): 1→(1,1), 2→(2,3),
                // 3→(3,4) and 4→(4,5).
                if ((res & SIDE_DAMAGE_BOMB1) != 0)
                    ApplyManhattanDamage(i, j, 1, 1);
                if ((res & SIDE_DAMAGE_BOMB2) != 0)
                    ApplyManhattanDamage(i, j, 2, 3);
                if ((res & SIDE_DAMAGE_BOMB3) != 0)
                    ApplyManhattanDamage(i, j, 3, 4);
                if ((res & SIDE_DAMAGE_BOMB4) != 0)
                    ApplyManhattanDamage(i, j, 4, 5);
            }
        }

        /// <summary>
        /// Queues every cell within v1 rows and columns of (i, j) whose Manhattan distance is at
        /// most v2. With (1,1) that is the cell and its four neighbours, and (2,3) is the 5×5
        /// square without its four corners, 21 cells. (3,4) covers 37 cells and (4,5) 57, fewer
        /// near the edges. Holes are not excluded.
        /// </summary>
        void ApplyManhattanDamage(int i, int j, int v1, int v2)
        {
            for (int bI = i - v1; bI <= i + v1; ++bI)
            {
                if (bI < 0 || bI >= NUM_ROWS)
                    continue;
                for (int bJ = j - v1; bJ <= j + v1; ++bJ)
                {
                    if (bJ < 0 || bJ >= NUM_COLS)
                        continue;

                    int adI = i - bI;
                    int bdJ = j - bJ;
                    if (adI < 0) adI = -adI;
                    if (bdJ < 0) bdJ = -bdJ;

                    if (adI + bdJ <= v2)
                    {
                        if (damagedCells[bI, bJ] == 0)
                        {
                            damagedCells[bI, bJ] = CELL_DAMAGED;
                            damageQueueI[damageQueueTail] = bI;
                            damageQueueJ[damageQueueTail] = bJ;
                            ++damageQueueTail;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the color with the fewest matchable colored blocks that still has at least one,
        /// and queues all of them; ties keep the lower color. With counts 0, 5 and 3 for colors
        /// 1..3, color 2 is taken first and then replaced by color 3.
        /// </summary>
        void ApplyLeastAmountDamage()
        {
            if (countByColor == null)
                countByColor = new int[COLORED_MAX - COLORED_MIN + 1];
            int i, j;
            for (i = 0; i < COLORED_MAX - COLORED_MIN + 1; ++i)
                countByColor[i] = 0;

            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i, j] >= COLORED_MIN && blockType[i, j] <= COLORED_MAX &&
                        (blockDecorator[i, j] & UNMATCHABLE_DECORATORS) == 0)
                        countByColor[blockType[i, j] - COLORED_MIN]++;
                }
            }
            // Index into countByColor, 0 for color 1. If no colored block remains, it stays 0, and
            // nothing is queued because color 1 has none.
            int leastColor = 0;
            for (i = 1; i < COLORED_MAX - COLORED_MIN + 1; ++i)
            {
                if (countByColor[i] > 0 && (countByColor[leastColor] == 0 || countByColor[i] < countByColor[leastColor]))
                    leastColor = i;
            }

            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i, j] != leastColor + COLORED_MIN)
                        continue;
                    if ((blockDecorator[i, j] & UNMATCHABLE_DECORATORS) != 0)
                        continue;
                    if (damagedCells[i, j] == 0)
                    {
                        damagedCells[i, j] = CELL_DAMAGED;
                        damageQueueI[damageQueueTail] = i;
                        damageQueueJ[damageQueueTail] = j;
                        ++damageQueueTail;
                    }
                }
            }
        }

        /// <summary>
        /// Picks one not-yet-queued target cell with equal chance. It first counts them, then draws
        /// r in 0..n-1 and queues the r-th one in row-major order. Nothing happens when no target
        /// cell is left.
        /// </summary>
        void ApplyTargetDamage()
        {
            int n = 0;
            int i, j;
            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (damagedCells[i, j] != 0)
                        continue;
                    if (IsTargetCell(i, j))
                        ++n;
                }
            }
            if (n > 0)
            {
                Random random = new Random();
                int r = random.Next(n);
                for (i = 0; i < NUM_ROWS; ++i)
                {
                    for (j = 0; j < NUM_COLS; ++j)
                    {
                        if (damagedCells[i, j] != 0)
                            continue;
                        if (!IsTargetCell(i, j))
                            continue;

                        if (r == 0)
                        {
                            damagedCells[i, j] = CELL_DAMAGED;
                            damageQueueI[damageQueueTail] = i;
                            damageQueueJ[damageQueueTail] = j;
                            ++damageQueueTail;
                            return;
                        }

                        --r;
                    }
                }
            }
        }

        /// <summary>
        /// Queues the 3×3 square centred on (i, j), clipped to the board, including the centre if
        /// it is not queued yet.
        /// </summary>
        void ApplyAroundDamage(int i, int j)
        {
            for (int bI = -1; bI <= 1; ++bI)
            {
                if (i + bI < 0 || i + bI >= NUM_ROWS)
                    continue;
                for (int bJ = -1; bJ <= 1; ++bJ)
                {
                    if (j + bJ < 0 || j + bJ >= NUM_COLS)
                        continue;
                    if (damagedCells[i + bI, j + bJ] == 0)
                    {
                        damagedCells[i + bI, j + bJ] = CELL_DAMAGED;
                        damageQueueI[damageQueueTail] = i + bI;
                        damageQueueJ[damageQueueTail] = j + bJ;
                        ++damageQueueTail;
                    }
                }
            }
        }

        /// <summary>
        /// Queues every cell of column c that is not queued yet.
        /// </summary>
        void ApplyVDamage(int c)
        {
            int bI;
            for (bI = 0; bI < NUM_ROWS; ++bI)
            {
                if (damagedCells[bI, c] == 0)
                {
                    damagedCells[bI, c] = CELL_DAMAGED;
                    damageQueueI[damageQueueTail] = bI;
                    damageQueueJ[damageQueueTail] = c;
                    ++damageQueueTail;
                }
            }
        }

        /// <summary>
        /// Queues every cell of row r that is not queued yet.
        /// </summary>
        void ApplyHDamage(int r)
        {
            int bJ;
            for (bJ = 0; bJ < NUM_COLS; ++bJ)
            {
                if (damagedCells[r, bJ] == 0)
                {
                    damagedCells[r, bJ] = CELL_DAMAGED;
                    damageQueueI[damageQueueTail] = r;
                    damageQueueJ[damageQueueTail] = bJ;
                    ++damageQueueTail;
                }
            }
        }

        /// <summary>
        /// Turns one matched group into damage and possibly a bonus block; the parameters shadow
        /// the static queues and grid of the same names. It first takes the group's bounding box.
        /// Only a box at least 4 long, or at least 3×3, can produce a bonus, so only then does it
        /// measure the longest horizontal run (horiz) and vertical run (vert) of visited cells.
        /// </summary>
        private void ProcessComponent(int amount, int[] queueI, int[] queueJ, int[,] damagedCells)
        {
            if (damageQueueI == null)
                damageQueueI = new int[NUM_ROWS * NUM_COLS];
            if (damageQueueJ == null)
                damageQueueJ = new int[NUM_ROWS * NUM_COLS];
            // Each group drains its own queue. damagedCells is not reset here, so a cell hit by an
            // earlier group of the same Blow is not hit again.
            damageQueueTail = 0;
            int i, j, minI, maxI, minJ, maxJ;
            minI = maxI = queueI[0];
            int minJ1, maxJ1;
            minJ = maxJ = minJ1 = maxJ1 = queueJ[0];
            for (i = 1; i <= amount; ++i)
            {
                if (queueI[i] < minI)
                    minI = queueI[i];
                if (queueI[i] > maxI)
                    maxI = queueI[i];
                if (queueJ[i] < minJ)
                    minJ = queueJ[i];
                if (queueJ[i] > maxJ)
                    maxJ = queueJ[i];
            }

            int horiz = 0;
            int vert = 0;
            if (maxI - minI + 1 >= 4 || maxJ - minJ + 1 >= 4 || (maxI - minI + 1 >= 3 && maxJ - minJ + 1 >= 3))
                for (int bI = minI; bI <= maxI; ++bI)
                    for (int bJ = minJ; bJ <= maxJ; ++bJ)
                    {
                        if ((mark[bI, bJ] & CELL_VISITED) == 0)
                            continue;
                        if (bJ == minJ || (mark[bI, bJ - 1] & CELL_VISITED) == 0)
                        {
                            // minJ1 and maxJ1 are reused as scan cursors; this one walks right
                            // from the start of a horizontal run.
                            for (minJ1 = bJ; minJ1 < NUM_COLS - 1 && (mark[bI, minJ1 + 1] & CELL_VISITED) != 0;
                                ++minJ1) ;
                            if (minJ1 - bJ + 1 >= horiz)
                                horiz = minJ1 - bJ + 1;
                        }
                        if (bI == minI || (mark[bI - 1, bJ] & CELL_VISITED) == 0)
                        {
                            // Walks toward higher row indices from the start of a vertical run. A
                            // T made of three across plus two more below its middle gives horiz 3
                            // and vert 3.
                            for (maxJ1 = bI; maxJ1 < NUM_ROWS - 1 && (mark[maxJ1 + 1, bJ] & CELL_VISITED) != 0;
                                ++maxJ1) ;
                            if (maxJ1 - bI + 1 >= vert)
                                vert = maxJ1 - bI + 1;
                        }
                    }

            // The bonus cell is the first group cell in row-major order of the box, unless a cell
            // of the stored move is in the group. Its color is read before the damage clears it.
            bool setBonus = true;
            int bonusI = queueI[0];
            int bonusJ = queueJ[0];
            byte bonusColor = blockType[bonusI, bonusJ];
            for (i = minI; i <= maxI; ++i)
            {
                for (j = minJ; j <= maxJ; ++j)
                {
                    if ((mark[i, j] & CELL_VISITED) == 0)
                        continue;
                    if (setBonus)
                    {
                        bonusI = i;
                        bonusJ = j;
                        bonusColor = blockType[bonusI, bonusJ];
                        setBonus = false;
                    }
                    if (i == moveI1 && j == moveJ1 || i == moveI2 && j == moveJ2)
                    {
                        bonusI = i;
                        bonusJ = j;
                        bonusColor = blockType[bonusI, bonusJ];
                        setBonus = false;
                    }
                    // Clearing the mark keeps Blow from starting another BFS at this cell.
                    mark[i, j] = 0;
                    if (damagedCells[i, j] == 0)
                    {
                        damagedCells[i, j] = CELL_DAMAGED;
                        damageQueueI[damageQueueTail] = i;
                        damageQueueJ[damageQueueTail] = j;
                        ++damageQueueTail;
                    }
                    
                    // Neighbour damage uses the group's color, so only the shield of that color is
                    // hit.
                    DamageNeighbours(i, j, bonusColor);
                }
            }
			
			// Damage runs before the bonus is placed, so the bonus overwrites whatever is left on
			// its cell and resets the cell's decorators.
			ProcessDamagingQueue();

            // Bomb tiers. A straight four gives BOMB1_BLOCK, a straight five or a 3×3 T or L gives
            // BOMB2_BLOCK, a straight six gives BOMB3_BLOCK and a straight seven gives
            // BOMB4_BLOCK.
            if (USE_TORVORIO_BONUSES)
            {
                if (horiz >= 7 || vert >= 7 || (horiz >= 5 && vert >= 3) || (vert >= 5 && horiz >= 3))
                {
                    blockType[bonusI, bonusJ] = BOMB4_BLOCK;
                    blockDecorator[bonusI, bonusJ] = 0;
                } else if (horiz >= 6 || vert >= 6 || (horiz >= 5 && vert >= 2) || (vert >= 5 && horiz >= 2))
                {
                    blockType[bonusI, bonusJ] = BOMB3_BLOCK;
                    blockDecorator[bonusI, bonusJ] = 0;
                } else if (horiz >= 5 || vert >= 5 || (horiz >= 3 && vert >= 3))
                {
                    blockType[bonusI, bonusJ] = BOMB2_BLOCK;
                    blockDecorator[bonusI, bonusJ] = 0;
                } else if (horiz >= 4 || vert >= 4)
                {
                    blockType[bonusI, bonusJ] = BOMB1_BLOCK;
                    blockDecorator[bonusI, bonusJ] = 0;
                }
            } else
            {
                // Otherwise only a run of five or more in one line makes a multicolor block; an L
                // of three plus three makes nothing.
                if (horiz >= 5 || vert >= 5)
                {
                    blockType[bonusI, bonusJ] = MULTICOLOR_BLOCK;
                    blockDecorator[bonusI, bonusJ] = 0;
                }
            }
            for (i = 0; i <= amount; ++i)
                mark[queueI[i], queueJ[i]] = 0;
        }

        /// <summary>
        /// Queues each edge neighbour not yet queued whose type or decorators take neighbour
        /// damage. A shield is queued only for its own color: shield code = color - 1 + 70, so
        /// color 3 hits shield 72. Passing NO_BLOCK gives 69, which matches no shield.
        /// </summary>
        void DamageNeighbours(int i, int j, byte firstBlockType)
        {
            for (int d = 0; d < di.Length; ++d)
            {
                int bI = i + di[d], bJ = j + dj[d];
                if (bI < 0 || bI >= NUM_ROWS || bJ < 0 || bJ >= NUM_COLS)
                    continue;
                if (damagedCells[bI, bJ] == 0)
                {
                    if (neighbourDamagableType[blockType[bI, bJ]] ||
                        (blockDecorator[bI, bJ] & NEIGHBOUR_DAMAGABLE_DECORATORS) != 0)
                    {
                        damagedCells[bI, bJ] = CELL_DAMAGED;
                        damageQueueI[damageQueueTail] = bI;
                        damageQueueJ[damageQueueTail] = bJ;
                        ++damageQueueTail;
                    }
                    if (blockType[bI, bJ] >= SHIELD_MIN && blockType[bI, bJ] <= SHIELD_MAX)
                    {
                        if (blockType[bI, bJ] == firstBlockType - COLORED_MIN + SHIELD_MIN)
                        {
                            damagedCells[bI, bJ] = CELL_DAMAGED;
                            damageQueueI[damageQueueTail] = bI;
                            damageQueueJ[damageQueueTail] = bJ;
                            ++damageQueueTail;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes multi-cell blocks whose counters are spent. A hedgehog cell at 0 is cleared with
        /// its group only when all four group cells are on the board, hedgehog parts and at 0. A
        /// boss is cleared, main and parts, once the main counter is 0; the parts' counters are
        /// left as they are.
        /// </summary>
        private void ProcessMultiCellBlocks()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i,j] == HEDGEHOG_FISH_BLOCK && movesToAction[i,j] <= 0)
                    {
                        int ti, tj;
                        // The first flag turns false when a group cell is off the board or not a
                        // hedgehog part, the second when a part still has a positive counter.
                        bool mustHaveSameColorNeighbours = true;
                        bool mustBeNonActive = true;
                        for (int d = 0; d < diHedgehog.Length; ++d)
                        {   
                            ti = i + diHedgehog[d];
                            tj = j + djHedgehog[d];

                            if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS || blockType[ti, tj] != HEDGEHOG_FISH_BLOCK)
                            {
                                mustHaveSameColorNeighbours = false;
                                break;
                            }

                            if (this.movesToAction[ti, tj] > 0)
                            {
                                mustBeNonActive = false;
                                break;
                            }
                        }
                        if (mustHaveSameColorNeighbours && mustBeNonActive)
                        {
                            for (int d = 0; d < diHedgehog.Length; ++d)
                            {
                                ti = i + diHedgehog[d];
                                tj = j + djHedgehog[d];
                                blockType[ti, tj] = NO_BLOCK;
                                blockDecorator[ti, tj] = 0;
                                movesToAction[ti, tj] = 0;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i,j] == BOSS_BLOCK_MAIN && movesToAction[i,j] <= 0)
                    {
                        blockType[i, j] = NO_BLOCK;
                        blockDecorator[i, j] = 0;

                        for (int d = 0; d < BOSS_DI_FROM_MAIN.Length; ++d)
                        {
                            int ti = i + BOSS_DI_FROM_MAIN[d];
                            int tj = j + BOSS_DJ_FROM_MAIN[d];

                            if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                                continue;

                            blockType[ti, tj] = NO_BLOCK;
                            blockDecorator[ti, tj] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A bear anchored at (i, j) covers rows i down to i - height + 1 and columns j to j +
        /// width - 1. It leaves, clearing its bits and crediting one bear, once no covered cell on
        /// the board has current ice or an immobile decorator. Width 2 and height 3 at (5, 4) check
        /// rows 5, 4 and 3 in columns 4 and 5.
        /// </summary>
        private void ProcessBearCells()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((cellDecorator[i,j] & BEAR_DECORATOR) != 0)
                    {
                        int width  = ((cellDecorator[i,j] >> BEAR_BASE)        & 0xF);
                        int height = ((cellDecorator[i,j] >> (BEAR_BASE + 4))  & 0xF);
                        int ti, tj;
                        bool empty = true;

                        for (ti = i; ti > i - height; ti--)
                        {
                            for (tj = j; tj < j + width; tj++)
                            {
                                if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                                    continue;

                                if ((cellDecorator[ti,tj] & ICE_CURRENT_DECORATOR) != 0 || (blockDecorator[ti, tj] & IMMOBILE_DECORATORS) != 0)
                                {
                                    empty = false;
                                }
                            }
                        }

                        if (empty)
                        {
                            cellDecorator[i, j] &= ~BEAR_DECORATOR;
                            AddProgressToConditionType(BEAR_CONDITION, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One match step. It clears the estimate cache and plague flag, marks all runs, and clears
        /// damagedCells once for the whole step, then handles each unvisited marked cell's group.
        /// Finished multi-cell blocks, animals and cherries, and bears come after all group damage,
        /// so bears see the board after every removal.
        /// </summary>
        public void Blow()
        {
			if (!globalInited) Init();

            estimate = null;

            lastBlowPlagueDamaged = false;

            if (mark == null)
                mark = new int[NUM_ROWS, NUM_COLS];
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    mark[i, j] = 0;
            MarkSegmentsOfThree();

            if (queueI == null)
                queueI = new int[NUM_ROWS * NUM_COLS];
            if (queueJ == null)
                queueJ = new int[NUM_ROWS * NUM_COLS];
            if (damagedCells == null)
                damagedCells = new int[NUM_ROWS, NUM_COLS];
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    damagedCells[i, j] = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((mark[i, j] & CELL_MARKED) == 0)
                        continue;
                    if ((mark[i, j] & CELL_VISITED) != 0)
                        continue;
                    int amount = BFS(i, j, queueI, queueJ);
                    ProcessComponent(amount, queueI, queueJ, damagedCells);
                }
            }

			ProcessMultiCellBlocks();
            ProcessAutoCollectingBlocks();

		    ProcessBearCells();
        }

        /// <summary>
        /// Animals without unmovable decorators and all cherries are collected wherever they stand,
        /// with progress; animal 62 counts toward condition 93.
        /// </summary>
        private void ProcessAutoCollectingBlocks()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((blockType[i, j] >= ANIMAL_MIN && blockType[i, j] <= ANIMAL_MAX && (blockDecorator[i, j] & UNMOVABLE_DECORATORS) == 0))
                    {
                        AddProgressToConditionType(blockType[i, j] - ANIMAL_MIN + ANIMAL_MIN_CONDITION, 1);
                        blockType[i, j] = NO_BLOCK;
                        blockDecorator[i, j] = NO_BLOCK;
                    }

                    if (blockType[i, j] == CHERRY_BLOCK)
                    {
                        AddProgressToConditionType(CHERRY_CONDITION, 1);
                        blockType[i, j] = NO_BLOCK;
                        blockDecorator[i, j] = NO_BLOCK;
                    }
                }
            }
        }

        /// <summary>
        /// True if any non-hole cell is empty.
        /// </summary>
        public bool IsHaveEmptyCells()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == NON_HOLE && blockType[i, j] == NO_BLOCK)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// Deep-copies the per-instance arrays and keeps the static data shared; the arrays hold
        /// value types, so Array.Clone copies the values. The cached estimate, multiplier and score
        /// are copied and the stored move is set to 255, while lastMoveBonus, the plague flag and
        /// inGameDuration start at their defaults.
        /// </summary>
        public GameState Clone()
        {
            GameState res = new GameState();
            res.blockDecorator = (int[,]) (blockDecorator.Clone());
            res.blockType = (byte[,]) (blockType.Clone());
            res.cellDecorator = (int[,]) (cellDecorator.Clone());
            res.movesToAction = (byte[,]) (movesToAction.Clone());
            res.winConditionProgresses = (float[]) (winConditionProgresses.Clone());
            res.winConditionMaxTargteProgress = (float[])(winConditionMaxTargteProgress.Clone());
            res.winConditionMinTargteProgress = (float[])(winConditionMinTargteProgress.Clone());
            res.estimate = estimate;
            res.moveI1 = res.moveI2 = res.moveJ1 = res.moveJ2 = NO_MOVE;
            res.progressMultiplier = progressMultiplier;
            res.currentScore = currentScore;
            return res;
        }

        /// <summary>
        /// Heuristic for one condition. A board-wide bonus is summed first, the same for every
        /// condition. It takes penalties for plague, for boxes by level and for bombs by ticks
        /// used, so a timer at 7 costs 3 × BOMB_PENALTY, and rewards for multicolor,
        /// bonus-decorated colored and bomb blocks. The condition-specific sum divided by the
        /// denominator is added to it; other condition types return 0 without the bonus.
        /// </summary>
        public float GetConditionEstimate(int conditionIndex)
        {
            if (!globalInited) Init();
            int conditionType = winConditions[conditionIndex];
            int denominator = winConditionDenominator[conditionIndex];
            float bonus = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if ((blockDecorator[i, j] & PLAGUE_DECORATOR) != 0)
                        bonus -= PLAGUE_PENALTY;
                    if ((blockDecorator[i, j] & BOX_DECORATOR) != 0)
                        bonus -= BOX_PENALTY * ((blockDecorator[i, j] & BOX_DECORATOR) >> BOX_BASE);
                    if ((blockDecorator[i, j] & BOMB_DECORATOR) != 0 && movesToAction[i, j] <= 10)
                        bonus -= BOMB_PENALTY * (10 - movesToAction[i, j]);
                    if ((blockDecorator[i, j] & UNMATCHABLE_DECORATORS) != 0)
                        continue;

                    if (blockType[i, j] == MULTICOLOR_BLOCK)
                    {
                        bonus += MULTICOLOR_ADD;
                    } else if (blockType[i, j] >= COLORED_MIN && blockType[i, j] <= COLORED_MAX)
                    {
                        if ((blockDecorator[i, j] & SECOND_LEVEL_DECORATORS) != 0)
                            bonus += WAVE_ADD;
                    } else if (blockType[i, j] == BOMB1_BLOCK)
                    {
                        bonus += B1_ADD;
                    } else if (blockType[i, j] == BOMB2_BLOCK)
                    {
                        bonus += B2_ADD;
                    } else if (blockType[i, j] == BOMB3_BLOCK)
                    {
                        bonus += B3_ADD;
                    } else if (blockType[i, j] == BOMB4_BLOCK)
                    {
                        bonus += B4_ADD;
                    }
                }
            }

            if (conditionType >= COLOR_MIN_CONDITION && conditionType <= COLOR_MAX_CONDITION)
                return bonus + GetColorConditionEstimate(conditionType) / denominator;
            if (conditionType >= MARK_CONDITION_MIN && conditionType <= MARK_CONDITION_MAX)
                return bonus + GetMarkConditionEstimate(conditionType) / denominator;
            // Ice conditions are 8, 9 and 10, one per initial ice level.
            if (conditionType >= ICE_CONDITION_BASE && conditionType < ICE_CONDITION_BASE + MAX_ICE_LEVEL)
                return bonus + GetIceConditionEstimate(conditionType) / denominator;
            if (conditionType >= DUCK_CONDITION_MIN && conditionType <= DUCK_CONDITION_MAX)
                return bonus + GetDuckConditionEstimate(conditionType) / denominator;
            return 0;
        }

        /// <summary>
        /// Measures equal-type runs through (i, j) on both axes, stopping at cells with unmatchable
        /// decorators; a run shorter than three is dropped. It returns true if either run remains.
        /// With markMatches, cells of the vertical run add to both possibleBlockMatches and
        /// possibleCellMatches, and cells of the horizontal run add to possibleCellMatches only.
        /// </summary>
        private bool CheckMatches(int i, int j, bool markMatches)
        {
            int top, bottom, left, right;
            top = bottom = i;
            left = right = j;
            for (; top > 0 && blockType[top - 1, j] == blockType[i, j] &&
                   (blockDecorator[top - 1, j] & UNMATCHABLE_DECORATORS) == 0; --top) ;
            for (; bottom < NUM_ROWS - 1 && blockType[bottom + 1, j] == blockType[i, j] &&
                   (blockDecorator[bottom + 1, j] & UNMATCHABLE_DECORATORS) == 0; ++bottom) ;
            for (; left > 0 && blockType[i, left - 1] == blockType[i, j] &&
                   (blockDecorator[i, left - 1] & UNMATCHABLE_DECORATORS) == 0; --left) ;
            for (; right < NUM_COLS - 1 && blockType[i, right + 1] == blockType[i, j] &&
                   (blockDecorator[i, right + 1] & UNMATCHABLE_DECORATORS) == 0; ++right) ;

            if (bottom - top + 1 < 3)
                top = bottom = i;
            if (right - left + 1 < 3)
                left = right = j;

            if (bottom != top || right != left)
            {
                if (markMatches)
                {
                    for (int k = top; k <= bottom; ++k)
                    {
                        possibleBlockMatches[k, j]++;
                        possibleCellMatches[k, j]++;
                    }
                    for (int k = left; k <= right; ++k)
                        possibleCellMatches[i, k]++;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts, for every adjacent pair of movable cells, what a swap would match. Types and
        /// decorators are exchanged in place and exchanged back afterwards, and movesToAction is
        /// not touched. Each pair is tried from both of its cells, so counts add up over both
        /// tries.
        /// </summary>
        private void MarkPossibleMatches()
        {
            if (possibleBlockMatches == null)
                possibleBlockMatches = new int[NUM_ROWS, NUM_COLS];
            if (possibleCellMatches == null)
                possibleCellMatches = new int[NUM_ROWS, NUM_COLS];

            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    possibleBlockMatches[i, j] = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    possibleCellMatches[i, j] = 0;

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((blockDecorator[i, j] & UNMOVABLE_DECORATORS) != 0)
                        continue;
                    if (cellType[i, j] == HOLE)
                        continue;
                    if (movableType[blockType[i, j]] != 1)
                        continue;
                    for (int d = 0; d < di.Length; ++d)
                    {
                        int ti = i + di[d];
                        int tj = j + dj[d];
                        if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                            continue;
                        if ((blockDecorator[ti, tj] & UNMOVABLE_DECORATORS) != 0)
                            continue;
                        if (cellType[ti, tj] == HOLE)
                            continue;
                        if (movableType[blockType[ti, tj]] != 1)
                            continue;

                        int decoratorTemp = blockDecorator[i, j];
                        blockDecorator[i, j] = blockDecorator[ti, tj];
                        blockDecorator[ti, tj] = decoratorTemp;
                        byte typeTemp = blockType[i, j];
                        blockType[i, j] = blockType[ti, tj];
                        blockType[ti, tj] = typeTemp;

                        // The count added at (i, j) belongs to the block that came from (ti, tj),
                        // so it is moved there. The other run cells did not move and keep their
                        // counts.
                        int saved = possibleBlockMatches[i, j];
                        CheckMatches(i, j, true);
                        possibleBlockMatches[ti, tj] += possibleBlockMatches[i, j] - saved;
                        possibleBlockMatches[i, j] = saved;

                        saved = possibleBlockMatches[ti, tj];
                        CheckMatches(ti, tj, true);
                        possibleBlockMatches[i, j] += possibleBlockMatches[ti, tj] - saved;
                        possibleBlockMatches[ti, tj] = saved;

                        decoratorTemp = blockDecorator[i, j];
                        blockDecorator[i, j] = blockDecorator[ti, tj];
                        blockDecorator[ti, tj] = decoratorTemp;
                        typeTemp = blockType[i, j];
                        blockType[i, j] = blockType[ti, tj];
                        blockType[ti, tj] = typeTemp;
                    }
                }
            }
        }

        /// <summary>
        /// For each duck of this type, walks from the next cell in its gravity direction and adds a
        /// cost per cell. An unmovable decorator costs 20, a hedgehog 10 per counter point, a wall
        /// 100, a cell some swap would match 5, and any other cell 20. The walk ends at a hole,
        /// another duck of this type, the edge, a negative direction or after NUM_ROWS * NUM_COLS +
        /// 1 steps. With the default weights a duck adds 1 - cost / 100, and nothing if the cost
        /// exceeds DUCK_SUM_DENOMINATOR, so three matchable cells plus one plain cell cost 35 and
        /// add 0.65.
        /// </summary>
        private float GetDuckConditionEstimate(int conditionType)
        {
            if (gravityToFallDir == null || gravityToFallDir.Length == 0 || gravityDirections == null || gravityDirections.Length == 0)
                return 0;

            float result = 0;
            int storeI = -1;
            int storeJ = -1;
            try
            {
                MarkPossibleMatches();
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    storeJ = j;
                    for (int i = 0; i < NUM_ROWS; ++i)
                    {
                        storeI = i;
                        // The offsets cancel out, so a cell matches when its block code equals the
                        // condition code.
                        if (blockType[i, j] - DUCK_BLOCK_MIN + DUCK_CONDITION_MIN != conditionType)
                            continue;

                        int pathCost = 0;
                        int direction = gravityDirections[i, j];
                        if (direction < 0 || direction >= gravityToFallDir.Length)
                            continue;
                        int tj = j + gravityToFallDir[direction].x;
                        int ti = i + gravityToFallDir[direction].y;
                        int steps = 0;
                        while (ti >= 0 && ti < NUM_ROWS && tj >= 0 && tj < NUM_COLS && steps <= NUM_ROWS * NUM_COLS)
                        {
                            ++steps;
                            if (cellType[ti, tj] == HOLE)
                                break;
                            if (blockType[ti, tj] - DUCK_BLOCK_MIN + DUCK_CONDITION_MIN == conditionType)
                                break;

                            if ((blockDecorator[ti, tj] & UNMOVABLE_DECORATORS) != 0)
                                pathCost += 20;
                            else if (blockType[ti, tj] == HEDGEHOG_FISH_BLOCK)
                                pathCost += 10 * movesToAction[ti, tj];
                            else if (blockType[ti, tj] == WALL_BLOCK)
                                pathCost += 100;
                            else if (possibleCellMatches[ti, tj] > 0)
                                pathCost += 5;
                            else
                                pathCost += 20;

                            int nextDirection = gravityDirections[ti, tj];
                            if (nextDirection < 0 || nextDirection >= gravityToFallDir.Length)
                                break;
                            tj += gravityToFallDir[nextDirection].x;
                            ti += gravityToFallDir[nextDirection].y;
                        }

                        if (pathCost <= DUCK_SUM_DENOMINATOR)
                            result += DUCK_SUM_BASE - pathCost / DUCK_SUM_DENOMINATOR;
                    }
                }
            }
            catch (NullReferenceException e)
            {
                // Failures are logged with array sizes and the last cell visited, and the sum
                // built so far is returned.
                DebugConsole.Log("NullReferenceException in GetDuckConditionEstimate");
                if (gravityDirections == null)
                    DebugConsole.Log("gravityDirections == null");
                if (gravityToFallDir == null)
                {
                    DebugConsole.Log("gravityToFallDir == null");
                }
                else
                {
                    for (int k = 0; k < gravityToFallDir.Length; ++k)
                    {
                        if (gravityToFallDir[k] == null)
                            DebugConsole.Log("gravityToFallDir[" + k + "] == null");
                    }
                }
                if (possibleCellMatches == null)
                    DebugConsole.Log("possibleCellMatches == null");
                if (movesToAction == null)
                    DebugConsole.Log("movesToAction == null");
                if (blockType == null)
                    DebugConsole.Log("blockType == null");
                if (cellType == null)
                    DebugConsole.Log("cellType == null");
                if (blockDecorator == null)
                    DebugConsole.Log("blockDecorator == null");
                if (movableType == null)
                    DebugConsole.Log("movableType == null");
                UnityEngine.Debug.LogException(e);
            }
            catch (IndexOutOfRangeException e)
            {
                DebugConsole.Log("IndexOutOfRangeException in GetDuckConditionEstimate");
                DebugConsole.Log("R: " + NUM_ROWS + " C: " + NUM_COLS);
                DebugConsole.Log("gD (" + gravityDirections.GetLength(0) + "," + gravityDirections.GetLength(1) + ")");
                DebugConsole.Log("gTFD (" + gravityToFallDir.Length + ")");
                DebugConsole.Log("pCM (" + possibleCellMatches.GetLength(0) + "," + possibleCellMatches.GetLength(1) + ")");
                DebugConsole.Log("store_i = " + storeI + " store_j = " + storeJ);
                DebugConsole.Log("mTA (" + movesToAction.GetLength(0) + "," + movesToAction.GetLength(1) + ")");
                UnityEngine.Debug.LogException(e);
            }
            catch (Exception e)
            {
                DebugConsole.Log("Unknown exception in GetDuckConditionEstimate");
                if (gravityDirections == null)
                    DebugConsole.Log("gravityDirections == null");
                if (gravityToFallDir == null)
                    DebugConsole.Log("gravityToFallDir == null");
                if (possibleCellMatches == null)
                    DebugConsole.Log("possibleCellMatches == null");
                DebugConsole.Log("R: " + NUM_ROWS + " C: " + NUM_COLS + " gD (" + gravityDirections.GetLength(0) + "," +
                                 gravityDirections.GetLength(1) + ") gTFD (" + gravityToFallDir.Length + ")");
                DebugConsole.Log("pCM (" + possibleCellMatches.GetLength(0) + "," + possibleCellMatches.GetLength(1) + ")");
                DebugConsole.Log("store_i = " + storeI + " store_j = " + storeJ);
                DebugConsole.Log("mTA (" + movesToAction.GetLength(0) + "," + movesToAction.GetLength(1) + ")");
                UnityEngine.Debug.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// Each cell whose mark level gives this condition adds 0.8 if some swap would match its
        /// block and 0.1 otherwise. Unmarked cells give level 0, i.e. code 59, which is no mark
        /// condition.
        /// </summary>
        private float GetMarkConditionEstimate(int conditionType)
        {
            MarkPossibleMatches();
            float result = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (conditionType == MARK_CONDITION_MIN + ((blockDecorator[i, j] & MARK_DECORATOR) >> MARK_DECORATOR_BASE) - 1)
                    {
                        if (possibleBlockMatches[i, j] > 0)
                            result += MARK_CONDITION_POSSIBLE_MATCH;
                        else
                            result += MARK_CONDITION_NO_MATCH;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same rule by color. With 10 blocks of the color, 4 of them matchable by a swap, the sum
        /// is 4 × 0.8 + 6 × 0.1 = 3.8, and with denominator 20 the caller adds 0.19.
        /// </summary>
        private float GetColorConditionEstimate(int conditionType)
        {
            MarkPossibleMatches();
            float result = 0;
            int color = conditionType - COLOR_MIN_CONDITION + COLORED_MIN;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i, j] == color)
                    {
                        if (possibleBlockMatches[i, j] > 0)
                            result += COLOR_CONDITION_POSSIBLE_MATCH;
                        else
                            result += COLOR_CONDITION_NO_MATCH;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each cell whose initial ice level fits adds ICE_CONDITION_MATCH divided by that level
        /// when a swap would match the cell, 0.4 for level 2. A cell whose type is not movable, an
        /// empty cell included, adds ICE_CONDITION_BOSS per counter point for hedgehogs and bosses
        /// and ICE_CONDITION_UNMOVABLE otherwise. The level is at least 1 here, since ice
        /// conditions start at 8.
        /// </summary>
        private float GetIceConditionEstimate(int conditionType)
        {
            MarkPossibleMatches();
            float result = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    int iceLevel = (cellDecorator[i, j] & ICE_BEGIN_DECORATOR) >> ICE_BEGIN_BASE;
                    if (conditionType == ICE_CONDITION_BASE + iceLevel - 1)
                    {
                        if (possibleCellMatches[i, j] > 0)
                            result += ICE_CONDITION_MATCH / iceLevel;
                        if (movableType[blockType[i, j]] == 0)
                        {
                            if (blockType[i, j] == HEDGEHOG_FISH_BLOCK || blockType[i, j] == BOSS_BLOCK || blockType[i, j] == BOSS_BLOCK_MAIN)
                                result += ICE_CONDITION_BOSS * movesToAction[i, j];
                            else
                                result += ICE_CONDITION_UNMOVABLE;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Distance of the projected progress from the target midpoints. Per condition, delta =
        /// progress + estimate × multiplier - (min + max) / 2, raised to at least -1, and the
        /// result is the root of the sum of squares. Progress 0.3, estimate 0.2 and range 0.4..0.8
        /// give delta -0.1. Overshooting counts as well as falling short, and the result is kept in
        /// estimate until Collapse or Blow clears it.
        /// </summary>
        public float GetTotalEstimate()
        {
            if (estimate.HasValue)
                return estimate.Value;

            float sum = 0;
            for (int k = 0; k < winConditionProgresses.Length; ++k)
            {
                float progress = winConditionProgresses[k];
                float maxProgress = winConditionMaxTargteProgress[k];
                float minProgress = winConditionMinTargteProgress[k];
                float delta = progress + GetConditionEstimate(k) * progressMultiplier - (maxProgress + minProgress) / 2;
                if (delta < -1)
                    delta = -1;
                sum += delta * delta;
            }
            sum = (float) Math.Sqrt(sum);
            estimate = sum;
            return sum;
        }

        /// <summary>
        /// Orders states by ascending estimate and treats differences within 1e-6 as equal, so a
        /// sort puts the state closest to its targets first.
        /// </summary>
        public static int CompareByEstimate(GameState a, GameState b)
        {
            float estimateA = a.GetTotalEstimate();
            float estimateB = b.GetTotalEstimate();
            if (estimateA < estimateB - 1e-6)
                return -1;
            if (estimateA > estimateB + 1e-6)
                return 1;
            return 0;
        }

        /// <summary>
        /// Text dump, highest row index first. Each cell shows its type left-aligned in two
        /// columns, then a box letter ('a' + level, so level 1 shows 'b') or 'O' tornado, 'o'
        /// wreckage or '%' plague. A current-ice letter from 'A' and the counter as '0' + value
        /// follow, and holes print as "#####".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = NUM_ROWS - 1; i >= 0; --i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                    {
                        sb.Append("##### ");
                        continue;
                    }

                    char decoratorChar = ' ';
                    if ((blockDecorator[i, j] & BOX_DECORATOR) != 0)
                        decoratorChar = (char) ('a' + ((blockDecorator[i, j] & BOX_DECORATOR) >> BOX_BASE));
                    else if ((blockDecorator[i, j] & TORNADO_DECORATOR) != 0)
                        decoratorChar = 'O';
                    else if ((blockDecorator[i, j] & WRECKAGE_AFTER_TORNADO_DECORATOR) != 0)
                        decoratorChar = 'o';
                    else if ((blockDecorator[i, j] & PLAGUE_DECORATOR) != 0)
                        decoratorChar = '%';

                    char iceChar = ' ';
                    if ((cellDecorator[i, j] & ICE_CURRENT_DECORATOR) > 0)
                    {
                        int iceLevel = (cellDecorator[i, j] & ICE_CURRENT_DECORATOR) >> ICE_CURRENT_BASE;
                        iceChar = (char) ('A' + iceLevel - 1);
                    }

                    char movesChar = ' ';
                    if (movesToAction[i, j] != 0)
                        movesChar = (char) ('0' + movesToAction[i, j]);

                    sb.Append(string.Format("{0,-2}{1}{2}{3}", blockType[i, j], decoratorChar, iceChar, movesChar));
                    sb.Append(" ");
                }
                sb.Append("\n");
            }
            sb.Append("\n");
            sb.Append("Progress: {");
            for (int k = 0; k < winConditionProgresses.Length; ++k)
            {
                sb.Append(Convert.ToString(winConditionProgresses[k]));
                sb.Append(" ");
            }
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Equal when all four per-cell arrays match, cell decorators only on
        /// MEANINGFUL_CELL_DECORATOR bits, and every progress is within 1e-4. Score, multiplier,
        /// stored move and cached estimate are ignored. Equals is not overridden and GetHashCode is
        /// the default, so collections still compare states by reference.
        /// </summary>
        public static bool operator ==(GameState a, GameState b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if ((object) a == null || (object) b == null)
                return false;

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (a.blockType[i, j] != b.blockType[i, j] ||
                        a.blockDecorator[i, j] != b.blockDecorator[i, j] ||
                        (a.cellDecorator[i, j] & MEANINGFUL_CELL_DECORATOR) != (b.cellDecorator[i, j] & MEANINGFUL_CELL_DECORATOR) ||
                        a.movesToAction[i, j] != b.movesToAction[i, j])
                        return false;
                }
            }

            if (a.winConditionProgresses.Length != b.winConditionProgresses.Length)
                return false;

            for (int i = 0; i < a.winConditionProgresses.Length; ++i)
            {
                if (Math.Abs(a.winConditionProgresses[i] - b.winConditionProgresses[i]) > 1e-4)
                    return false;
            }
            return true;
        }

        public static bool operator !=(GameState a, GameState b)
        {
            return !(a == b);
        }

        /// <summary>
        /// True when every condition has reached 0.9999; with no conditions it is true.
        /// </summary>
        public bool IsFinal()
        {
            for (int i = 0; i < winConditionProgresses.Length; ++i)
            {
                if (winConditionProgresses[i] < 0.9999)
                    return false;
            }
            return true;
        }

        // combo move
        // Ходим на i, j; где-то на ni,nj
        public void DoComboMove(int i, int j, int ni, int nj)
        {
            // Applies a swap involving a multicolor or bomb block, resetting the damage state
            // itself since it does not go through Blow. After the swap, two multicolors queue
            // every non-hole matchable cell, and one multicolor queues every block of the other
            // cell's type. Otherwise a bomb at (i, j), or else at (ni, nj), is queued alone and
            // the queue runs at once, its blast reaching the adjacent cell. Without a bomb, both
            // swapped cells are queued, and multicolor cells are first recolored to the lowest
            // color no color condition uses, so they score as plain color.
            if (damageQueueI == null)
                damageQueueI = new int[NUM_ROWS * NUM_COLS];
            if (damageQueueJ == null)
                damageQueueJ = new int[NUM_ROWS * NUM_COLS];
            if (damagedCells == null)
            {
                damagedCells = new int[NUM_ROWS, NUM_COLS];
            }
            damageQueueTail = 0;
            int gi, gj;
            for (gi = 0; gi < NUM_ROWS; ++gi)
            {
                for (gj = 0; gj < NUM_COLS; ++gj)
                {
                    damagedCells[gi, gj] = 0;
                }
            }
            this.SwapElements(i, j, ni, nj);
            bool containsBomb = false;
            if (this.blockType[i, j] == MULTICOLOR_BLOCK || this.blockType[ni, nj] == MULTICOLOR_BLOCK)
            {
                if (this.blockType[i, j] == MULTICOLOR_BLOCK && this.blockType[ni, nj] == MULTICOLOR_BLOCK)
                {
                    gi = 0;
                    gj = 0;
                    for (gi = 0; gi < NUM_ROWS; ++gi)
                    {
                        for (gj = 0; gj < NUM_COLS; ++gj)
                        {
                            if (cellType[gi, gj] == HOLE)
                                continue;
                            if ((blockDecorator[gi, gj] & UNMATCHABLE_DECORATORS) != 0)
                                continue;
                            if (damagedCells[gi, gj] != CELL_DAMAGED)
                            {
                                damageQueueI[damageQueueTail] = gi;
                                damageQueueJ[damageQueueTail] = gj;
                                ++damageQueueTail;
                                damagedCells[gi, gj] = CELL_DAMAGED;
                            }
                        }
                    }
                }
                else
                {
                    if (this.blockType[i, j] == MULTICOLOR_BLOCK)
                    {
                        gi = ni;
                        gj = nj;
                    }
                    else
                    {
                        gi = i;
                        gj = j;
                    }
                    for (int p = 0; p < NUM_ROWS; ++p)
                    {
                        for (int q = 0; q < NUM_COLS; ++q)
                        {
                            if (cellType[p, q] == HOLE)
                                continue;
                            if ((blockDecorator[p, q] & UNMATCHABLE_DECORATORS) != 0)
                                continue;
                            if (this.blockType[p, q] == this.blockType[gi, gj])
                            {
                                if (damagedCells[p, q] != CELL_DAMAGED)
                                {
                                    damageQueueI[damageQueueTail] = p;
                                    damageQueueJ[damageQueueTail] = q;
                                    ++damageQueueTail;
                                    damagedCells[p, q] = CELL_DAMAGED;
                                }
                                // Each matched cell also hits its neighbours; passing NO_BLOCK
                                // means no shield matches.
                                if (USE_TORVORIO_BONUSES)
                                    DamageNeighbours(p, q, NO_BLOCK);
                            }
                        }
                    }
                }
            }
            else if (this.blockType[i, j] == BOMB1_BLOCK || this.blockType[i, j] == BOMB2_BLOCK || this.blockType[i, j] == BOMB3_BLOCK || this.blockType[i, j] == BOMB4_BLOCK)
            {
                if (damagedCells[i, j] != CELL_DAMAGED)
                {
                    damageQueueI[damageQueueTail] = i;
                    damageQueueJ[damageQueueTail] = j;
                    ++damageQueueTail;
                    damagedCells[i, j] = CELL_DAMAGED;
                    containsBomb = true;
                }
            }
            else if (this.blockType[ni, nj] == BOMB1_BLOCK || this.blockType[ni, nj] == BOMB2_BLOCK || this.blockType[ni, nj] == BOMB3_BLOCK || this.blockType[ni, nj] == BOMB4_BLOCK)
            {
                if (damagedCells[i, j] != CELL_DAMAGED)
                {
                    damageQueueI[damageQueueTail] = ni;
                    damageQueueJ[damageQueueTail] = nj;
                    ++damageQueueTail;
                    damagedCells[ni, nj] = CELL_DAMAGED;
                    containsBomb = true;
                }
            }
            if (!containsBomb)
            {
                if (damagedCells[i, j] != CELL_DAMAGED)
                {
                    damageQueueI[damageQueueTail] = i;
                    damageQueueJ[damageQueueTail] = j;
                    ++damageQueueTail;
                    damagedCells[i, j] = CELL_DAMAGED;
                }
                if (damagedCells[ni, nj] != CELL_DAMAGED)
                {
                    damageQueueI[damageQueueTail] = ni;
                    damageQueueJ[damageQueueTail] = nj;
                    ++damageQueueTail;
                    damagedCells[ni, nj] = CELL_DAMAGED;
                }
            }
            else
            {
                this.ProcessDamagingQueue();
                return;
            }
            if (this.blockType[i, j] == MULTICOLOR_BLOCK || this.blockType[ni, nj] == MULTICOLOR_BLOCK)
            {
                // If all seven colors are goals, the loop ends with col = 8, which is
                // MULTICOLOR_BLOCK.
                byte col = 1;
                for (col = 1; col <= 7; ++col)
                {
                    bool colIsFree = true;
                    for (int w = 0; w < winConditions.Length; ++w)
                    {
                        if (winConditions[w] == col + COLOR_MIN_CONDITION - 1)
                        {
                            colIsFree = false;
                            break;
                        }
                    }
                    if (colIsFree)
                        break;
                }
                // Bonuses are recorded while the cells still hold their special types, since
                // DamageCell will see only the new color.
                this.AddCellDamageBonus(i, j);
                this.AddCellDamageBonus(ni, nj);
                this.blockType[i, j] = this.blockType[ni, nj] = col;
            }
            this.ProcessDamagingQueue();
        }

        /// <summary>
        /// Adds ten times the estimate weight of a multicolor or bomb block at the cell to
        /// lastMoveBonus; other types add nothing.
        /// </summary>
        void AddCellDamageBonus(int i, int j)
        {
            if (this.blockType[i, j] == MULTICOLOR_BLOCK)
            {
                this.lastMoveBonus += MULTICOLOR_ADD * 10;
            } else if (this.blockType[i, j] == BOMB1_BLOCK)
            {
                this.lastMoveBonus += B1_ADD * 10;
            } else if (this.blockType[i, j] == BOMB2_BLOCK)
            {
                this.lastMoveBonus += B2_ADD * 10;
            } else if (this.blockType[i, j] == BOMB3_BLOCK)
            {
                this.lastMoveBonus += B3_ADD * 10;
            } else if (this.blockType[i, j] == BOMB4_BLOCK)
            {
                this.lastMoveBonus += B4_ADD * 10;
            }

        }

        /// <summary>
        /// Exchanges block, decorator and counter between two cells, leaving cell decorators in
        /// place; a second call with the same arguments undoes the first.
        /// </summary>
        public void SwapElements(int i, int j, int ni, int nj)
        {
            int blockDecoratorTempSwap = this.blockDecorator[i, j];
            this.blockDecorator[i, j] = this.blockDecorator[ni, nj];
            this.blockDecorator[ni, nj] = blockDecoratorTempSwap;
            byte blockTypeTempSwap = this.blockType[i, j];
            this.blockType[i, j] = this.blockType[ni, nj];
            this.blockType[ni, nj] = blockTypeTempSwap;
            blockTypeTempSwap = this.movesToAction[i, j];
            this.movesToAction[i, j] = this.movesToAction[ni, nj];
            this.movesToAction[ni, nj] = blockTypeTempSwap;
        }
        /// <summary>
        /// True if any swap is possible. The first pass looks for any combo between two valid
        /// neighbours, the second for any plain swap that forms a run at the destination. Checking
        /// only the destination is enough, because each pair is tried from both cells. Unlike
        /// GeneratePlayerMoves it ignores cellBlockedDirections and uses matchable types in both
        /// passes, so swaps involving ducks are not considered.
        /// </summary>
        public bool HaveMoves()
        {
            if (!globalInited) Init();
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (!ValidateMoveCell(i, j))
                        continue;
                    for (int d = 0; d < di.Length; ++d)
                    {
                        int ni = i + di[d];
                        int nj = j + dj[d];
                        if (ni < 0 || ni >= NUM_ROWS || nj < 0 || nj >= NUM_COLS)
                            continue;
                        if (!ValidateMoveCell(ni, nj))
                            continue;

                        Move move = new Move(i, j, ni, nj);
                        if (IsMoveCombo(move))
                            return true;
                    }
                }
            }

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (!ValidateMoveCell(i, j))
                        continue;
                    for (int d = 0; d < di.Length; ++d)
                    {
                        int ni = i + di[d];
                        int nj = j + dj[d];
                        if (ni < 0 || ni >= NUM_ROWS || nj < 0 || nj >= NUM_COLS)
                            continue;
                        if (!ValidateMoveCell(ni, nj))
                            continue;

                        SwapElements(i, j, ni, nj);
                        bool foundMatches = false;
                        if (CheckMatches(ni, nj, false))
                            foundMatches = true;
                        SwapElements(i, j, ni, nj);

                        if (foundMatches)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A cell can take part in a move if it is not a hole, has no unmovable or unshufflable
        /// decorator and holds a matchable type.
        /// </summary>
        private bool ValidateMoveCell(int i, int j)
        {
            if (cellType[i, j] == HOLE)
                return false;
            if ((blockDecorator[i, j] & UNMOVABLE_DECORATORS) != 0)
                return false;
            if ((blockDecorator[i, j] & UNSHUFFLABLE_DECORATORS) != 0)
                return false;
            if (matchableType[blockType[i, j]] != 1)
                return false;
            return true;
        }

        /// <summary>
        /// Builds one child state per legal move. The first pass applies DoComboMove to clones for
        /// combo swaps between matchable cells. The second pass takes every swap of movable cells
        /// that forms a run at the destination and applies Blow. With withBonus,
        /// InitBonusComputation reads the board before the move and ComputeBonus reads damagedCells
        /// after it. Children are not refilled by Collapse, only resting ducks are collected, and
        /// since each pair is tried from both ends a combo yields two children.
        /// </summary>
        public List<GameState> GeneratePlayerMoves(bool withBonus = false)
        {
            if (!globalInited) Init();
            List<GameState> result = new List<GameState>();
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if ((blockDecorator[i, j] & UNMOVABLE_DECORATORS) != 0)
                        continue;
                    if ((blockDecorator[i, j] & UNSHUFFLABLE_DECORATORS) != 0)
                        continue;
                    if (matchableType[blockType[i, j]] != 1)
                        continue;
                    for (int d = 0; d < di.Length; ++d)
                    {
                        if ((cellBlockedDirections[i, j] & (1 << d)) != 0)
                            continue;
                        int ti = i + di[d];
                        int tj = j + dj[d];
                        if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                            continue;
                        if ((blockDecorator[ti, tj] & UNMOVABLE_DECORATORS) != 0)
                            continue;
                        if ((blockDecorator[ti, tj] & UNSHUFFLABLE_DECORATORS) != 0)
                            continue;
                        if (cellType[ti, tj] == HOLE)
                            continue;
                        if (matchableType[blockType[ti, tj]] != 1)
                            continue;

                        Move move = new Move(i, j, ti, tj);
                        if (IsMoveCombo(move))
                        {
                            GameState res = Clone();
                            res.StoreLastMove(i, j, ti, tj);
                            if (withBonus)
                                res.InitBonusComputation();
                            res.DoComboMove(i, j, ti, tj);
                            if (withBonus)
                                res.ComputeBonus();
                            res.CollapseDucks();
                            result.Add(res);
                        }
                    }
                }
            }

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if ((blockDecorator[i, j] & UNMOVABLE_DECORATORS) != 0)
                        continue;
                    if ((blockDecorator[i, j] & UNSHUFFLABLE_DECORATORS) != 0)
                        continue;
                    if (movableType[blockType[i, j]] != 1)
                        continue;
                    for (int d = 0; d < di.Length; ++d)
                    {
                        if ((cellBlockedDirections[i, j] & (1 << d)) != 0)
                            continue;
                        int ti = i + di[d];
                        int tj = j + dj[d];
                        if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                            continue;
                        if ((blockDecorator[ti, tj] & UNMOVABLE_DECORATORS) != 0)
                            continue;
                        if ((blockDecorator[ti, tj] & UNSHUFFLABLE_DECORATORS) != 0)
                            continue;
                        if (cellType[ti, tj] == HOLE)
                            continue;
                        if (movableType[blockType[ti, tj]] != 1)
                            continue;

                        // This state is swapped only while it is checked and cloned; the swap back
                        // below must follow, because Clone copies the swapped board.
                        SwapElements(i, j, ti, tj);
                        if (CheckMatches(ti, tj, false))
                        {
                            GameState res = Clone();
                            res.StoreLastMove(i, j, ti, tj);
                            if (withBonus)
                                res.InitBonusComputation();
                            res.Blow();
                            if (withBonus)
                                res.ComputeBonus();
                            res.CollapseDucks();
                            result.Add(res);
                        }
                        SwapElements(i, j, ti, tj);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// In each column, looks at the non-hole cell with the lowest row index. A duck there is
        /// collected unless the cell carries an unmovable decorator, and in every case the scan of
        /// that column stops at that cell.
        /// </summary>
        void CollapseDucks()
        {
            for (int j = 0; j < NUM_COLS; ++j)
            {
                for (int i = 0; i < NUM_ROWS; ++i)
                {
                    if (cellType[i, j] != NON_HOLE)
                        continue;
                    if ((blockDecorator[i, j] & UNMOVABLE_DECORATORS) != 0)
                        break;
                    if (blockType[i, j] >= DUCK_CONDITION_MIN && blockType[i, j] <= DUCK_CONDITION_MAX)
                    {
                        AddProgressToConditionType(blockType[i, j] - DUCK_CONDITION_MIN + DUCK_CONDITION_MIN, 1);
                        currentScore += SCORE_FOR_DUCKABLE;
                        blockType[i, j] = NO_BLOCK;
                        blockDecorator[i, j] = NO_BLOCK;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Adds the bonus of every cell the last damage pass touched. bonusForDamage is static, so
        /// InitBonusComputation must have run on this state just before the move.
        /// </summary>
        void ComputeBonus()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (damagedCells[i, j] != 0)
                        lastMoveBonus += bonusForDamage[i, j];
                }
            }
        }

        /// <summary>
        /// True if the cell holds something a win condition asks for, trying conditions in array
        /// order. Color, ice, duck, mark, bomb, box, chain and animal conditions return only on a
        /// hit and otherwise go on. Every other kind returns its test result at once, so conditions
        /// listed after it are not tried. An unknown type throws, and that exception is not caught
        /// here.
        /// </summary>
        bool IsTargetCell(int i, int j)
        {
            if (i < 0 || j < 0 || i >= NUM_ROWS || j >= NUM_COLS)
            {
                DebugConsole.Log("GameState.IsTargetCell(i,j) Parameters is out of range");
                return false;
            }

            try
            {
                for (int k = 0; k < winConditions.Length; ++k)
                {
                    if (winConditions[k] >= COLOR_MIN_CONDITION && winConditions[k] <= COLOR_MAX_CONDITION)
                    {
                        if (blockType[i, j] == winConditions[k] - COLOR_MIN_CONDITION + COLORED_MIN &&
                            (blockDecorator[i, j] & (SECOND_LEVEL_DECORATORS | BOMB_DECORATOR)) == 0)
                            return true; // color cell
                        // The two generator blocks count for color condition 4 and 7 respectively.
                        if (blockType[i, j] == COLOR4_GENERATOR_BLOCK && winConditions[k] == 4)
                            return true;
                        if (blockType[i, j] == COLOR7_GENERATOR_BLOCK && winConditions[k] == 7)
                            return true;
                    }
                    else if (winConditions[k] >= ICE_CONDITION_BASE && winConditions[k] <= ICE_CONDITION_BASE + MAX_ICE_LEVEL - 1)
                    {
                        if (((cellDecorator[i, j] & ICE_BEGIN_DECORATOR) >> ICE_BEGIN_BASE) ==
                            winConditions[k] - ICE_CONDITION_BASE + 1)
                            return true;
                    }
                    else if (winConditions[k] >= DUCK_CONDITION_MIN && winConditions[k] <= DUCK_CONDITION_MAX)
                    {
                        if (blockType[i, j] == winConditions[k] - DUCK_CONDITION_MIN + DUCK_CONDITION_MIN)
                            return true;
                    }
                    else if (winConditions[k] >= MARK_CONDITION_MIN && winConditions[k] <= MARK_CONDITION_MAX)
                    {
                        if (((blockDecorator[i, j] & MARK_DECORATOR) >> MARK_DECORATOR_BASE) ==
                            winConditions[k] - MARK_CONDITION_MIN + 1)
                            return true;
                    }
                    else if (winConditions[k] >= BOMB_MIN_CONDITION && winConditions[k] <= BOMB_MAX_CONDITION)
                    {
                        // Bomb conditions target a colored block of color condition - 70 + 1 that
                        // carries BOMB_DECORATOR.
                        if (blockType[i, j] == winConditions[k] - BOMB_MIN_CONDITION + 1 &&
                            (blockDecorator[i, j] & BOMB_DECORATOR) != 0)
                            return true;
                    }
                    else if (winConditions[k] >= BOX_MIN_CONDITION && winConditions[k] <= BOX_MAX_CONDITION)
                    {
                        if (((blockDecorator[i, j] & BOX_DECORATOR) >> BOX_BASE) ==
                            winConditions[k] - BOX_MIN_CONDITION + 1)
                            return true;
                        // Box blocks also count: condition 80 matches BOX1_BLOCK and 81 matches
                        // BOX2_BLOCK.
                        if (blockType[i, j] - BOX1_BLOCK == winConditions[k] - BOX_MIN_CONDITION)
                            return true;
                    }
                    else if (winConditions[k] >= CHAIN_MIN_CONDITION && winConditions[k] <= CHAIN_MAX_CONDITION)
                    {
                        if (((blockDecorator[i, j] & CHAIN_DECORATOR) >> CHAIN_BASE) ==
                            winConditions[k] - CHAIN_MIN_CONDITION + 1)
                            return true;
                    }
                    else if (winConditions[k] >= ANIMAL_MIN_CONDITION && winConditions[k] <= ANIMAL_MAX_CONDITION)
                    {
                        if ((blockType[i, j] - ANIMAL_MIN) == winConditions[k] - ANIMAL_MIN_CONDITION)
                            return true;
                    }
                    else if (winConditions[k] == PEARL_CONDITION)
                    {
                        return blockType[i, j] == PEARL;
                    }
                    else if (winConditions[k] == BARREL_CONDITION)
                    {
                        return blockType[i, j] == BARREL;
                    }
                    else if (winConditions[k] == BEAR_CONDITION)
                    {
                        return false;
                    }
                    else if (winConditions[k] == FIREFLY_CONDITION)
                    {
                        return blockType[i, j] == FIREFLY_JAR_BLOCK;
                    }
                    else if (winConditions[k] >= BOMB1_CONDITION && winConditions[k] <= BOMB4_CONDITION)
                    {
                        return blockType[i, j] - BOMB1_BLOCK == winConditions[k] - BOMB1_CONDITION;
                    }
                    else if (winConditions[k] == EMERALD_CONDITION)
                    {
                        return blockType[i, j] == EMERALD_BLOCK;
                    }
                    else if (winConditions[k] >= FIREWORK_BOX_MIN_CONDITION && winConditions[k] <= FIREWORK_BOX_MAX_CONDITION)
                    {
                        return blockType[i, j] - FIREWORK_BOX_BLOCK_MIN == winConditions[k] - FIREWORK_BOX_MIN_CONDITION;
                    }
                    else if (winConditions[k] == MULTICOLOR_CONDITION)
                    {
                        return blockType[i, j] == MULTICOLOR_BLOCK;
                    }
                    else if (winConditions[k] == CARPET_CONDITION)
                    {
                        // A carpet target is a non-hole cell without carpet that has a carpeted
                        // edge neighbour.
                        return (cellType[i, j] != HOLE && (cellDecorator[i, j] & CARPET_DECORATOR) == 0 && HaveCarpetNear(i, j));
                    }
                    else if (winConditions[k] == CHERRY_CONDITION)
                    {
                        return blockType[i, j] == CHERRY_BLOCK;
                    }
                    else if (winConditions[k] == APPLE_CONDITION)
                    {
                        return blockType[i, j] == APPLE_BASKET_BLOCK;
                    }
                    else if (winConditions[k] == ICE_BLOCK_CONDITION)
                    {
                        return ((blockDecorator[i, j] & ICE_BLOCK_DECORATOR) != 0);
                    }
                    else if (winConditions[k] == PLAGUE_CONDITION)
                    {
                        return ((blockDecorator[i, j] & PLAGUE_DECORATOR) != 0);
                    }
                    else if (winConditions[k] == STATUE_CONDITION)
                    {
                        return blockType[i, j] == STATUE_BLOCK;
                    }
                    else if (winConditions[k] == CRAB_CONDITION)
                    {
                        return (blockType[i, j] >= CRAB_BLOCK_MIN && blockType[i, j] <= CRAB_BLOCK_MAX);
                    }
                    else if (winConditions[k] == LANTERN_CONDITION)
                    {
                        return blockType[i, j] == LANTERN_BLOCK;
                    }
                    else if (winConditions[k] == IVY_CONDITION)
                    {
                        return ((blockDecorator[i, j] & IVY_DECORATOR) != 0);
                    }
                    else
                    {
                        throw new Exception("Unsupported condition type");
                    }
                }
            }
            catch (IndexOutOfRangeException e)
            {
                DebugConsole.Log("IndexOutOfRangeException in IsTargetCell");
                DebugConsole.Log("blockType (" + blockType.GetLength(0) + "," + blockType.GetLength(1) + ")");
                DebugConsole.Log("blockDecorator (" + blockDecorator.GetLength(0) + "," + blockDecorator.GetLength(1) + ")");
                DebugConsole.Log("cellType (" + cellType.GetLength(0) + "," + cellType.GetLength(1) + ")");
                DebugConsole.Log("cellDecorator (" + cellDecorator.GetLength(0) + "," + cellDecorator.GetLength(1) + ")");
                DebugConsole.Log("winConditions (" + winConditions.Length + ")");
                UnityEngine.Debug.LogException(e);
            }


            return false;
        }

        /// <summary>
        /// Spreads a bonus in each of the four directions from the cell itself. It starts at
        /// DAMAGE_CELL_BONUS_START[d] and changes by DAMAGE_CELL_BONUS_DELTA[d] per cell until the
        /// value turns negative or the walk leaves the board, then adds TARGET_DAMAGE_BONUS. The
        /// cell itself gets all four starts, 0.004, plus 0.005.
        /// </summary>
        void AddTargetBonus(int i, int j)
        {
            for (int d = 0; d < 4; ++d)
            {
                int ti = i, tj = j;
                float cost = DAMAGE_CELL_BONUS_START[d];
                while (ti >= 0 && tj >= 0 && ti < NUM_ROWS && tj < NUM_COLS)
                {
                    bonusForDamage[ti, tj] += cost;
                    cost += DAMAGE_CELL_BONUS_DELTA[d];
                    if (cost < 0)
                        break;
                    ti += di[d];
                    tj += dj[d];
                }
            }
            bonusForDamage[i, j] += TARGET_DAMAGE_BONUS;
        }

        /// <summary>
        /// Prepares bonusForDamage for one move. Every target cell spreads its bonus, and
        /// bomb-decorated cells add BOMB_PENALTY. Inside each bear area, every cell still holding
        /// the bear (current ice, an immobile decorator or an unmovable type) gets
        /// BEAR_DAMAGE_BONUS plus a target spread. lastMoveBonus is reset at the end.
        /// </summary>
        void InitBonusComputation()
        {
            if (bonusForDamage == null)
                bonusForDamage = new float[NUM_ROWS, NUM_COLS];

            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    bonusForDamage[i, j] = 0;

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (IsTargetCell(i, j))
                        AddTargetBonus(i, j);
                    if ((blockDecorator[i, j] & BOMB_DECORATOR) != 0)
                        bonusForDamage[i, j] += BOMB_PENALTY;
                }
            }

            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((cellDecorator[i, j] & BEAR_DECORATOR) != 0)
                    {
                        int width  = ((cellDecorator[i,j] >> BEAR_BASE)        & 0xF);
                        int height = ((cellDecorator[i,j] >> (BEAR_BASE + 4))  & 0xF);
                        for (int ti = i; ti > i - height; ti--)
                        {
                            for (int tj = j; tj < j + width; tj++)
                            {
                                if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                                    continue;

                                if ((cellDecorator[ti, tj] & ICE_CURRENT_DECORATOR) != 0 || (blockDecorator[ti, tj] & IMMOBILE_DECORATORS) != 0 || movableType[blockType[ti, tj]] == 0)
                                {
                                    bonusForDamage[ti, tj] += BEAR_DAMAGE_BONUS;
                                    AddTargetBonus(ti, tj);
                                }
                            }
                        }
                    }
                }
            }

            lastMoveBonus = 0;
        }

        /// <summary>
        /// Produces NUM_SHUFFLES clones in which the colored and multicolor blocks on non-hole
        /// cells are redistributed among their own positions, each carrying its decorator. Counters
        /// and all other blocks stay put, and values are read from this state's arrays, not from
        /// the clone's.
        /// </summary>
        internal List<GameState> GenerateShuffles()
        {
            if (!globalInited) Init();
            if (shuffleI == null)
                shuffleI = new int[NUM_COLS * NUM_ROWS];
            if (shuffleJ == null)
                shuffleJ = new int[NUM_COLS * NUM_ROWS];
            if (shuffleIndex == null)
                shuffleIndex = new int[NUM_COLS * NUM_ROWS];

            int nRTBlocks, i, j;
            nRTBlocks = 0;
            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if ((blockType[i, j] >= COLORED_MIN && blockType[i, j] <= COLORED_MAX) || blockType[i, j] == MULTICOLOR_BLOCK)
                    {
                        shuffleI[nRTBlocks] = i;
                        shuffleJ[nRTBlocks] = j;
                        ++nRTBlocks;
                    }
                }
            }
            for (i = 0; i < nRTBlocks; ++i)
                shuffleIndex[i] = i;

            List<GameState> result = new List<GameState>();
            int k;
            Random rand = new Random();
            for (k = 0; k < NUM_SHUFFLES; ++k)
            {
                GameState res = Clone();
                for (i = 1; i < nRTBlocks; ++i)
                {
                    // Next(0, i) yields 0..i-1, so entry i always swaps with an earlier one.
                    // shuffleIndex is not reset between rounds, so each round permutes the
                    // previous round's order.
                    j = rand.Next(0, i);
                    int tmp = shuffleIndex[i];
                    shuffleIndex[i] = shuffleIndex[j];
                    shuffleIndex[j] = tmp;
                }
                int index = 0;
                for (i = 0; i < NUM_ROWS; ++i)
                {
                    for (j = 0; j < NUM_COLS; ++j)
                    {
                        if (cellType[i, j] == HOLE)
                            continue;
                        if ((res.blockType[i, j] >= COLORED_MIN && res.blockType[i, j] <= COLORED_MAX) || res.blockType[i, j] == MULTICOLOR_BLOCK)
                        {
                            res.blockType[i, j] = blockType[shuffleI[shuffleIndex[index]], shuffleJ[shuffleIndex[index]]];
                            res.blockDecorator[i, j] = blockDecorator[shuffleI[shuffleIndex[index]], shuffleJ[shuffleIndex[index]]];
                            ++index;
                        }
                    }
                }
                result.Add(res);
            }
            return result;
        }

        /// <summary>
        /// A swap is a combo when either cell holds a multicolor or bomb block; a move with a
        /// coordinate off the board is not one.
        /// </summary>
        internal bool IsMoveCombo(Move move)
        {
            bool res = false;
            if (move.r1 < 0 || move.r1 >= NUM_ROWS || move.c1 < 0 || move.c1 >= NUM_COLS ||
                move.r2 < 0 || move.r2 >= NUM_ROWS || move.c2 < 0 || move.c2 >= NUM_COLS)
                return false;
            if (blockType[move.r1, move.c1] == MULTICOLOR_BLOCK || blockType[move.r2, move.c2] == MULTICOLOR_BLOCK)
                res = true;
            if (blockType[move.r1, move.c1] == BOMB1_BLOCK || blockType[move.r1, move.c1] == BOMB2_BLOCK || blockType[move.r1, move.c1] == BOMB3_BLOCK || blockType[move.r1, move.c1] == BOMB4_BLOCK)
                res = true;
            if (blockType[move.r2, move.c2] == BOMB1_BLOCK || blockType[move.r2, move.c2] == BOMB2_BLOCK || blockType[move.r2, move.c2] == BOMB3_BLOCK || blockType[move.r2, move.c2] == BOMB4_BLOCK)
                res = true;
            return res;
        }

        internal bool HaveBlock(byte type)
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i, j] == type)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when each progress lies within its [min, max] target, with a 1e-6 tolerance.
        /// </summary>
        public bool IsProgressInsideTargets()
        {
            for (int i = 0; i < winConditions.Length; ++i)
            {
                if (winConditionProgresses[i] < winConditionMinTargteProgress[i] - 1e-6 || winConditionProgresses[i] > winConditionMaxTargteProgress[i] + 1e-6)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// COLOR_DECORATOR holds one bit per allowed color (bit 17 + color - 1). With one allowed
        /// color, the block becomes that color. Otherwise an allowed color other than the current block
        /// type is picked, each with the same chance.
        /// </summary>
        void ProcessVortexes(Random rnd)
        {
            // a is reused per cell as flags of the allowed colors, index 0 for color 1.
            int i,j;
            int[] a = new int[7];
            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if ((blockDecorator[i, j] & COLOR_DECORATOR) == 0)
                        continue;

                    int color;
                    int colorCount = 0;
                    for (color = COLORED_MIN; color <= COLORED_MAX; ++color)
                    {
                        if ((blockDecorator[i, j] & (1 << (color - COLORED_MIN + COLOR_BASE))) != 0)
                        {
                            a[color - COLORED_MIN] = 1;
                            ++colorCount;
                        }
                        else a[color - COLORED_MIN] = 0;
                    }

                    if (colorCount == 1)
                    {
                        for (color = COLORED_MIN; color <= COLORED_MAX; ++color)
                            if (a[color - COLORED_MIN] == 1)
                                blockType[i, j] = (byte) color;
                    }
                    else
                    {
                        // The current color is left out of the pick only when it is an allowed one.
                        int current = blockType[i, j] - COLORED_MIN;
                        // With allowed colors {2, 5, 6} and current color 5, Next(0, 2) gives 0 or
                        // 1, and skipping 5 picks 2 or 6. With current color 3, Next(0, 3) picks
                        // among 2, 5 and 6.
                        int number = rnd.Next(0, current >= 0 && current < a.Length && a[current] == 1 ? colorCount - 1 : colorCount);
                        for (color = COLORED_MIN; color <= COLORED_MAX; ++color)
                        {
                            if (color == blockType[i, j] || a[color - COLORED_MIN] == 0)
                                continue;
                            if (number == 0)
                            {
                                blockType[i, j] = (byte)color;
                                break;
                            }
                            --number;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every tornado. Old wreckage is cleared first. Candidates are colored blocks with
        /// no decorator other than a mark, shuffled the same way as in GenerateShuffles. Each
        /// tornado turns its cell into wreckage, and as many tornadoes are placed on the first
        /// candidates. A current tornado cell cannot be a candidate, and more tornadoes than
        /// candidates throws.
        /// </summary>
        void ProcessTornados(Random rnd)
        {
            int i, j;

            for (i = 0; i < NUM_ROWS; ++i)
                for (j = 0; j < NUM_COLS; ++j)
                    blockDecorator[i, j] &= ~WRECKAGE_AFTER_TORNADO_DECORATOR;

            if (queueI == null)
                queueI = new int[NUM_ROWS * NUM_COLS];
            if (queueJ == null)
                queueJ = new int[NUM_ROWS * NUM_COLS];
            int amount = 0;
            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if (blockType[i, j] >= COLORED_MIN && blockType[i, j] <= COLORED_MAX && (blockDecorator[i, j] & ~MARK_DECORATOR) == 0)
                    {
                        queueI[amount] = i;
                        queueJ[amount] = j;
                        ++amount;
                    }
                }
            }
            for (i = 1; i < amount; ++i)
            {
                j = rnd.Next(0, i);

                int tempT = queueI[i];
                queueI[i] = queueI[j];
                queueI[j] = tempT;

                tempT = queueJ[i];
                queueJ[i] = queueJ[j];
                queueJ[j] = tempT;
            }
            int needOfTornado = 0;
            for (i = 0; i < NUM_ROWS; ++i)
            {
                for (j = 0; j < NUM_COLS; ++j)
                {
                    if ((blockDecorator[i, j] & TORNADO_DECORATOR) != 0)
                    {
                        if (needOfTornado >= amount)
                            throw new Exception("No room to move tornado");
                        blockDecorator[i, j] &= ~TORNADO_DECORATOR;
                        blockDecorator[i, j] |= WRECKAGE_AFTER_TORNADO_DECORATOR;
                        ++needOfTornado;
                    }
                }
            }
            for (i = 0; i < needOfTornado; ++i)
            {
                blockDecorator[queueI[i], queueJ[i]] |= TORNADO_DECORATOR;
            }
        }

        /// <summary>
        /// Spreads plague by one cell. It collects each edge neighbour of a plagued cell once, with
        /// mark used to skip repeats, if the neighbour is non-hole, movable and free of box, chain,
        /// seahorse, tornado and wreckage. One of them is then infected at random, and without
        /// candidates nothing changes.
        /// </summary>
        void ProcessPlague(Random rnd)
        {
            if (queueI == null)
                queueI = new int[NUM_ROWS * NUM_COLS];
            if (queueJ == null)
                queueJ = new int[NUM_ROWS * NUM_COLS];
            if (mark == null)
                mark = new int[NUM_ROWS, NUM_COLS];
            int amount = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    mark[i, j] = 0;
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((blockDecorator[i, j] & PLAGUE_DECORATOR) != 0)
                    {
                        for (int d = 0; d < 4; ++d)
                        {
                            int ti = i + di[d];
                            int tj = j + dj[d];
                            if (ti < 0 || ti >= NUM_ROWS || tj < 0 || tj >= NUM_COLS)
                                continue;
                            if (cellType[ti, tj] == HOLE)
                                continue;
                            if (movableType[blockType[ti, tj]] == 0)
                                continue;
                            if ((blockDecorator[ti, tj] & (BOX_DECORATOR | CHAIN_DECORATOR | SEAHORSE_DECORATOR | TORNADO_DECORATOR | WRECKAGE_AFTER_TORNADO_DECORATOR)) != 0)
                                continue;
                            if (mark[ti, tj] != 0)
                                continue;
                            queueI[amount] = ti;
                            queueJ[amount] = tj;
                            mark[ti, tj] = 1;
                            ++amount;
                        }
                    }
                }
            }
            if (amount == 0)
                return;
            int index = rnd.Next(amount);
            blockDecorator[queueI[index], queueJ[index]] |= PLAGUE_DECORATOR;
        }

        /// <summary>
        /// Lowers bomb timers in row-major order and returns true at the first one that reaches 0;
        /// bombs after it are not lowered in that call.
        /// </summary>
        bool ProcessBombs()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
                for (int j = 0; j < NUM_COLS; ++j)
                    if ((blockDecorator[i, j] & BOMB_DECORATOR) != 0)
                    {
                        --movesToAction[i, j];
                        if (movesToAction[i, j] == 0)
                            return true;
                    }
            return false;
        }

        /// <summary>
        /// One environment turn after a move, returning true when a bomb ran out. Plague does not
        /// spread on a turn whose last Blow removed plague.
        /// </summary>
        internal bool ProcessMovingElements()
        {
            Random rnd = new Random();
            ProcessVortexes(rnd);
            ProcessTornados(rnd);
            if (!lastBlowPlagueDamaged)
                ProcessPlague(rnd);
            return ProcessBombs();
        }

        /// <summary>
        /// Checks whether current matches previous as far as the non-random changes go. Any tornado
        /// in current passes at once. Otherwise block types are ignored on vortex cells, all other
        /// per-cell data must match, and progress is compared after capping at 1, so 1.2 and 1.0
        /// both become 1 and pass.
        /// </summary>
        internal static bool VerifyStateModifications(GameState currentState, GameState previousState)
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if ((currentState.blockDecorator[i, j] & TORNADO_DECORATOR) != 0)
                        return true;
                }
            }
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    bool ignoreBlockType = true;
                    if ((currentState.blockDecorator[i, j] & COLOR_DECORATOR) != 0)
                        ignoreBlockType = false;
                    if (ignoreBlockType && currentState.blockType[i, j] != previousState.blockType[i, j])
                        return false;

                    if (currentState.blockDecorator[i, j] != previousState.blockDecorator[i, j] ||
                        (currentState.cellDecorator[i, j] & (MEANINGFUL_CELL_DECORATOR)) !=
                        (previousState.cellDecorator[i, j] & (MEANINGFUL_CELL_DECORATOR))
                        || currentState.movesToAction[i, j] != previousState.movesToAction[i, j])
                        return false;
                }
            }
            if (currentState.winConditionProgresses.Length != previousState.winConditionProgresses.Length)
                return false;

            for (int i = 0; i < currentState.winConditionProgresses.Length; ++i)
            {
                // capping is required for correction estimate checking or every level pass as now it is possible to finish a level even when player close last objective
                // also we must cap only positive overflows, (cut negatives as GetConditionEstimate can result negative value)
                // ex3 v195: progress without cap current=0.5999999 previous=0.7999999 failed check, but it's lvl pass in real.
                float current = Math.Min(currentState.winConditionProgresses[i], 1f);
                // Only values above 1 are capped; values below 0 are compared as they are.
                float previous = Math.Min(previousState.winConditionProgresses[i], 1f);
                if (Math.Abs(current - previous) > 1e-4)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Default reference-based hash from object.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// True if any cell is a target for some win condition, as IsTargetCell decides.
        /// </summary>
        public bool HaveTargets()
        {
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (IsTargetCell(i, j))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns a box decorator left on an empty cell into the box block of its level (BOX1_BLOCK
        /// for level 1), and clears the decorator.
        /// </summary>
        internal void Fix()
        {
            // Only non-hole cells that hold no block are changed.
            for (int i = 0; i < NUM_ROWS; ++i)
            {
                for (int j = 0; j < NUM_COLS; ++j)
                {
                    if (cellType[i, j] == HOLE || this.blockType[i, j] != NO_BLOCK)
                        continue;
                    if ((this.blockDecorator[i, j] & BOX_DECORATOR) != 0)
                    {
                        // Level 3 gives 3 - 1 + 82 = 84, which is BOX3_BLOCK.
                        this.blockType[i, j] = (byte) (((this.blockDecorator[i, j] & BOX_DECORATOR) >> BOX_BASE) - 1 + BOX1_BLOCK);
                        this.blockDecorator[i, j] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// True when every non-hole cell that is empty in b is also empty in this state.
        /// </summary>
        public bool EmptyCellsGreater(GameState b)
        {
            for (int i = 0; i < NUM_ROWS; i++)
            {
                for (int j = 0; j < NUM_COLS; j++)
                {
                    if (cellType[i, j] == HOLE)
                        continue;
                    if (b.blockType[i, j] == NO_BLOCK && this.blockType[i, j] != NO_BLOCK)
                        return false;
                }
            }
            return true;
        }

    }
}
