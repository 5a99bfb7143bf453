/*
 * Implements a basket block that holds eight apple blocks and gives up one apple per hit. When it
 * is empty, its view plays CloseAndDie before the block is really destroyed. Once the grid is
 * built, GridBuildCompleteCall creates the apples from the auto-collecting model whose view name
 * contains "appleBlockView", parents each one to its slot and stacks their sprites. destroySelf
 * defers the base destruction until the view raises OnGameObjectDestroyed. Only then, if the last
 * hit asked for it, does it try to make carpet under every composed block.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame.gridElement.blocks
{
    public class AppleBasketBlock : CompositeBlock
    {
        [SerializeField] private List<Transform> innerBlockParents = new List<Transform>();
        [SerializeField] private List<Sprite> innerSprites = new List<Sprite>();

        /// <summary>
        /// Apples are stored in creation order; the last element is the top apple, which damage
        /// removes first.
        /// </summary>
        private List<Block> blocks = new List<Block>();

        /// <summary>
        /// Holds the sprite returned by the last SetSprite call during setup; it is reused on each
        /// removed apple.
        /// </summary>
        private Sprite flushedSprite;
        private bool makeCarpetOnDestroy;

        /// <summary>
        /// Service lookups go through SceneComponentProvider on every access rather than being
        /// cached.
        /// </summary>
        protected static BaseInGameCycleController ingameCycleController => (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));

        Assets.Scripts.inGame.gridElement.blocks.behaviour.BlockFactoryController BlockFactory => (Assets.Scripts.inGame.gridElement.blocks.behaviour.BlockFactoryController)SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.gridElement.blocks.behaviour.BlockFactoryController));
        CellPositionDamagingControllerFactory dmgControllerFactory => (CellPositionDamagingControllerFactory)SceneComponentProvider.GetComponent(typeof(CellPositionDamagingControllerFactory));
        BlockModelBankProvider provider => (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));

        Assets.Scripts.inGame.grid.InGameGrid grid => (Assets.Scripts.inGame.grid.InGameGrid)SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.grid.InGameGrid));

        public override List<Block> innerBlocks => blocks;

        protected override void Awake()
        {
            base.Awake();

            // When the grid is already built, the apples are scheduled here with the same delayed
            // call that OnGridBuileComplete uses.
            if (grid.isBuildComplete)
            {
                CoroutineRunner.Instance.DelayedCall(GridBuildCompleteCall, 1);
            }
        }

        private void GridBuildCompleteCall()
        {
            var models = provider.modelBank.GetModels(typeof(AutoCollectingBlockModel));
            // Takes the first AutoCollectingBlockModel whose View string contains
            // "appleBlockView"; if none matches, apple is null.
            var apple = (models.Find((m) => (m as BlockModel).View.Contains("appleBlockView"))) as BlockModel;

            // The count is fixed at eight, so innerBlockParents and innerSprites each need at
            // least eight entries. Each sprite's order is innerBlockParents.Count - i: with eight
            // slots, the first apple gets 8 and the eighth gets 1.
            for (int i = 0; i < 8; i++)
            {
                var innerBlock = BlockFactory.createBlock(apple);
                innerBlock.transform.parent = innerBlockParents[i];
                innerBlock.transform.localPosition = Vector3.zero;

                //that elements need to be rendered from the bottom apple to the top
                flushedSprite = ((innerBlock.view as RebindableBlockView).SetSprite(innerSprites[i], innerBlockParents.Count - i));

                blocks.Add(innerBlock);
            }
        }

        /// <summary>
        /// Each call removes one apple, whatever the damage type, and always returns true. With
        /// three apples left, the third hit empties the list and starts destruction; a hit on an
        /// already empty basket destroys it directly.
        /// </summary>
        public override bool damage(Assets.scripts.inGame.blockChain.DamageType dmgType, bool makeCarpet = false)
        {
            if(blocks.Count > 0)
            {
                // The apple is damaged before its sprite is swapped to flushedSprite at order 0
                // and before it is dropped from the list.
                blocks[blocks.Count - 1].damage(dmgType);
                (blocks[blocks.Count - 1].view as RebindableBlockView).SetSprite(flushedSprite, 0);

                blocks.RemoveAt(blocks.Count - 1);

                if (blocks.Count <= 0)
                {
                    destroySelf(false);
                    // Stored for OnViewDestroyed, which decides on carpet generation once the view
                    // reports it is destroyed.
                    makeCarpetOnDestroy = makeCarpet;
                }
            }
            else
            {
                destroySelf(false);
            }

            

            return true;
        }

        private void MakeCarpet()
        {
            foreach (var block in _compositionBlocks.Keys)
            {
                block.cellPosition.TryGenerateCarpet();
            }
        }

        /// <summary>
        /// isSilent goes only to the view; the block's base destroySelf runs later, from
        /// OnViewDestroyed.
        /// </summary>
        public override void destroySelf(bool isSilent = false)
        {
            view.OnGameObjectDestroyed += OnViewDestroyed;
            ((AppleBasketBlockView)view).CloseAndDie(this, isSilent);
        }

        private void OnViewDestroyed(BlockView v)
        {
            v.OnGameObjectDestroyed -= OnViewDestroyed;
            base.destroySelf(false);

            // Carpet is attempted on the cell of every block in _compositionBlocks, and only when
            // the emptying hit asked for it.
            if (makeCarpetOnDestroy)
            {
                MakeCarpet();
            }
        }



        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
        }

        protected override void OnGridBuileComplete()
        {
            base.OnGridBuileComplete();

            CoroutineRunner.Instance.DelayedCall(GridBuildCompleteCall, 1);//delayed so that the pack sound and the basket destruction sounds don't play at the same time

            StartCoroutine(OpeningCoroutine());
        }

        /// <summary>
        /// After initialization, every composed block is made damageable.
        /// </summary>
        protected override void OnInitializationCompleteTrigger(Block targetBlock, bool status)
        {
            base.OnInitializationCompleteTrigger(targetBlock, status);

            foreach (var pair in CompositionBlocks)
            {
                pair.Key.isDamagable = true;
            }
        }

        IEnumerator OpeningCoroutine() 
        {
            while (ingameCycleController.CurrentInGameState <= AbstractInGameCycleController.InGameState.started)                               //wait until the preparation of the step has ended, opening during the step modifies a collection that is being enumerated
            {
                yield return null;
            }

            (view as AppleBasketBlockView).Open();
        }

    }
}
