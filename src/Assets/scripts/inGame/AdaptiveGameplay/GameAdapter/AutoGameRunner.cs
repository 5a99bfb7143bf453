using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay.GameAdapter
{
    /// <summary>
    /// Plays a level many times on the adaptivity's board snapshot (GameState), without a scene: a
    /// bot picks each move the way Adaptivity.ComputeBestPlayerMove does (the search's scored moves,
    /// best first, a worse one taken with stupidChance), the board then settles (fall, refill from
    /// the level's generators, matches) until nothing changes. A pass is won when every win
    /// condition is complete, lost when the moves run out, and failed when the board has no move
    /// or the simulation throws. The running totals are readable in currentStats while it runs.
    /// </summary>
    public class AutoGameRunner
    {
        /// <summary>
        /// Totals over the passes run so far.
        /// </summary>
        public class Stats
        {
            public int totalPasses;
            /// <summary>The win condition types of the board, one per condition.</summary>
            public byte[] winConditionTargets;
            /// <summary>The amount each condition needs (its progress 1 equals this amount).</summary>
            public int[] winConditionDenominators;
            public readonly List<string> Errors = new List<string>();

            public int WinPasses { get; internal set; }
            public int LosePasses { get; internal set; }
            public int ErrorPasses { get; internal set; }

            internal string[] winConditionNames;
            internal long movesOnWinPasses;
            internal long scores;
            internal double[] progressOnLosePasses;

            public float AverageMovesOnWinPasses
            {
                get { return WinPasses > 0 ? (float)movesOnWinPasses / WinPasses : 0f; }
            }

            /// <summary>The mean final score over won and lost passes.</summary>
            public float AverageScores
            {
                get
                {
                    int played = WinPasses + LosePasses;
                    return played > 0 ? (float)scores / played : 0f;
                }
            }

            public string GetWinConditionName(int index)
            {
                if (winConditionNames != null && index < winConditionNames.Length && !string.IsNullOrEmpty(winConditionNames[index]))
                {
                    return winConditionNames[index];
                }
                return "wc" + winConditionTargets[index];
            }

            /// <summary>
            /// How far the condition got on the lost passes, in the condition's own amount (see
            /// winConditionDenominators).
            /// </summary>
            public float GetAverageWinConditionProgressOnLosePasses(int index)
            {
                if (LosePasses == 0)
                {
                    return 0f;
                }
                return (float)(progressOnLosePasses[index] / LosePasses * winConditionDenominators[index]);
            }
        }

        private const int MAX_SETTLE_ITERATIONS = 100;

        private readonly GameState startGameState;
        private readonly SimpleGenerator[,] generatorCells;
        private readonly int maxMoves;
        private readonly string[] winConditionNames;
        private readonly Random random;

        public Stats currentStats { get; private set; }

        /// <param name="startGameState">The level's board as the adaptivity reads it
        /// (InGameGameStateFactory.CreateGameState).</param>
        /// <param name="generatorCells">The level's generators
        /// (InGameSimpleGeneratorMapFactory.CreateSimpleGeneratorMap).</param>
        /// <param name="maxMoves">The level's moves.</param>
        /// <param name="winConditionNames">Names shown for the conditions, in their order.</param>
        public AutoGameRunner(GameState startGameState, SimpleGenerator[,] generatorCells, int maxMoves, string[] winConditionNames = null, int? seed = null)
        {
            this.startGameState = startGameState;
            this.generatorCells = generatorCells;
            this.maxMoves = maxMoves;
            this.winConditionNames = winConditionNames;
            random = seed.HasValue ? new Random(seed.Value) : new Random();
        }

        /// <summary>
        /// Runs the passes one after another and returns the totals (also kept in currentStats).
        /// With enableAdaptivity the refills are the adaptivity's choice, otherwise random draws of
        /// the generators.
        /// </summary>
        public Stats RunPasses(int totalPasses, float stupidChance, bool enableAdaptivity, AdaptivityVersionController adaptivityVersionController)
        {
            int conditions = GameState.winConditions != null ? GameState.winConditions.Length : 0;
            Stats stats = new Stats
            {
                winConditionTargets = conditions > 0 ? (byte[])GameState.winConditions.Clone() : new byte[0],
                winConditionDenominators = new int[conditions],
                winConditionNames = winConditionNames,
                progressOnLosePasses = new double[conditions],
            };
            for (int i = 0; i < conditions; i++)
            {
                stats.winConditionDenominators[i] = GameState.winConditionDenominator != null && i < GameState.winConditionDenominator.Length
                    ? GameState.winConditionDenominator[i] : 1;
            }
            currentStats = stats;

            for (int pass = 0; pass < totalPasses; pass++)
            {
                try
                {
                    RunPass(stats, stupidChance, enableAdaptivity, adaptivityVersionController);
                }
                catch (Exception e)
                {
                    stats.ErrorPasses++;
                    stats.Errors.Add(e.GetType().Name + ": " + e.Message);
                }
                stats.totalPasses++;
            }
            return stats;
        }

        private void RunPass(Stats stats, float stupidChance, bool enableAdaptivity, AdaptivityVersionController adaptivityVersionController)
        {
            GameState state = startGameState.Clone();
            state = Settle(state, enableAdaptivity, adaptivityVersionController);

            int moves = 0;
            while (true)
            {
                if (state.IsFinal())
                {
                    stats.WinPasses++;
                    stats.movesOnWinPasses += moves;
                    stats.scores += state.currentScore;
                    return;
                }
                if (moves >= maxMoves)
                {
                    stats.LosePasses++;
                    stats.scores += state.currentScore;
                    for (int i = 0; i < stats.progressOnLosePasses.Length && i < state.winConditionProgresses.Length; i++)
                    {
                        stats.progressOnLosePasses[i] += Math.Min(1f, state.winConditionProgresses[i]);
                    }
                    return;
                }

                GameState next = ChoosePlayerMove(state, stupidChance, adaptivityVersionController);
                if (next == null)
                {
                    stats.ErrorPasses++;
                    stats.Errors.Add("no move on the board after " + moves + " moves");
                    return;
                }
                moves++;
                state = Settle(next, enableAdaptivity, adaptivityVersionController);
            }
        }

        /// <summary>
        /// The search's scored moves, best first; each is taken with chance 1 - stupidChance, and
        /// the walk stops before a move much worse than the best (as Adaptivity.ChooseMove).
        /// </summary>
        private GameState ChoosePlayerMove(GameState state, float stupidChance, AdaptivityVersionController adaptivityVersionController)
        {
            NextStateChooser chooser = new NextStateChooser(generatorCells, adaptivityVersionController, false, GameState.USE_TORVORIO_BONUSES, GameState.DISABLE_HOLE_FLYTHROUGH);
            GameState best;
            Move bestMove;
            GenerationQueues queues;
            chooser.GetTheBestGameState(state, out best, out bestMove, out queues, true);

            List<StateWithValue> moves = chooser.moves;
            if (moves == null || moves.Count == 0)
            {
                return best;
            }
            moves.Sort(new StateWithValueComparer());
            float bestScore = moves[0].value;
            for (int i = 0; i < moves.Count; i++)
            {
                float ratio = bestScore != 0 ? moves[i].value / bestScore : 1f;
                if (i > 0 && 1 - ratio > stupidChance / 2)
                {
                    return moves[i - 1].s;
                }
                if (random.NextDouble() >= stupidChance)
                {
                    return moves[i].s;
                }
            }
            return moves[moves.Count - 1].s;
        }

        /// <summary>
        /// Falls, refills and matches until the board can change no more.
        /// </summary>
        private GameState Settle(GameState state, bool enableAdaptivity, AdaptivityVersionController adaptivityVersionController)
        {
            GameStateGenerator generator = new GameStateGenerator(generatorCells);
            for (int i = 0; i < MAX_SETTLE_ITERATIONS && state.CanCollapseOrGenerate(); i++)
            {
                state.Collapse();

                GameState refilled = null;
                if (enableAdaptivity)
                {
                    NextStateChooser chooser = new NextStateChooser(generatorCells, adaptivityVersionController, true, GameState.USE_TORVORIO_BONUSES, GameState.DISABLE_HOLE_FLYTHROUGH);
                    Move unused;
                    GenerationQueues queues;
                    chooser.GetTheBestGameState(state, out refilled, out unused, out queues);
                }
                if (refilled == null)
                {
                    GenerationQueues queues;
                    generator.GenerateGameState(state, out refilled, out queues);
                }
                state = refilled;
                state.Blow();
            }
            return state;
        }
    }
}
