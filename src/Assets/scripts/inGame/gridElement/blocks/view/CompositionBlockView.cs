/*
 * Drives the animator of a composite block whose parts each have their own life count. Once the
 * model reports it is initialized, the parts are ordered by position and each gets numbered
 * animator parameter names, with its life count written at once. Later damage to a part writes the
 * new count and fires that part's damage trigger. Destruction fires a trigger that hides every
 * part.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using Assets.scripts.JewelBay.inGame.gridElement.blocks;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class CompositionBlockView : BlockView
    {
        /// <summary>
        /// Serialized and read only for its width when ranking parts, so it must be assigned.
        /// </summary>
        [SerializeField]
        private InGameGrid grid;
        
        protected CompositeBlock _compositeBlock;

        /// <summary>
        /// Maps each part to its parameter names, numbered from 1 in sorted order; the two maps are
        /// filled together.
        /// </summary>
        protected Dictionary<Block, string> _childsBlocksLifeTriggers = new Dictionary<Block, string>();
        protected Dictionary<Block, string> _childsBlocksDamageTriggers = new Dictionary<Block, string>();
        
        protected const string childBlockLifeTrigger = "lifeCountPart";
        protected const string childBlockDamageTrigger = "daamgePart";
        protected const string hideAllNeedles = "hideAllNeedles";
        
        /// <summary>
        /// A null block is ignored. The maps are cleared so a reused view drops the parts of its
        /// previous model. If the model is already initialized, the names are built now; otherwise
        /// they are built when its OnInitializationComplete event fires.
        /// </summary>
        public override void setModel(Block block)
        {
            if (block == null)
            {
                return;
            }
            
            _compositeBlock = (CompositeBlock) block;
            base.setModel(block);
            _childsBlocksLifeTriggers.Clear();
            _childsBlocksDamageTriggers.Clear();
            
            if (_compositeBlock.IsInitialized)
            {
                OnInitializationComplete(block, true);
                return;
            }
            _compositeBlock.OnInitializationComplete += OnInitializationComplete;
        }

        /// <summary>
        /// Removing the handler does nothing when this was called directly from setModel. With
        /// three parts, the first in sorted order gets lifeCountPart1 and daamgePart1, and the
        /// third gets lifeCountPart3 and daamgePart3.
        /// </summary>
        private void OnInitializationComplete(Block block, bool status)
        {
            _compositeBlock.OnInitializationComplete -= OnInitializationComplete;
            int i = 1;
            var sortedBlocks = SortSubBlocks(_compositeBlock.CompositionBlocks.Keys);
            foreach (var childBlock in sortedBlocks)
            {
                if (!_childsBlocksLifeTriggers.ContainsKey(childBlock))
                {
                    _childsBlocksLifeTriggers.Add(childBlock, childBlockLifeTrigger + i);
                }

                animator.SetInteger(childBlockLifeTrigger + i, _compositeBlock.CompositionBlocks[childBlock]);
                if (!_childsBlocksDamageTriggers.ContainsKey(childBlock))
                {
                    _childsBlocksDamageTriggers.Add(childBlock, childBlockDamageTrigger + i);
                }

                i++;
            }
        }

        /// <summary>
        /// Parts that are null, have no position or sit on a locked position are left out and get
        /// no parameters. Rank is row * width + (width - column), sorted from high to low. With
        /// width 8, row 1 column 2 ranks 14 and comes before row 0 column 0 at 8; within one row,
        /// smaller columns come first.
        /// </summary>
        private List<Block> SortSubBlocks(IEnumerable<Block> _subBlocks)
        {
            var sortedChildBlock = new List<Block>();

            var subBlockPositions = new Dictionary<Block, CellPosition>();
            
            foreach (var subBlock in _subBlocks)
            {
                if (subBlock != null && subBlock.cellPosition != null && !subBlock.cellPosition.IsLock)
                {
                    subBlockPositions.Add(subBlock, subBlock.cellPosition);
                    sortedChildBlock.Add(subBlock);
                }
            }

            sortedChildBlock.Sort((block1, block2) =>
            {
                var pos1 = subBlockPositions[block1];
                var pos2 = subBlockPositions[block2];
                var rang1 = pos1.currentSectorLocalRow * grid.width + (grid.width - pos1.currentSectorLocalCol);
                var rang2 = pos2.currentSectorLocalRow * grid.width + (grid.width - pos2.currentSectorLocalCol);
                return rang2 - rang1;
            });

            return sortedChildBlock;
        }
        
        /// <summary>
        /// _compositeBlock is dereferenced here, so it must be assigned before this runs.
        /// </summary>
        protected override void subscribeOnModelEvents()
        {
            base.subscribeOnModelEvents();
            _compositeBlock.CompositePartDamageAction += OnCompositeBLockPartDamage;
        }
        
        protected override void unsubscribeOnModelEvents()
        {
            base.unsubscribeOnModelEvents();
            _compositeBlock.CompositePartDamageAction -= OnCompositeBLockPartDamage;
        }

        /// <summary>
        /// Damage to a part without parameter names, such as one left out by SortSubBlocks, is
        /// ignored; the life integer is written before the trigger fires.
        /// </summary>
        protected virtual void OnCompositeBLockPartDamage(Block block, int lifeCount)
        {
            string damageTrigger;
            string lifeTrigger;
            if(_childsBlocksDamageTriggers.TryGetValue(block, out damageTrigger) && _childsBlocksLifeTriggers.TryGetValue(block, out lifeTrigger))
            {
                animator.SetInteger(lifeTrigger, lifeCount);
                animator.SetTrigger(damageTrigger);
            }
        }
        
        protected override void OnDestroyEvent()
        {
            base.OnDestroyEvent();
            animator.SetTrigger(hideAllNeedles);
        }

        /// <summary>
        /// Drops the model reference after the base disable handling.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _compositeBlock = null;
        }
    }
}
