using System.Collections.Generic;

namespace Assets.scripts.inGame.AdaptiveGameplay
{
    /// <summary>
    /// Refills a board snapshot from its generators, as the game would: every empty cell under a
    /// generator (down to the next generator of the column) gets a block drawn by that generator,
    /// two fresh blocks in a row steered apart. It also records, per generator, the blocks it gave in
    /// the order they fall, the lowest cell first.
    /// </summary>
    public class GameStateGenerator
    {
        private readonly SimpleGenerator[,] generatorCells;

        public GameStateGenerator(SimpleGenerator[,] generatorCells)
        {
            this.generatorCells = generatorCells;
        }

        public void GenerateGameState(GameState startGameState, out GameState newGameState, out GenerationQueues queues)
        {
            newGameState = startGameState.Clone();
            queues = new GenerationQueues();
            var generated = new List<int>();
            for (int row = 0; row < GameState.NUM_ROWS; ++row)
            {
                for (int column = 0; column < GameState.NUM_COLS; ++column)
                {
                    if (generatorCells[row, column] == null) continue;
                    byte forbidden = 0;
                    generated.Clear();
                    for (int r = row; r >= 0; --r)
                    {
                        if (GameState.cellType[r, column] == 0) continue;
                        if (newGameState.blockType[r, column] == 0)
                        {
                            generatorCells[row, column].GenerateBlock(newGameState.blockType, out newGameState.blockType[r, column], out newGameState.blockDecorator[r, column], forbidden);
                            forbidden = newGameState.blockType[r, column];
                            generated.Add(r);
                        }
                        if (r != row && generatorCells[r, column] != null) break;
                    }
                    for (int i = generated.Count - 1; i >= 0; --i)
                    {
                        int r = generated[i];
                        queues.Add(row, column, newGameState.blockType[r, column], newGameState.blockDecorator[r, column]);
                    }
                }
            }
        }
    }
}
