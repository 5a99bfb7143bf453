/*
 * Scores a candidate shuffle by how many listed special blocks it would damage, returning a
 * penalty that grows with each matching block layer. A static table gives a weight of 1, 2 or 3 to
 * block view strings. The constructor turns that table into one keyed by block model id for a
 * single BlockModelBank, so Estimate can look up each block's model id directly. Estimate walks
 * every damaged cell, follows each block's decoratedBlock chain, and adds weight times k for every
 * layer whose model id is in that table.
 */
using System.Collections.Generic;
using Assets.scripts.inGame;
using Assets.scripts.inGame.shuffle;
using Assets.Scripts.Utils.MVVMUtils;
using Match3Editor;

namespace Assets.Scripts.inGame.PlayerGridInputController.AutoShuffle.ShuffleEstimateFunctionsImpl {

    public class DamageConcreteElementShuffleEstimateFunction : IShuffleEstimateFunction {

        //id, penalty
        private readonly Dictionary<int, float> badBlockIds;
        /// <summary>
        /// Multiplier applied to every weight, so each matching layer adds weight * k.
        /// </summary>
        private readonly float k;

        /// <summary>
        /// A static constructor runs before the first instance is built, so badBlockViews is
        /// already filled when the instance constructor reads it, even though the field is declared
        /// further down.
        /// </summary>
        static DamageConcreteElementShuffleEstimateFunction() {
            // Keys are the view strings that BlockViewEnum2String gives each enum value. Weights
            // are 1 for boxes, chains, vortex, crabs and most single creatures, 2 for plague,
            // spider, web emitter and the four-corner creatures, and 3 for the coloured TNT blocks
            // and snowmen. The initializer adds keys one by one, so two enum values that map to
            // the same string would make the type fail to initialize.
            badBlockViews = new Dictionary<string, float> {
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box1], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box2], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box3], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box4], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_box5], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain1], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain2], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_chain3], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_blueTnt], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_greenTnt], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_redTnt], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_yellowTnt], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_purpleTnt], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_cyanTnt], 3 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_plague], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_plagueEmitter], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_spider], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_webEmitter], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_vortex], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab1], 1 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crab2], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_snowman1], 3 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_snowman2], 3 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_gun], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_shark], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_bucket], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusTopRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusTopLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusBottmRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_octopusBottomLeft], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_walrusTopRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_walrusTopLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_walrusBottmRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_walrusBottmLeft], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_frogTopRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_frogTopLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_frogBottmRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_frogBottmLeft], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crocoTopRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crocoTopLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crocoBottmRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_crocoBottmLeft], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateBottomLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateBottomRight], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateTopLeft], 2 },
                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_ePirateTopRight], 2 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_mouse], 1 },

                { BlockModelProvider.BlockViewEnum2String[BlockModelProvider.BlockView.jb_snail], 1 },
            };
        }

        /// <summary>
        /// Builds badBlockIds for one bank. A model is included only if its View is non-empty and
        /// listed in badBlockViews, and it gets that view's weight. Models whose view is not listed
        /// add nothing in Estimate.
        /// </summary>
        public DamageConcreteElementShuffleEstimateFunction(float k, BlockModelBank blockModelBank) {
            this.k = k;

            badBlockIds = new Dictionary<int, float>();
            foreach(BaseModel model in blockModelBank.GetModelsList()) {
                BlockModel blockModel = model as BlockModel;
                float penalty;
                if (!string.IsNullOrEmpty(blockModel.View) && badBlockViews.TryGetValue(blockModel.View, out penalty)) {
                    // Dictionary.Add throws if two listed models in the bank share an Id.
                    badBlockIds.Add(blockModel.Id, penalty);
                }
            }
        }

        private static readonly Dictionary<string, float> badBlockViews;

        public string DebugName {
            get { return "badBlocks"; }
        }

        /// <summary>
        /// Sums over all damaged cells and counts a cell again each time it appears in the list;
        /// the shuffle argument is not read. An empty list gives 0. Example with k = 2: one damaged
        /// cell whose block has a weight-3 model and decorates a weight-1 block adds 3*2 + 1*2 = 8.
        /// </summary>
        public float Estimate(ShuffleDescription shuffle, List<CellPosition> damagedCellPositions) {
            float penalty = 0;
            for (int i = 0; i < damagedCellPositions.Count; i++) {
                CellPosition position = damagedCellPositions[i];
                // A null position, cell or block adds nothing.
                if (position != null && position.cell != null && position.cell.block != null) {
                    Block b = position.cell.block;
                    // Each layer of a decorated block is checked on its own, so a listed block
                    // wrapped inside an unlisted one is still counted.
                    while (b != null) {
                        float blockPenalty;
                        if (badBlockIds.TryGetValue(b.blockModel.Id, out blockPenalty)) {
                            penalty += blockPenalty * k;
                        }
                        b = b.decoratedBlock;
                    }
                }
            }

            return penalty;
        }
    }
}
