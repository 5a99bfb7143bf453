/*
 * Picks the next board state for a block grid, either by sampling random refills of empty cells or
 * by an alpha-beta search over player swaps and refills. It also supplies the per-cell refill
 * generators and a record of what was generated. In search, player-move nodes take the highest
 * score (GetGreatestDelta) and refill nodes take the lowest (GetLeastDelta), recursing through the
 * private GetTheBestGameState until a depth limit, a final board or the time budget stops them.
 * Refills come from SimpleGenerator objects, which draw block types by weight under per-type caps.
 * Loading either constant set writes static GameState fields, so every GameState shares the
 * weights of whichever mode ran last.
 */
using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    /// <summary>
    /// A swap of the block at (r1,c1) with the block at (r2,c2); the parameterless constructor
    /// gives a swap of cell (0,0) with itself.
    /// </summary>
    public class Move
    {
        public int r1;
        public int c1;
        public int r2;
        public int c2;

        public Move()
        {
            r1 = c1 = r2 = c2 = 0;
        }

        public Move(int r1, int c1, int r2, int c2)
        {
            this.r1 = r1;
            this.c1 = c1;
            this.r2 = r2;
            this.c2 = c2;
        }

        public override string ToString()
        {
            // Each number is printed after a letter, so Move(1,2,3,4) prints "(r1, c2) <-> (r3,
            // c4)".
            return string.Format("(r{0}, c{1}) <-> (r{2}, c{3})", r1,c1,r2,c2);
        }

    }

    /// <summary>
    /// Holds the search settings, the time origin and the generators for one board, and reuses them
    /// on every call to the public GetTheBestGameState; each call reloads the mode constants first.
    /// </summary>
    internal class NextStateChooser
    {
        /// <summary>
        /// These initial values last only until LoadBotConstants or LoadAdaptivityConstants runs,
        /// and both entry branches call one of them before searching.
        /// </summary>
        private int NUM_STATES_PER_STEP = 3;
        private int NUM_MOVES_PER_STEP = 3;
        /// <summary>
        /// Has no initializer, so it is 0 until a Load method sets it; a node becomes a leaf once
        /// moveDepth exceeds it.
        /// </summary>
        private int MAX_MOVE_DEPTH;

        private int MAX_COLLAPSE_DEPTH = 3;

        private int GENERATE_STATES = 50;
        private int GENERATE_FIRST_LAYER_STATES = 1000;

        /// <summary>
        /// Milliseconds measured from start with Environment.TickCount; checked at every search
        /// node and after every sampled state.
        /// </summary>
        private int MAX_EXECUTION_TIME = 400;

        private float COLLAPSE_PENALTY = 0.04f;
        /// <summary>
        /// Public and reset by neither Load method; only the simple-mode scoring adds it, once per
        /// collapse check that succeeds.
        /// </summary>
        public float ADDITIONAL_COLLAPSE_PENALTY;
        private float NO_TARGETS_PENALTY = 0.5f;
        private float NO_MOVES_PENALTY = .5f;
        /// <summary>
        /// Subtracted from progressMultiplier on each state cloned after a player move: 0.2 in bot
        /// mode, 0 in adaptivity mode.
        /// </summary>
        private float PROGRESS_MULTIPLIER_DECAY;

        /// <summary>
        /// Set on every public call; when true, the root passes the shuffle flag, adds
        /// lastMoveBonus and fills the moves list.
        /// </summary>
        private bool isBotMode = false;
        private bool simpleMode = false;

        /// <summary>
        /// Tick count at the start of the current public call; every recursive node compares
        /// against it, so the whole search shares one budget.
        /// </summary>
        private int start;

        private SimpleGenerator[,] generatorCells;
        private GameStateGenerator stateGenerator;
        /// <summary>
        /// Rebuilt only at the root of a bot-mode search; holds each root candidate with its
        /// searched value, in the order they were visited.
        /// </summary>
        public List<StateWithValue> moves;

        /// <summary>
        /// Used only by the simple-mode loop; the constructor picks V1 or V2 once.
        /// </summary>
        private Func<GameState, float> distributionPenaltyFunction;

        /// <summary>
        /// Writes two static GameState flags, so a new chooser changes behaviour for every
        /// GameState. V2 is picked only when the controller is non-null and its model enables the
        /// fix.
        /// </summary>
        public NextStateChooser(SimpleGenerator[,] gens, AdaptivityVersionController adaptivityVersionController,
            bool simpleMode = false, bool useTORVORIOBonuses = false, bool disableFlyThroughHoles = false)
        {
            // Reset only here, so the count grows across successive calls.
            totalStatesConsidered = 0;
            generatorCells = gens;
            this.simpleMode = simpleMode;
            stateGenerator = new GameStateGenerator(gens);
            GameState.USE_TORVORIO_BONUSES = useTORVORIOBonuses;
            GameState.DISABLE_HOLE_FLYTHROUGH = disableFlyThroughHoles;
            
            if (adaptivityVersionController != null && adaptivityVersionController.adaptivityVersionModel.useDestributionPenaltyFix)
            {
                distributionPenaltyFunction = ComputeDistributionPenalty_V2;
            }
            else
            {
                distributionPenaltyFunction = ComputeDistributionPenalty_V1;
            }
        }

        public int totalStatesConsidered { get; private set; }

        /// <summary>
        /// Returns the search score and the chosen state; queues is set only in simple mode and
        /// firstMove only in search mode, after a player-move root.
        /// </summary>
        public float GetTheBestGameState(GameState currentGameState, out GameState firstGameState, out Move firstMove, out GenerationQueues queues,
            bool forcePlayer = false)
        {
            queues = null;
            // Samples refills with history and keeps the lowest penalized estimate; no moves are
            // searched.
            if (simpleMode) // for adaptivity checks
            {
                LoadAdaptivityConstants();
                start = Environment.TickCount;
                isBotMode = false;
                // Every sampled state may be skipped, leaving this value, a null firstGameState
                // and null queues; firstMove is always null in this mode.
                float bestDelta = 2000000000f;
                firstGameState = null;
                firstMove = null;
                // Generates batches of GENERATE_FIRST_LAYER_STATES (100 after loading) until the
                // budget runs out. The budget is checked after each state, so a batch can be cut
                // short.
                do
                {
                    List<KeyValuePair<GameState, GenerationQueues>> nextStates = GenerateRandomGameStatesWithHistory(currentGameState, GENERATE_FIRST_LAYER_STATES);
                    foreach (KeyValuePair<GameState, GenerationQueues> state in nextStates)
                    {
                        totalStatesConsidered++;
                        float penalty = 0;
                        // Checked before and after Blow; each success adds COLLAPSE_PENALTY +
                        // ADDITIONAL_COLLAPSE_PENALTY. With 0.01 and an extra penalty of 0, a
                        // state that can collapse both times gains 0.02.
                        if (state.Key.CanCollapseOrGenerate())
                        {
                            penalty += COLLAPSE_PENALTY + ADDITIONAL_COLLAPSE_PENALTY;
                        }

                        // Blow changes the sampled state itself, so the returned firstGameState is
                        // the state after Blow.
                        state.Key.Blow();

                        if (state.Key.CanCollapseOrGenerate())
                        {
                            penalty += COLLAPSE_PENALTY + ADDITIONAL_COLLAPSE_PENALTY;
                        }


                        // Compared with the == operator, after Blow.
                        if (state.Key == currentGameState)
                        {
                            continue;
                        }

                        // Refills that leave more empty cells than the current board are dropped.
                        if (state.Key.EmptyCellsGreater(currentGameState))
                        {
                            continue;
                        }

                        if (!state.Key.HaveTargets())
                        {
                            penalty += NO_TARGETS_PENALTY;
                        }

                        if (!state.Key.HaveMoves())
                        {
                            penalty += NO_MOVES_PENALTY;
                        }

                        if (distributionPenaltyFunction != null)
                        {
                            penalty += distributionPenaltyFunction(state.Key);
                        }
                        
                        // In this mode a lower total is better, so penalties push a state away
                        // from being chosen.
                        float currEstimate = state.Key.GetTotalEstimate() + penalty;
                        if ( currEstimate < bestDelta)
                        {
                            bestDelta = currEstimate;
                            firstGameState = state.Key;
                            queues = state.Value;
                        }

                        if (Environment.TickCount - start > MAX_EXECUTION_TIME)
                        {
                            break;
                        }
                    }

                    if (Environment.TickCount - start > MAX_EXECUTION_TIME)
                    {
                        break;
                    }
                } while (true);
                return bestDelta;
            }
            else
            {
                // A ±100 window, matching the -100 start in GetGreatestDelta and the over-100
                // check in GetLeastDelta.
                float alpha = -100;
                float beta = 100;
                start = Environment.TickCount;
                // A board that still has collapses or refills pending uses the adaptivity
                // constants unless forcePlayer is set; otherwise the bot constants are used.
                if (currentGameState.CanCollapseOrGenerate() && !forcePlayer)
                {
                    LoadAdaptivityConstants();
                    isBotMode = false;
                }
                else
                {
                    LoadBotConstants();
                    isBotMode = true;
                }
                // Starts the recursion at collapse depth 0 and move depth 0; forcePlayer reaches
                // only this root call.
                return GetTheBestGameState(currentGameState, out firstGameState, out firstMove, alpha, beta, 0, 0,  forcePlayer);
            }
        }

        /// <summary>
        /// Compares the share of each block category on the board with the average share the
        /// generators expect, and returns 0.1 times the square of the largest gap.
        /// </summary>
        private float ComputeDistributionPenalty_V1(GameState state)
        {
            float[] expectated = new float[9];
            float[] habbened = new float[9];

            for (int i = 0; i < 9; ++i)
            {
                expectated[i] = 0;
                habbened[i] = 0;
            }

            int num_active_cells = 0;
            for (int i = 0; i < GameState.NUM_ROWS; ++i)
            {
                for (int j = 0; j < GameState.NUM_COLS; ++j)
                {
                    if (generatorCells[i, j] == null) continue;
                    SimpleGenerator gen = generatorCells[i, j];
                    ++num_active_cells;
                    for (int k = 0; k < gen.possibleBlockTypes.Length; ++k)
                    {
                        // Categories: block types 1–7 go to slots 0–6, type 77 to slot 7 and type
                        // 52 to slot 8.
                        if (gen.possibleBlockTypes[k] >= 1 && gen.possibleBlockTypes[k] <= 7)
                        {
                            expectated[gen.possibleBlockTypes[k] - 1] += gen.blockTypeProbability[k];
                        }
                        if (gen.possibleBlockTypes[k] == 52) // BLOCK_TYPE_DONUT
                        {
                            expectated[8] += gen.blockTypeProbability[k];
                        }
                        if (gen.possibleBlockTypes[k] == 77) // GRAIN
                        {
                            expectated[7] += gen.blockTypeProbability[k];
                        }
                    }
                }
            }

            for (int i = 0; i < 9; ++i)
            {
                // Divides by the number of generator cells, so each slot holds the mean
                // per-generator weight of that category.
                expectated[i] /= num_active_cells;
            }

            // Only blocks of the nine categories count; a board with none of them gives penalty 0.
            int num_good_blocks = 0;
            for (int i = 0; i < GameState.NUM_ROWS; ++i)
            {
                for (int j = 0; j < GameState.NUM_COLS; ++j)
                {
                    int type = state.blockType[i, j];
                    if (type >= 1 && type <= 7)
                    {
                        habbened[type - 1]++;
                        ++num_good_blocks;
                    }
                    else if (type == 52)
                    {
                        habbened[8]++;
                        ++num_good_blocks;
                    }
                    else if (type == 77)
                    {
                        habbened[7]++;
                        ++num_good_blocks;
                    }
                }
            }
            if (num_good_blocks == 0) return 0;
            for (int i = 0; i < 9; ++i)
            {
                habbened[i] /= num_good_blocks;
            }
            float max_diff = 0;
            for (int i = 0; i < 9; ++i)
            {
                float diff = habbened[i] - expectated[i];
                if (diff < 0) diff = -diff;
                if (diff > max_diff) max_diff = diff;
            }
            // Example: an expected share of 0.25 and an actual share of 0.40 give a gap of 0.15
            // and a penalty of 0.0225 × 0.1 = 0.00225.
            return max_diff * max_diff * 0.1f;
        }

        /// <summary>
        /// Like V1, but it reads weights by block type, counts only categories some generator can
        /// produce, and sums the squared gaps with no 0.1 scale.
        /// </summary>
        private float ComputeDistributionPenalty_V2(GameState state)
        {
            float[] expectated = new float[9];
            float[] habbened = new float[9];

            for (int i = 0; i < 9; ++i)
            {
                expectated[i] = 0;
                habbened[i] = 0;
            }

            int num_active_cells = 0;
            for (int i = 0; i < GameState.NUM_ROWS; ++i)
            {
                for (int j = 0; j < GameState.NUM_COLS; ++j)
                {
                    if (generatorCells[i, j] == null) continue;
                    SimpleGenerator gen = generatorCells[i, j];
                    ++num_active_cells;
                    for (int k = 0; k < gen.possibleBlockTypes.Length; ++k)
                    {
                        if (gen.possibleBlockTypes[k] >= 1 && gen.possibleBlockTypes[k] <= 7)
                        {
                            // Indexes blockTypeProbability by the block type value, which is how
                            // SimpleGenerator fills that array, using the weights as passed in
                            // before normalization.
                            expectated[gen.possibleBlockTypes[k] - 1] += gen.blockTypeProbability[gen.possibleBlockTypes[k]];
                        }
                        if (gen.possibleBlockTypes[k] == 52) // BLOCK_TYPE_DONUT
                        {
                            expectated[8] += gen.blockTypeProbability[gen.possibleBlockTypes[k]];
                        }
                        if (gen.possibleBlockTypes[k] == 77) // GRAIN
                        {
                            expectated[7] += gen.blockTypeProbability[gen.possibleBlockTypes[k]];
                        }
                    }
                }
            }

            for (int i = 0; i < 9; ++i)
            {
                expectated[i] /= num_active_cells;
            }

            int num_good_blocks = 0;
            for (int i = 0; i < GameState.NUM_ROWS; ++i)
            {
                for (int j = 0; j < GameState.NUM_COLS; ++j)
                {
                    int type = state.blockType[i, j];
                    // Blocks of a category with zero expectation are left out of both the counts
                    // and the total.
                    if (type >= 1 && type <= 7 && expectated[type - 1] > 0)
                    {
                        habbened[type - 1]++;
                        ++num_good_blocks;
                    }
                    else if (type == 52 && expectated[8] > 0)
                    {
                        habbened[8]++;
                        ++num_good_blocks;
                    }
                    else if (type == 77 && expectated[7] > 0)
                    {
                        habbened[7]++;
                        ++num_good_blocks;
                    }
                }
            }
            if (num_good_blocks == 0) return 0;
            for (int i = 0; i < 9; ++i)
            {
                habbened[i] /= num_good_blocks;
            }
            float result = 0;
            for (int i = 0; i < 9; ++i)
            {
                // Example: expected shares of 0.5 and 0.5 with actual shares of 0.7 and 0.3 give
                // 0.04 + 0.04 = 0.08.
                if (expectated[i] == 0) continue;
                float diff = habbened[i] - expectated[i];
                result += diff * diff;
            }

            return result;
        }

        /// <summary>
        /// Bot settings: up to two player-move levels and one refill level below the root, 10
        /// refills at the first layer, and no collapse penalty. The GameState statics set here stay
        /// set for all states until the next load.
        /// </summary>
        private void LoadBotConstants()
        {
            NUM_STATES_PER_STEP = 4;
            NUM_MOVES_PER_STEP = 5;
            MAX_MOVE_DEPTH = 2;

            MAX_COLLAPSE_DEPTH = 1;

            GENERATE_STATES = 50;
            GENERATE_FIRST_LAYER_STATES = 10;

            MAX_EXECUTION_TIME = 400;

            COLLAPSE_PENALTY = 0;
            PROGRESS_MULTIPLIER_DECAY = .2f;

            GameState.WAVE_ADD = 0.01f;
            GameState.MULTICOLOR_ADD = 0.03f;
            GameState.DUCK_SUM_BASE = 0.1f;
            GameState.DUCK_SUM_DENOMINATOR = 10f;
            GameState.MARK_CONDITION_NO_MATCH = .01f;
            GameState.MARK_CONDITION_POSSIBLE_MATCH = .08f;
            GameState.COLOR_CONDITION_NO_MATCH = .01f;
            GameState.COLOR_CONDITION_POSSIBLE_MATCH = .08f;
            GameState.ICE_CONDITION_MATCH = .08f;
            GameState.ICE_CONDITION_BOSS = -0.3f;
            GameState.ICE_CONDITION_UNMOVABLE = -0.4f;
            GameState.PLAGUE_PENALTY = .01f;
            GameState.BOX_PENALTY = .009f;
            GameState.BOMB_PENALTY = .05f;
        }

        /// <summary>
        /// With both depth limits at 0, every child node is a leaf, so the search looks one layer
        /// deep. DUCK_SUM_BASE is not set here and keeps its previous value.
        /// </summary>
        private void LoadAdaptivityConstants()
        {
            NUM_STATES_PER_STEP = 3;
            NUM_MOVES_PER_STEP = 3;
            MAX_MOVE_DEPTH = 0;

            MAX_COLLAPSE_DEPTH = 0;

            GENERATE_STATES = 25;
            GENERATE_FIRST_LAYER_STATES = 100;

            MAX_EXECUTION_TIME = 100;

            COLLAPSE_PENALTY = 0.01f;
            PROGRESS_MULTIPLIER_DECAY = .0f;

            GameState.WAVE_ADD = 0.004f;
            GameState.MULTICOLOR_ADD = 0.01f;
            GameState.DUCK_SUM_DENOMINATOR = 100f;
            GameState.MARK_CONDITION_NO_MATCH = .1f;
            GameState.MARK_CONDITION_POSSIBLE_MATCH = .8f;
            GameState.COLOR_CONDITION_NO_MATCH = .1f;
            GameState.COLOR_CONDITION_POSSIBLE_MATCH = .8f;
            GameState.ICE_CONDITION_MATCH = .8f;
            GameState.ICE_CONDITION_BOSS = -0.3f;
            GameState.ICE_CONDITION_UNMOVABLE = -0.4f;
            GameState.PLAGUE_PENALTY = 0f;
            GameState.BOX_PENALTY = 0f;
            GameState.BOMB_PENALTY = 0f;
        }

        /// <summary>
        /// One search node. Player-turn boards maximize over moves, or over shuffles when there are
        /// no moves. Boards with collapses or refills pending minimize over random refills.
        /// </summary>
        private float GetTheBestGameState(GameState currentGameState, out GameState firstGameState, out Move firstMove, 
            float alpha, float beta, int collapseDepth = 0, int moveDepth = 0, bool forcePlayer = false)
        {
            totalStatesConsidered++;
            float result = currentGameState.GetTotalEstimate();
            // Once the budget is spent, every node after that point returns its own estimate,
            // which unwinds the search quickly.
            bool shouldTerminateCounting = Environment.TickCount - start > MAX_EXECUTION_TIME;
            // A final board ends the search only below the root, so a final board passed in still
            // gets searched.
            if (collapseDepth > MAX_COLLAPSE_DEPTH || moveDepth > MAX_MOVE_DEPTH || 
                (currentGameState.IsFinal() && moveDepth + collapseDepth > 0) || shouldTerminateCounting)
            {
                firstGameState = currentGameState;
                firstMove = null;
                return result;
            }

            // forcePlayer treats the board as the player's turn even when refills are pending;
            // recursive calls always pass false.
            if (!currentGameState.CanCollapseOrGenerate() || forcePlayer)
            {
                // The shuffle flag is set only at the root in bot mode.
                bool shuffle = isBotMode && moveDepth == 0;
                List<GameState> possibleGameStates = currentGameState.GeneratePlayerMoves(shuffle);
                // With no legal moves, the shuffled boards are blown and searched as if they were
                // moves, and firstMove stays null.
                if (possibleGameStates.Count == 0)
                {
                    possibleGameStates = currentGameState.GenerateShuffles();
                    foreach (var state in possibleGameStates)
                    {
                        state.Blow();
                    }
                    firstMove = null;
                    return GetGreatestDelta(possibleGameStates, out firstGameState, alpha, beta, moveDepth, collapseDepth);
                }
                else
                {
                    firstGameState = null;
                    float result2 = GetGreatestDelta(possibleGameStates, out firstGameState, alpha, beta, moveDepth, collapseDepth);
                    if (firstGameState != null)
                    {
                        // The move is read back from the chosen state, so it describes the swap
                        // that produced it.
                        firstMove = firstGameState.GetLastMove();
                    }
                    else
                    {
                        firstMove = null;
                    }
                    return result2;
                }
            }
            else
            {
                // The root samples GENERATE_FIRST_LAYER_STATES refills; deeper refill nodes sample
                // GENERATE_STATES.
                int numStates = (moveDepth + collapseDepth == 0) ? GENERATE_FIRST_LAYER_STATES : GENERATE_STATES;
                List<GameState> possibleGameStates = GenerateRandomGameStates(currentGameState, numStates);
                firstMove = null;
                return GetLeastDelta(possibleGameStates, currentGameState, out firstGameState, alpha, beta, collapseDepth, moveDepth) + COLLAPSE_PENALTY * collapseDepth;
            }
        }

        /// <summary>
        /// Max node: each candidate is collapsed on a clone and searched one move level deeper.
        /// firstGameState is the uncollapsed candidate with the best value.
        /// </summary>
        private float GetGreatestDelta(List<GameState> possibleGameStates, out GameState firstGameState,
            float alpha, float beta, int moveDepth, int collapseDepth)
        {
            if (isBotMode && moveDepth + collapseDepth == 0)
            {
                moves = new List<StateWithValue>();
            }

            firstGameState = null;
            float bestDelta = -100;

            // The loop walks from the end of this order, and below the root it keeps only the last
            // NUM_MOVES_PER_STEP entries.
            possibleGameStates.Sort(GameState.CompareByEstimate);

            for (int i = possibleGameStates.Count - 1; i >= 0; --i)
            {
                // Example: with 10 states and NUM_MOVES_PER_STEP of 5, deeper levels visit indices
                // 9 down to 5; the root visits all of them.
                if (moveDepth + collapseDepth > 0 && i < possibleGameStates.Count - NUM_MOVES_PER_STEP) break;

                GameState state = possibleGameStates[i];
                GameState new_state = state.Clone();
                new_state.Collapse();
                new_state.progressMultiplier -= PROGRESS_MULTIPLIER_DECAY;

                GameState genState;
                Move m;
                // Collapse depth restarts at 0 after each player move, so MAX_COLLAPSE_DEPTH
                // limits the refill levels between two moves.
                float delta = GetTheBestGameState(new_state, out genState, out m, alpha, beta, 0, moveDepth + 1);

                if (isBotMode && moveDepth == 0)
                {
                    // The bonus is added after the search, so it ranks root candidates but is not
                    // passed down the tree.
                    delta += state.lastMoveBonus;
                   
                }

                if (isBotMode && moveDepth + collapseDepth == 0)
                {
                    var value = new StateWithValue();
                    value.s = state;
                    value.value = delta;
                    moves.Add(value);
                }


                if (delta > bestDelta)
                {
                    firstGameState = state;
                    bestDelta = delta;
                }
                // alpha is a local copy, so a raise here narrows only this node's remaining
                // siblings.
                if (delta > alpha)
                {
                    alpha = delta;
                }
                if (beta <= alpha)
                {
                    break;
                }
            }
            return bestDelta;
        }

        /// <summary>
        /// Min node: each refill is blown and collapsed on a clone and searched one collapse level
        /// deeper. The lowest value wins, and firstGameState is the unprocessed refill.
        /// </summary>
        private float GetLeastDelta(List<GameState> possibleGameStates, GameState currentState, out GameState firstGameState,
            float alpha, float beta, int collapseDepth, int moveDepth)
        {
            firstGameState = null;
            float bestDelta = float.MaxValue;
            int count = 0;
            foreach (GameState state in possibleGameStates)
            {
                GameState new_state = state.Clone();
                new_state.Blow();
                new_state.Collapse(); 
                // Refills that end up equal to the current board are skipped and do not count
                // toward NUM_STATES_PER_STEP.
                if (new_state == currentState) continue;

                GameState genState;
                Move m;
                float delta = GetTheBestGameState(new_state, out genState, out m, alpha, beta, collapseDepth + 1, moveDepth);
                if (delta < bestDelta)
                {
                    firstGameState = state;
                    bestDelta = delta;

                }
                if (delta < beta)
                {
                    beta = delta;
                }
                if (beta <= alpha)
                {
                    break;
                }
                ++count;
                if (moveDepth + collapseDepth == 0)
                {
                    // The root keeps going while the elapsed time plus an average per state stays
                    // in budget. Example: 330 ms after 3 states gives 330 + 330/4 = 412.5 > 400,
                    // so it stops.
                    if (count >= NUM_STATES_PER_STEP &&
                        (Environment.TickCount - start) + (Environment.TickCount - start) / (count + 1f) > MAX_EXECUTION_TIME)
                    {
                        break;
                    }
                }
                else if (count >= NUM_STATES_PER_STEP)
                {
                    break;
                }
            }
            // No refill was evaluated, so the last entry of the list is returned with its own
            // estimate.
            if (firstGameState == null) //shuffle
            {
                firstGameState = possibleGameStates[possibleGameStates.Count - 1];
                return firstGameState.GetTotalEstimate();
            }

            // A value above the +100 bound is replaced by the current board's estimate.
            if (bestDelta > 100f) //shuffle
            {
                return currentState.GetTotalEstimate();
            }

            return bestDelta;
        }

        /// <summary>
        /// Each entry pairs a generated state with the queues recording what was generated for it.
        /// Unlike GenerateRandomGameStates, the list is left unsorted.
        /// </summary>
        public List<KeyValuePair<GameState, GenerationQueues>> GenerateRandomGameStatesWithHistory(GameState startGameState, int amount)
        {
            var result = new List<KeyValuePair<GameState, GenerationQueues>>();
            for (int i = 0; i < amount; ++i)
            {
                GameState newGameState;
                GenerationQueues queues;
                stateGenerator.GenerateGameState(startGameState, out newGameState, out queues);
                result.Add(new KeyValuePair<GameState, GenerationQueues>(newGameState, queues));
            }

            return result;
        }

        /// <summary>
        /// Each sample is a clone of the start board. Every generator fills the empty playable
        /// cells from its own row toward row 0, stopping at the next generator in that column.
        /// </summary>
        public List<GameState> GenerateRandomGameStates(GameState startGameState, int amount)
        {
            var result = new List<GameState>();
            for (int i = 0; i < amount; ++i)
            {
                GameState newGameState = startGameState.Clone();
                for (int row = 0; row < GameState.NUM_ROWS; ++row)
                {
                    for (int column = 0; column < GameState.NUM_COLS; ++column)
                    {
                        if (generatorCells[row, column] == null) continue;
                        byte forbidden = 0;
                        for (int r = row; r >= 0; --r)
                        {
                            // Cells whose static cellType is 0 are passed over and never filled.
                            if (GameState.cellType[r, column] == 0) continue;
                            if (newGameState.blockType[r, column] == 0)  //generating new block only if it's empty
                            {
                                // The cap check counts blocks on the board being filled, so blocks
                                // placed earlier in this pass count too. forbidden makes the
                                // generator avoid repeating the block it just placed in this
                                // column.
                                generatorCells[row, column].GenerateBlock(newGameState.blockType, out newGameState.blockType[r, column], out newGameState.blockDecorator[r, column], forbidden);
                                forbidden = newGameState.blockType[r, column];
                            }
                            // The generator's own cell never stops the walk; the next generator
                            // cell above is processed after it is filled.
                            if (r != row && generatorCells[r, column] != null) break;
                        }
                    }
                }
                result.Add(newGameState);
            }

            // Sorted so that GetGreatestDelta and the empty-result fallback in GetLeastDelta can
            // rely on the end of the list.
            result.Sort(GameState.CompareByEstimate);
            
            return result;
        }
    }

    /// <summary>
    /// Records generated blocks per cell as linked lists inside one fixed pool of items.
    /// </summary>
    public class GenerationQueues
    {
        /// <summary>
        /// Pool size shared by all cells; each Add takes one slot and none are freed, so an
        /// instance holds at most 108 additions.
        /// </summary>
        private const int MAX_GENERATE = 108;
        
        private struct GenerationQueueItem
        {
            public int next;
            public int block;
            public int decorator;
        };

        private GenerationQueueItem[] items;
        /// <summary>
        /// Index of the newest item for each cell, or -1 when the cell has none.
        /// </summary>
        private int[,] first;

        private int lastItem;
        public GenerationQueues()
        {
            first = new int[GameState.NUM_ROWS, GameState.NUM_COLS];
            for (int r = 0; r < GameState.NUM_ROWS; r++)
            {
                for (int c = 0; c < GameState.NUM_COLS; c++)
                {
                    first[r, c] = -1;
                }
            }

            items = new  GenerationQueueItem[MAX_GENERATE];
            lastItem = 0;
        }

        /// <summary>
        /// Pushes onto the head of the cell's list, so the list runs newest first.
        /// </summary>
        public void Add(int row, int column, int block, int decorator)
        {
            items[lastItem].next = first[row,column];
            items[lastItem].block = block;
            items[lastItem].decorator = decorator;
            first[row, column] = lastItem;
            lastItem++;
        }

        private int GetAmount(int row, int column)
        {
            int result = 0;
            int curr = first[row, column];
            while (curr != -1)
            {
                result++;
                curr = items[curr].next;
            }

            return result;
        }

        /// <summary>
        /// Walks newest first and fills from the back, so the result follows Add order. Example:
        /// adding A, B, C gives [A, B, C].
        /// </summary>
        public int[] GetGeneratedBlocks(int row, int column)
        {
            var result = new int[GetAmount(row, column)];
            int index = 0;
            int curr = first[row, column];
            while (curr != -1)
            {
                index++;
                result[result.Length - index] = items[curr].block;
                curr = items[curr].next;
            }
            
            return result;
        }

        public int[] GetGeneratedDecorators(int row, int column)
        {
            var result = new int[GetAmount(row, column)];
            int index = 0;
            int curr = first[row, column];
            while (curr != -1)
            {
                index++;
                result[result.Length - index] = items[curr].decorator;
                curr = items[curr].next;
            }

            return result;
        }
    }

    /// <summary>
    /// Draws a block type and decorator for one generator cell. Types are chosen by normalized
    /// weight, subject to a per-type cap on the board and one type to avoid.
    /// </summary>
    public class SimpleGenerator
    {
        private const int MAX_BLOCK_TYPE = 120;
        private const int MAX_ATTEMPTS = 10;
        /// <summary>
        /// Indexed by block type value, from 0 to 119, and holds the weights as passed in.
        /// </summary>
        public float[] blockTypeProbability;
        public byte[] possibleBlockTypes;
        /// <summary>
        /// Holds the caller's probability array itself. The constructor normalizes it in place, and
        /// GenerateBlock zeroes a type's entry for good once that type reaches its cap.
        /// </summary>
        float[] possibleProbabilities;
        /// <summary>
        /// Parallel to possibleBlockTypes; -1 means no cap.
        /// </summary>
        int[] maxOnGrid;

        private int[] possibleDecorators;
        private float[] possibleDecoratorProbabilities;
        System.Random rnd;

        public SimpleGenerator(byte[] blockTypes, float[] blockProbabilities, int[] decoratorTypes, float[] decoratorProbabilities, 
            int[] maxOnGrid, System.Random r)
        {
            blockTypeProbability = new float[MAX_BLOCK_TYPE];
            for (int i = 0; i < blockTypeProbability.Length; ++i)
            {
                blockTypeProbability[i] = 0;
            }

            for (int i = 0; i < blockTypes.Length; ++i)
            {
                blockTypeProbability[blockTypes[i]] = blockProbabilities[i];
            }


            possibleBlockTypes = blockTypes;
            possibleProbabilities = blockProbabilities;
            possibleDecorators = decoratorTypes;
            possibleDecoratorProbabilities = decoratorProbabilities;
            this.maxOnGrid = maxOnGrid;

            // Example: weights [2, 1, 1] become [0.5, 0.25, 0.25].
            float sumup = 0;
            for (int i = 0; i < possibleProbabilities.Length; ++i)
            {
                sumup += possibleProbabilities[i];
            }

            for (int i = 0; i < possibleProbabilities.Length; ++i)
            {
                possibleProbabilities[i] /= sumup;
            }

            rnd = r;
        }

        /// <summary>
        /// Returns -1 both for a type with no cap and for a type this generator cannot produce.
        /// </summary>
        public int GetMaxOfType(int type)
        {
            for (int i = 0; i < possibleBlockTypes.Length; ++i)
            {
                if (possibleBlockTypes[i] == type)
                {
                    return maxOnGrid[i];
                }
            }
            return -1;
        }
        /// <summary>
        /// Repeats draws until the type differs from forbiddenType and is under its cap. Reaching a
        /// cap removes that type from this generator for all later calls.
        /// </summary>
        public void GenerateBlock(byte[,] gridBlockType, out byte blockType, out int blockDecorator, byte forbiddenType)
        {
            int attempts = 0;
            do
            {
                float p = (float)rnd.NextDouble();
                int result;
                int amount = -1;
                // Defaults to the last type, so a draw left over by rounding still yields a block.
                blockType = possibleBlockTypes[possibleBlockTypes.Length - 1];
                amount = maxOnGrid[maxOnGrid.Length - 1];
                int generatedTypeId = possibleProbabilities.Length - 1;
                for (result = 0; result < possibleProbabilities.Length; result++)
                {
                    // Types whose weight is about zero, including capped types, are never picked.
                    if (possibleProbabilities[result] < 0.000001) continue;
                    // Roulette selection. Example: with [0.5, 0.3, 0.2] and p = 0.65, the first
                    // weight is subtracted, leaving 0.15, which is below 0.3, so index 1 is
                    // picked.
                    if (p < possibleProbabilities[result])
                    {
                        blockType = possibleBlockTypes[result];
                        amount = maxOnGrid[result];
                        generatedTypeId = result;
                        break;
                    }
                    else
                    {
                        p -= possibleProbabilities[result];
                    }
                }
                if (blockType != forbiddenType) //no loop if generated same block twice
                {
                    if (amount == -1) //unlimited amount
                    {
                        break;
                    }
                    else
                    {
                        // Counts every cell of the grid that already holds this type.
                        int count = 0;
                        int j;
                        for (result = 0; result < gridBlockType.GetLength(0); result++)
                        {
                            for (j = 0; j < gridBlockType.GetLength(1); j++)
                            {
                                if (gridBlockType[result, j] == blockType) count++;
                            }
                        }
                        if (count < amount)
                        {
                            break;
                        }
                        else
                        {
                            // Zeroes the capped type and rescales the rest to sum to 1. Example:
                            // [0.5, 0.3, 0.2] with index 0 capped becomes [0, 0.6, 0.4].
                            possibleProbabilities[generatedTypeId] = 0;
                            float sum = 0;
                            foreach (float f in possibleProbabilities)
                            {
                                sum += f;
                            }
                            // Once every type is capped, the first listed type is returned with no
                            // decorator.
                            if (sum < 0.00000001)
                            {
                                blockType = possibleBlockTypes[0];
                                blockDecorator = 0;
                                return;
                            }
                            float mult = 1 / sum;

                            for (int i = 0; i < possibleProbabilities.Length; ++i)
                            {
                                possibleProbabilities[i] *= mult;
                            }
                        }
                    }
                }
                else
                {
                    ++attempts;
                    // After more than MAX_ATTEMPTS draws of the forbidden type, that type is
                    // accepted.
                    if (attempts > MAX_ATTEMPTS) break;
                }

            } while (true);

            blockDecorator = 0;
            // Each decorator gets its own random test, and the first to pass wins. Example: with
            // [0.2, 0.5], the second is chosen with chance 0.8 × 0.5 = 0.4.
            for (int i = 0; i < possibleDecoratorProbabilities.Length; ++i)
            {
                if ((float)rnd.NextDouble() < possibleDecoratorProbabilities[i])
                {
                    blockDecorator = possibleDecorators[i];
                    break;
                }
            }
        }
    }
}
