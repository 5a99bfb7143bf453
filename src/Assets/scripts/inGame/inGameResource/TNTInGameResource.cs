/*
 * Tracks every TNT block in the grid so that step changes and explosions can be handled as one
 * resource. Blocks enter the list from the block factory's creation event, or by a scan of the
 * current sector once the grid has been built. They leave it when they are destroyed. ModifyAmount
 * adds steps to each tracked block. An explosion reports the resource as ran out, and a lock keeps
 * further explosions from reporting again until the cycle settles.
 */
using System.Collections.Generic;

using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.Modules.utils;

namespace Assets.Scripts.inGame.inGameResource {
    public class TNTInGameResource : InGameResource {
        public BlockFactoryController _blockFactory;
        public InGameGrid _grid;

        /// <summary>
        /// Clears isEnded and adds dAmount steps to each tracked TNT block. With no tracked blocks,
        /// only isEnded changes.
        /// </summary>
        public override void ModifyAmount(int dAmount) { 
            isEnded = false;
            foreach (TNTBlock tbnt in tntBlocks)
            {
                tbnt.AddTntStep(dAmount);
            }
        }

        /// <summary>
        /// int.MaxValue serves as the win step count for this resource.
        /// </summary>
        public override int getWinStepCount() {
            return int.MaxValue;
        }

        private List<TNTBlock> tntBlocks = new List<TNTBlock>();
        private bool _isLocked;

        /// <summary>
        /// If the grid is already built, existing blocks are collected now. Otherwise collection
        /// waits for BuildComplete.
        /// </summary>
        protected override void Start () {
            base.Start();

            _blockFactory.onCreateBlockEvent += onCreateBlockEvent;
            if (_grid.isBuildComplete ) {
                FindExistsTntBlocks();
            } else {
                _grid.BuildComplete += FindExistsTntBlocks;
            }
        }

        protected override void OnDestroy()
        {
            _blockFactory.onCreateBlockEvent -= onCreateBlockEvent;

            tntBlocks.ForEach(delegate(TNTBlock b)
            {
                b.destroyEventHandler -= onBlockDestroy;
                b.explodedEvent -= onTntExplodedEvent;
            });
            tntBlocks.Clear();
            base.OnDestroy();
        }

        /// <summary>
        /// Blocks that are not TNTBlock are ignored. A TNT block is subscribed to destroy and
        /// explode events before it is tracked.
        /// </summary>
        private void onCreateBlockEvent(Block newBlock) {
            TNTBlock tntBlock = newBlock as TNTBlock;
            if (tntBlock == null) {
                return;
            }

            tntBlock.destroyEventHandler += onBlockDestroy;
            tntBlock.explodedEvent += onTntExplodedEvent;
            tntBlocks.Add(tntBlock);
        }

        /// <summary>
        /// _isLocked makes only the first explosion in a burst report. With a
        /// BaseInGameCycleController the resource is reported as ran out immediately, and the lock
        /// is released once nothing else is happening. With any other controller the report is made
        /// in OnResourceEnded, 0.1 s later.
        /// </summary>
        private void onTntExplodedEvent(TNTBlock sender) {
            if (_isLocked)
            {
                return;
            }
            if (this.inGameCycleController is BaseInGameCycleController)
            {
                ((BaseInGameCycleController)this.inGameCycleController).ConfirmActivityFor(0.2f);
                ((BaseInGameCycleController)this.inGameCycleController).WaitForNothingToHappen(OnResourceEnded);
                onInGameResourceHasRanOut(new InGameResource.InGameResourcesEventArgs());
            }
            else
            {
                UnityEngine.Debug.LogWarning("IngameCycleController is not BaseIngameCycleController");
                CoroutineRunner.Instance.DelayedCall(OnResourceEnded, 0.1f);
            }
            _isLocked = true;

        }

        /// <summary>
        /// Releases the lock. It reports the run-out only for the non-base controller, because the
        /// base path has already reported.
        /// </summary>
        private void OnResourceEnded()
        {
            _isLocked = false;
            if (!(this.inGameCycleController is BaseInGameCycleController))
            {
                onInGameResourceHasRanOut(new InGameResource.InGameResourcesEventArgs());
            }
        }

        private void onBlockDestroy(Block block, bool isSilent) {
            TNTBlock tnt = (TNTBlock)block;
            tnt.destroyEventHandler -= onBlockDestroy;
            tnt.explodedEvent -= onTntExplodedEvent;
            tntBlocks.Remove (tnt);
        }

        /// <summary>
        /// Unsubscribes itself, so the scan runs at most once per subscription. It walks each
        /// cell's decorated block chain. Only blocks whose exact type is TNTBlock are registered,
        /// so subclasses are skipped.
        /// </summary>
        private void FindExistsTntBlocks() {
            _grid.BuildComplete -= FindExistsTntBlocks;

            List<Block> allBlocks = new List<Block>();
            List<CellPosition> allCellPositions = _grid.currentSector.allCellPositionList;
            for (int i = allCellPositions.Count - 1; i >= 0; i--) {
                CellPosition cellPosition = allCellPositions[i];

                if (cellPosition.cell == null) {
                    continue;
                }

                for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
                {
                    if (block.GetType() == typeof(TNTBlock)) {
                        allBlocks.Add(block);
                        onCreateBlockEvent(block);
                    }
                }
            }
        }
    }
}
