using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts
{
    /// <summary>
    /// Mixes the movable blocks of the current sector among their cells, used when the board has no
    /// move left. A mix that leaves a ready chain is made again on the next frame, up to
    /// MAX_SHUFFLE_TRIES times; the action completes once the blocks have moved.
    /// </summary>
    public class ShuffleBoost : Boost
    {
        private const int MAX_SHUFFLE_TRIES = 10;

        [SerializeField] private float shuffleDuration = 0.5f;

        private ShuffleInGameCycleController InGameCycleController
        {
            get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
        }

        protected override void onActivate()
        {
            base.onActivate();
            StartCoroutine(Shuffle());
        }

        private IEnumerator Shuffle()
        {
            ShuffleInGameCycleController inGame = InGameCycleController;
            List<CellPosition> cellPositions = new List<CellPosition>();
            List<Block> blocks = new List<Block>();
            foreach (CellPosition cellPos in inGame.Grid.currentSector.allCellPositionList)
            {
                if (cellPos.IsLock || cellPos.cell == null || cellPos.cell.block == null)
                    continue;
                Block block = cellPos.cell.block;
                if (!block.dynamic || block.UnShufflable || block.isCollapsing || block.IsKindaCollapsing)
                    continue;
                cellPositions.Add(cellPos);
                blocks.Add(block);
            }

            if (cellPositions.Count > 1)
            {
                BlockChainDamager damager = new BlockChainDamager(inGame);
                for (int i = 0; i < MAX_SHUFFLE_TRIES; i++)
                {
                    CDRandom.ShaffleList(ref blocks);
                    for (int j = 0; j < cellPositions.Count; j++)
                    {
                        cellPositions[j].cell.SetBlock(blocks[j], shuffleDuration);
                    }
                    inGame.ConfirmActivityFor(shuffleDuration);
                    // The grid state is read once per frame, so the next check waits for it.
                    yield return null;
                    if (!damager.CheckBlockChainExistGlobal())
                        break;
                }
                yield return new WaitForSeconds(shuffleDuration);
            }

            onActionComplete();
        }
    }
}
