/*
 * Lets a finger line carry special source blocks forward. When the line reaches a cell whose block
 * from GetLastDecoratedBlock is a source type with a decorator, that block is unlinked and parked
 * off screen, and strip bonus blocks are built at the line's end to show the combo. Add and remove
 * events from the damaging controller drive this: a new source rebuilds the bonuses, any other new
 * cell moves them along, and a removal puts its parked block back and rebuilds or moves the
 * bonuses to the new end. When queued damaging starts, parked blocks are destroyed and the bonus
 * strips stay where they are.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.inGame.grid;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.gridElement.blocks;

namespace Assets.Scripts.inGame.fingerLine
{
    public class FingerLineComboController : MonoBehaviour
    {
        /// <summary>
        /// Source block types, resolved together with their masks into srcBlockModelsId whenever
        /// the model bank loads; only blocks whose model id is in that set are picked up.
        /// </summary>
        public List<BlockModelProvider> _srcBlockModels;
        public List<BlockModelComparsionMaskProvider> _srcBlockModelMasks;

        /// <summary>
        /// Provider models for the horizontal and vertical strip bonuses; updateStripBlockModels
        /// exchanges them for the bank's own instances before any block is created from them.
        /// </summary>
        public BlockModelProvider _hStripBlockModel;
        public BlockModelProvider _vStripBlockModel;

		public ModelBankProvider _blockModelBankProvider;

        public BlockFactoryController _bFactory;

        /// <summary>
        /// Held as the Main subclass; registerCellPositionDamagingController casts to it, and the
        /// cast throws InvalidCastException for any other controller type.
        /// </summary>
        private Assets.scripts.inGame.blockChain.MainCellPositionDamagingController cpDamagingController;
        private InGameGrid grid;

		private Assets.scripts.inGame.StripBlockModel hStripBlockModel;
		private Assets.scripts.inGame.StripBlockModel vStripBlockModel;

        /// <summary>
        /// Source blocks unlinked from the line, keyed by the cell they came from, so
        /// returnSrcBlock can put each one back when that cell leaves the line.
        /// </summary>
        private Dictionary<CellPosition, Block> srcBlocks = new Dictionary<CellPosition, Block>();

		/// <summary>
		/// Strip blocks made by regenerateBonus; they are destroyed and rebuilt on every
		/// regeneration, and only forgotten, not destroyed, when damaging starts.
		/// </summary>
		private List<Block> bonusBlocks = new List<Block>();

        private HashSet<int> srcBlockModelsId = new HashSet<int>();

		void Awake()
        {
            // Subscribing and then loading at once means the id set and strip models are ready
            // before the first line event and are refreshed on every later bank change.
            _blockModelBankProvider.modelBankChangedEvent += this.onBlockModelBankChangedEvent;
            updateSrcBlockModelsIdSet();
            updateStripBlockModels();
		}

        private void onBlockModelBankChangedEvent(ModelBankProvider bankProvider, ModelBank prevModelBank)
        {
            updateSrcBlockModelsIdSet();
            updateStripBlockModels();
        }

        private void updateSrcBlockModelsIdSet()
        {
            Assets.scripts.inGame.BlockModelBank blockModelBank = (Assets.scripts.inGame.BlockModelBank)_blockModelBankProvider.modelBank;
            if (blockModelBank != null)
            {
                // A fresh set replaces the old one; with no bank the set is emptied, so no block
                // counts as a source.
                srcBlockModelsId = new HashSet<int>(blockModelBank.getBlockModelsId(_srcBlockModels, _srcBlockModelMasks));
            }
            else
            {
                srcBlockModelsId.Clear();
            }
        }

        private void updateStripBlockModels()
        {
            Assets.scripts.inGame.BlockModelBank blockModelBank = (Assets.scripts.inGame.BlockModelBank)_blockModelBankProvider.modelBank;
            if (blockModelBank != null)
            {
                // The provider's model is swapped for the matching bank instance; if the bank
                // returns something that is not a StripBlockModel, the 'as' leaves the field null.
                hStripBlockModel = blockModelBank.getModelFromBank(
                    (Assets.scripts.inGame.StripBlockModel)_hStripBlockModel.GetModel(typeof(Assets.scripts.inGame.StripBlockModel)))
                    as Assets.scripts.inGame.StripBlockModel;

                vStripBlockModel = blockModelBank.getModelFromBank(
                    (Assets.scripts.inGame.StripBlockModel)_vStripBlockModel.GetModel(typeof(Assets.scripts.inGame.StripBlockModel)))
                    as Assets.scripts.inGame.StripBlockModel;
            }
            else
            {
                hStripBlockModel = null;
                vStripBlockModel = null;
            }

		}

        public void registerCellPositionDamagingController(Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDamagingController)
        {
            // Unsubscribing from the previous controller first keeps handlers from being attached
            // to two controllers, or twice to the same one.
            unsubscribeOnCellPositionDamagingControllerEvents();
            this.cpDamagingController = (Assets.scripts.inGame.blockChain.MainCellPositionDamagingController)cpDamagingController;
            subscribeOnCellPositionDamagingControllerEvents();
        }

        public void init(InGameGrid grid)
        {
            this.grid = grid;
        }

        public void deinit()
        {
            this.grid = null;

            // Parked and bonus blocks are only forgotten here, not destroyed or returned to their
            // cells.
            unsubscribeOnCellPositionDamagingControllerEvents();
            cpDamagingController = null;

            srcBlocks.Clear();

            bonusBlocks.Clear();
        }

        private void subscribeOnCellPositionDamagingControllerEvents()
        {
            if (cpDamagingController != null)
            {
                cpDamagingController.startAddingCellPositionEventHandler +=  this.onAddCellPosEvent;
                cpDamagingController.startRemovingCellPosEventHandler += this.onRemoveCellPosEvent;

                cpDamagingController.StartQueueDamagingEventHandler += onStartQueueDamagingEvent;
                cpDamagingController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
            }
        }

        private void unsubscribeOnCellPositionDamagingControllerEvents()
        {
            if (cpDamagingController != null)
            {
                cpDamagingController.startAddingCellPositionEventHandler -= this.onAddCellPosEvent;
                cpDamagingController.startRemovingCellPosEventHandler -= this.onRemoveCellPosEvent;

                cpDamagingController.StartQueueDamagingEventHandler -= onStartQueueDamagingEvent;
                cpDamagingController.FinishQueueDamagingEventHandler -= onFinishQueueDamagingEvent;
            }
        }

        private void onAddCellPosEvent(Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDamagingController, CellPosition cellPos)
        {
            // A pick-up changes the combo, so the bonuses are rebuilt at the new cell; otherwise
            // the existing bonuses simply follow the line's end.
            Block block = pickUpSrcBlock(cellPos);

            if (block != null)
            {
                regenerateBonus(cellPos);
            }
            else
            {
                replaceBonus(cellPos);
            }
        }

        private void onRemoveCellPosEvent(Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDamagingController)
        {
            // This runs as removal starts, so LastCellPosition is still the leaving cell and Count
            // still includes it; index Count - 2 is therefore the cell that becomes the new end,
            // or null when the line had one cell.
            Block block = returnSrcBlock(cpDamagingController.LastCellPosition);

            CellPosition nextLastCellPos = cpDamagingController.Count > 1 ? cpDamagingController.CellPositions[cpDamagingController.Count - 2] : null;

            if (block != null)
            {
                regenerateBonus(nextLastCellPos);
            }
            else
            {
                replaceBonus(nextLastCellPos);
            }
        }

        private void onStartQueueDamagingEvent(Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDamagingController)
        {
            // Parked blocks are off the grid, so they are destroyed here; bonusBlocks is only
            // cleared, leaving the strip blocks linked where the line ended.
            foreach (Block block in srcBlocks.Values)
            {
                block.destroySelf(true);
            }

            srcBlocks.Clear();

            bonusBlocks.Clear();
        }

        private void onFinishQueueDamagingEvent(Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDamagingController)
        {
        }

        private Block pickUpSrcBlock(CellPosition cellPos)
        {
            if (cellPos == null || cellPos.cell == null || cellPos.cell.block == null)
            {
                return null;
            }

            Block block = cellPos.cell.GetLastDecoratedBlock();

            // A matching block is taken only when another block decorates it: that decorator drops
            // its link, and the block is parked at x = -100, out of view, until it is returned or
            // destroyed.
            if (srcBlockModelsId.Contains(block.blockModel.Id))
            {
                Block bonus = cellPos.cell.GetBlockDecorator(block);

                if (bonus != null)
                {
                    srcBlocks.Add(cellPos, block);

                    bonus.setDecoratedBlock(null);

                    block.transform.position = new Vector3(-100, 0, 0);

                    return block;
                }
                else
                {
                    Debug.LogWarning("block has not decorator!");
                    return null;
                }
            }

            return null;
        }

        private Block returnSrcBlock(CellPosition cellPos)
        {
            Block block = null;

            if (srcBlocks.TryGetValue(cellPos, out block))
            {
                // The parked block is linked back under whatever GetLastDecoratedBlock now returns
                // for the cell, and the map entry is dropped only when such a block exists.
                Block bonus = cellPos.cell.GetLastDecoratedBlock();

                if (bonus != null)
                {
                    bonus.setDecoratedBlock(block);

                    srcBlocks.Remove(cellPos);
                }
            }

            // Non-null whenever the cell had a parked block, which tells the caller to rebuild the
            // bonuses instead of moving them.
            return block;
        }

        /// <summary>
        /// Destroys the previous bonus strips, then builds new ones from the number of parked
        /// sources. If the first entry is a horizontal strip: 1 source gives h at width 0, 2 adds v
        /// at width 0, 3 widens h to 1, and 4 widens v to 1. If it is a vertical strip, v is made
        /// first and h second. If it is not a strip, 1 source gives nothing, 2 gives h, 3 widens h,
        /// and 4 adds nothing because v stays null.
        /// </summary>
        private void regenerateBonus(CellPosition cellPos)
        {
			bonusBlocks.ForEach(block => block.destroySelf(true));
			bonusBlocks.Clear ();

            StripMagicCandyBlock hStripBlock = null;
            StripMagicCandyBlock vStripBlock = null;

            if (srcBlocks.Count >= 1)
            {
                var srcBlocksEnumerator = srcBlocks.GetEnumerator();
                srcBlocksEnumerator.MoveNext();
                // Only the entry that the dictionary enumerator yields first decides the starting
                // orientation.
                StripMagicCandyBlock block = srcBlocksEnumerator.Current.Value as StripMagicCandyBlock;
                if (block != null)
                {
                    if (block.isVertical)
                    {
                        vStripBlock = (StripMagicCandyBlock)_bFactory.createBlock(vStripBlockModel);
                        // Width and orientation are set explicitly here rather than taken from the
                        // model's values, which gives a narrow strip in the wanted direction.
                        vStripBlock.stripWidth = 0;
                        vStripBlock.isVertical = true;

                        // Each new strip is linked under whatever GetLastDecoratedBlock returns at
                        // that moment.
                        cellPos.cell.GetLastDecoratedBlock().setDecoratedBlock(vStripBlock);

						bonusBlocks.Add(vStripBlock);
					}
                    else
                    {
                        hStripBlock = (StripMagicCandyBlock)_bFactory.createBlock(hStripBlockModel);
                        hStripBlock.stripWidth = 0;
                        hStripBlock.isVertical = false;
                        cellPos.cell.GetLastDecoratedBlock().setDecoratedBlock(hStripBlock);

						bonusBlocks.Add(hStripBlock);
					}
                }
			}

            if (srcBlocks.Count >= 2)
            {
                // The second strip is always the orientation not made yet.
                if (hStripBlock != null) 
                {
                    vStripBlock = (StripMagicCandyBlock)_bFactory.createBlock(vStripBlockModel);
                    vStripBlock.stripWidth = 0;
                    vStripBlock.isVertical = true;
                    cellPos.cell.GetLastDecoratedBlock().setDecoratedBlock(vStripBlock);

					bonusBlocks.Add(vStripBlock);
                }
                else
                {
					hStripBlock = (StripMagicCandyBlock)_bFactory.createBlock(hStripBlockModel);
					hStripBlock.stripWidth = 0;
					hStripBlock.isVertical = false;
					cellPos.cell.GetLastDecoratedBlock().setDecoratedBlock(hStripBlock);

					bonusBlocks.Add(hStripBlock);
				}
            }

			// Three and four sources widen the horizontal strip and then the vertical strip from 0
			// to 1.
			if (srcBlocks.Count >= 3 && hStripBlock != null)
			{
                hStripBlock.stripWidth = 1;
			}

			if (srcBlocks.Count >= 4 && vStripBlock != null)
			{
				vStripBlock.stripWidth = 1;
			}
		}

		private void replaceBonus(CellPosition cellPos)
        {
			if (bonusBlocks.Count <= 0)
            {
                return;
            }

            // The first bonus block's cell is taken as the old end of the line; if that cell is
            // gone or locked, the bonuses stay where they are.
            CellPosition lastCellPos = bonusBlocks[0].cellPosition;
            if (lastCellPos == null || lastCellPos.IsLock || lastCellPos.cell == null)
            {
                Debug.LogWarning("can not find prev bonusBlock");
                return;
            }

            Block topBonusBlock = null;

			// Walks the decoration chain from the cell's outer block inward and stops at the first
			// block that is in bonusBlocks.
			for (Block block = lastCellPos.cell.block; block != null; block = block.decoratedBlock)
            {
                bool isBonus = false;
                for (int i = 0; i < bonusBlocks.Count; i++)
                {
					Block bonusBlock = bonusBlocks[i];
                    if (block != bonusBlock)
                    {
                        continue;
                    }

                    isBonus = true;
                    break;
                }

                if (!isBonus)
                {
                    continue;
                }

                topBonusBlock = block;
                break;
            }

            if (topBonusBlock != null)
            {
                // Only the decorator's link and the new host's link change, so the moved block
                // keeps its own decoratedBlock, and any bonus stacked under it moves along.
                lastCellPos.cell.GetBlockDecorator(topBonusBlock).setDecoratedBlock(null);
                cellPos.cell.GetLastDecoratedBlock().setDecoratedBlock(topBonusBlock);
            }
            else
            {
                Debug.LogWarning("can not find top decorator bonusBlock");
            }
        }
    }
}
