/*
 * Links this grid block to child blocks at the cell positions listed in its composition model and
 * turns their damage into its own. Setup can be triggered from setBlockModel, Start, the
 * model-bank change event or the grid build event, but it only runs once the model, the model bank
 * and the finished grid are all present. It then subscribes to each child's damage and destroy
 * events and stores a remaining-hit counter for each child. When the model allows one damage per
 * step, _isDamaged blocks further hits until a game step or a boost completes. Destroying this
 * block also destroys the children it still holds.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.Helpers;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.grid;

namespace Assets.scripts.JewelBay.inGame.gridElement.blocks
{
    public class CompositeBlock : Block
    {
        protected int _stepCounter;
        /// <summary>
        /// Maps each linked child to the hits it can still pass on; its starting count is
        /// MaxDamagePerBlock at the same index as the child's trigger cell.
        /// </summary>
        protected Dictionary<Block, int> _compositionBlocks = new Dictionary<Block, int>();
        protected List<CellPosition> _compositionBLocksPositions = new List<CellPosition>();
        private CompositionBlockModel _compositionBlockModel;
        private BlockModelBank _blockModelBank;
        /// <summary>
        /// Block ids that count as parts, filled from the model's TriggerBlocks before the trigger
        /// cells are searched.
        /// </summary>
        private HashSet<int> _compositeBlockParts = new HashSet<int>();
        private float _lastDamageTime;
        /// <summary>
        /// Set after a limited hit and cleared by OnGameStep and OnBoostUsageCompleted, so at most
        /// one limited hit lands per step or boost.
        /// </summary>
        private bool _isDamaged;

        public AbstractInGameCycleController _inGameCycleController => (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
        public InGameGrid _grid => (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
        public ModelBankProvider _blocksModelBankProvider => (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));

        public virtual event Action<Block, bool> OnInitializationComplete;
        public event Action<Block, int> CompositePartDamageAction;

        public bool IsInitialized { get; private set; }
        public int Period { get; set; }
        public Dictionary<Block, int> CompositionBlocks => _compositionBlocks;
        
        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
            _compositionBlockModel = (CompositionBlockModel)blockModel;
            // This block is set up here as well as from Start and events because the model may
            // arrive after the bank and grid are ready; once IsInitialized is set, later calls
            // return early.
            InitializeBlockData(_blocksModelBankProvider, null);
        }

        public override void destroySelf(bool isSilent = false)
        {
            // Each subscription is removed before its child is destroyed, so the child's destroy
            // event cannot reach OnChildCompositeBlockDie, which removes entries from the
            // dictionary being looped over.
            foreach (var block in _compositionBlocks.Keys)
            {
                RemoveBlockSubscription(block);
                block.destroySelf(isSilent);
            }
            
            base.destroySelf(isSilent);
        }

        protected virtual void OnChildCompositeBlockDamage(Block block, bool makeCarpet = false)
        {
            // A child whose counter has reached zero no longer damages this block.
            if (_compositionBlocks[block] <= 0)
                return;

            if (_compositionBlockModel.IsOneDamagePerStep)
            {
                if (!_isDamaged)
                {
                    // Example: the counters are A=2, B=0 and C=1; a hit on A collects A and C,
                    // their counters drop to A=1 and C=0, and this block takes one damage.
                    var damagedBlocks = new List<Block>();
                    foreach (var keyValuePair in _compositionBlocks)
                    {
                        if (keyValuePair.Value <= 0)
                            continue;
                        damagedBlocks.Add(keyValuePair.Key);
                    }
                    
                    ApplyDamageFromElements(damagedBlocks);
                    _isDamaged = true;
                }
            }
            else
            {
                // Without the per-step limit, each child hit damages this block once and lowers
                // only that child's counter.
                damage(DamageType.Elements, makeCarpet);
                ApplyChildDamage(block);
            }
        }

        protected virtual void ApplyDamageFromElements(IEnumerable<Block> damagedBlocks)
        {
            foreach (var block in damagedBlocks)
            {
                ApplyChildDamage(block);
            }
            
            // This block takes a single damage per call, however many children were decremented.
            damage(DamageType.Elements, false);
        }

        private void ApplyChildDamage(Block block)
        {
            // Callers only pass children whose counter is above zero, so within this class a
            // counter stops at zero.
            _compositionBlocks[block]--;
            OnCompositeBlockPartDamage(block, _compositionBlocks[block]);
        }

        private bool ValidateDamage(Block block)
        {
            // Returns true only when the model does not limit damage to one per step.
            if (!_compositionBlockModel.IsOneDamagePerStep)
                return true;
            
            return false;
        }
        
        protected virtual void OnChildCompositeBlockDie(Block block, bool isSilent)
        {
            // Once its entry is removed, the dead child no longer reaches CompositionBlocks or the
            // cleanup loops.
            _compositionBlocks.Remove(block);
            RemoveBlockSubscription(block);
        }

        protected void RemoveBlockSubscription(Block block)
        {
            // Both the damage and the death handlers are attached during initialization and are
            // removed together here.
            block.damageEventWithCarpet -= OnChildCompositeBlockDamage;
            block.destroyEventHandler -= OnChildCompositeBlockDie;
        }
        
        protected virtual void Start()
        {
            _inGameCycleController.FinishStepEvent += OnFinishStepEvent;
            _inGameCycleController.BoostController.boostActionCompleteEvent += OnBoostUsageCompleted;

            // If the bank is not loaded yet, initialization is deferred to the bank change event.
            if (_blocksModelBankProvider.modelBank == null)
            {
                _blocksModelBankProvider.modelBankChangedEvent += InitializeBlockData;
            }
            else
            {
                _grid.BuildComplete += OnGridBuileComplete;
                InitializeBlockData(_blocksModelBankProvider, null);
            }
        }

        protected void OnDestroy()
        {
            if (_blocksModelBankProvider != null)
            {
                _blocksModelBankProvider.modelBankChangedEvent -= InitializeBlockData;
            }
            
            if (_inGameCycleController != null)
            {
                _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
                if (_inGameCycleController.BoostController != null)
                {
                    _inGameCycleController.BoostController.boostActionCompleteEvent -= OnBoostUsageCompleted;
                }
            }

            if (_grid != null)
            {
                _grid.BuildComplete -= OnGridBuileComplete;
            }

            foreach (var block in _compositionBlocks.Keys)
            {
                RemoveBlockSubscription(block);
            }
        }
        
        protected virtual void OnInitializationCompleteTrigger(Block targetBlock, bool status)
        {
            OnInitializationComplete?.Invoke(targetBlock, status);
        }
        
        private void InitializeBlockData(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            // Every setup path passes through this guard, so the work runs once and only after the
            // model, the bank and the grid build are all present.
            if (IsInitialized || modelBankProvider == null || modelBankProvider.modelBank == null || _compositionBlockModel == null || !_grid.isBuildComplete)
                return;
            
            _compositeBlockParts.UnionWith(_compositionBlockModel.TriggerBlocks);
            
            for (int i = 0; i < _compositionBlockModel.TriggerBlocksRows.Count; i++)
            {
                // The row, column and MaxDamagePerBlock lists are read at the same index, and the
                // row count drives the loop, so the three lists must have matching lengths.
                var cellPosition = _grid.GlobalGetCellPositionForced(_compositionBlockModel.TriggerBlocksColumns[i], _compositionBlockModel.TriggerBlocksRows[i]);
                Block firstBlock = null;
                // Only the first block in the cell whose id is a part gets linked.
                foreach (var block in GridOperationsHelper.GetCellPositionBlocksByIds(cellPosition, _compositeBlockParts, false))
                {
                    firstBlock = block;
                    break;
                }

                // When a trigger cell has no part block, this returns without setting
                // IsInitialized or raising the completion event.
                if (firstBlock == null)
                    return;
                
                firstBlock.damageEventWithCarpet += OnChildCompositeBlockDamage;
                firstBlock.destroyEventHandler += OnChildCompositeBlockDie;
                _compositionBlocks.Add(firstBlock, _compositionBlockModel.MaxDamagePerBlock[i]);
            }

            IsInitialized = true;
            OnInitializationCompleteTrigger(this, true);
        }

        protected virtual void OnCompositeBlockPartDamage(Block targetBLock, int childCounter)
        {
            CompositePartDamageAction?.Invoke(targetBLock, childCounter);
        }
        
        protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
        {
            // A step counts only while the game result is still unknown and the step came from a
            // grid modification.
            if (_inGameCycleController == null || _inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown ||
                intervention != AbstractInGameCycleController.UserIntervention.gridModification)
                return;

            OnGameStep();
        }

        protected virtual void OnBoostUsageCompleted(Boost b)
        {
            _isDamaged = false;
        }

        protected virtual void OnGridBuileComplete()
        {
            InitializeBlockData(_blocksModelBankProvider, null);
        }
        
        protected virtual void OnGameStep()
        {
            _isDamaged = false;
        }
    }
}
