/*
 * Creates grid blocks from models by looking up a factory keyed by the model's Type. For each
 * non-null block it raises onCreateBlockEvent, and for blocks whose view is in trackableBlockViews
 * it sends a "Block.Spawn" game event. The factory map is built on first use, and the grid and
 * cycle controller are fetched from SceneComponentProvider lazily. Awake registers this controller
 * with the same provider.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour
{
    public class BlockFactoryController : MonoBehaviour
    {
        public event System.Action<Block> onCreateBlockEvent;

        /// <summary>
        /// Compared by exact string equality with the model's View.
        /// </summary>
        public string[] trackableBlockViews = new string[]
        {
            "fireworkBlockView",
            "bigBombBlockView",
            "tntBombBlockView",
            "bigTntBombBlockView",
            "multicolorBlock",
        };

        public List<BlockFactory> _blockFactories;

        private Dictionary<string, BlockFactory> _blockFactoryMap;

        /// <summary>
        /// Built once, on first access; later changes to _blockFactories are not picked up. Two
        /// factories with the same blockType make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, BlockFactory> blockFactoryMap
        {
            get
            {
                if (_blockFactoryMap == null)
                {
                    _blockFactoryMap = new Dictionary<string, BlockFactory>();
                    _blockFactories.ForEach(bFactory => { _blockFactoryMap.Add(bFactory.blockType, bFactory); });
                }

                return _blockFactoryMap;
            }
        }

        private BaseInGameCycleController ingameCycleController;
        private InGameGrid grid;

        /// <summary>
        /// Returns null, with a logged message, for a null model or a type with no factory.
        /// </summary>
        public Block createBlock(BlockModel blockModel)
        {
            if (blockModel == null)
            {
                DebugConsole.Log("Trying to create null model", LogType.Warning);
                return null;
            }

            BlockFactory blFactory;
            if (!blockFactoryMap.TryGetValue(blockModel.Type, out blFactory))
            {
                DebugConsole.Log($"blockFactoryMap has not {blockModel.Type}!", LogType.Error);
                return null;
            }

            Block block = blFactory.createBlock(blockModel);
            if (block != null && onCreateBlockEvent != null)
            {
                onCreateBlockEvent(block);
            }

            TryTrackBlockCreation(block);

            return block;
        }

        private void TryInit()
        {
            // Each lookup repeats on later calls while its result is still null, so components
            // registered after the first block still get found.
            if (grid == null)
            {
                grid = SceneComponentProvider.GetComponent(typeof(InGameGrid)) as InGameGrid;
            }

            if (ingameCycleController == null)
            {
                ingameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }

        private void TryTrackBlockCreation(Block block)
        {
            TryInit();
            // No event is sent before the grid reports its build complete, while either component
            // is missing, or while the game result is preWin.
            if (grid == null || !grid.isBuildComplete || ingameCycleController == null || ingameCycleController.CurrentGameResult == global::Assets.scripts.inGame.InGameCycleController.AbstractInGameCycleController.GameResult.preWin)
            {
                return;
            }

            var blockView = block.blockModel.View;
            for (int i = 0; i < trackableBlockViews.Length; i++)
            {
                if (trackableBlockViews[i] == blockView)
                {
                    SendBlockCreatedEvent(block);
                    // Stops at the first match, so a block sends at most one event.
                    break;
                }
            }
        }

        private void SendBlockCreatedEvent(Block block)
        {
            var gameEventManager = (UnityUtils.GameEventModule.GameEventManager)ComponentProvider.GetProviderComponent(typeof(UnityUtils.GameEventModule.GameEventManager));
            var additionalData = new UnityUtils.GameEventModule.GameEventsArgs(null);
            // The event carries only the block's view name.
            additionalData.SetArg("blockView", block.blockModel.View);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("Block.Spawn"), additionalData, false);
        }

        private void Awake()
        {
            // Registering here lets other components obtain this controller through
            // SceneComponentProvider.
            SceneComponentProvider.RegisterComponent(typeof(BlockFactoryController), this);
        }
    }
}
