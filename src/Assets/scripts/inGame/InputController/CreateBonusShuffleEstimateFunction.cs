/*
 * Scores a candidate shuffle with a flat bonus k when its chain holds more than three cells, and
 * zero otherwise, without looking at the damaged cells.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle;

namespace Assets.Scripts.inGame.InputController {
    public class CreateBonusShuffleEstimateFunction : IShuffleEstimateFunction {

        private readonly float k;

        public string DebugName {
            get { return "bonus"; }
        }

        public CreateBonusShuffleEstimateFunction(float k) {
            this.k = k;
        }

        public float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions) {
            // A chain of exactly three cells scores 0, and a chain of four or more scores k.
            return shuffle.ShuffleChain.Count > 3 ? k : 0;
        }
    }
}
