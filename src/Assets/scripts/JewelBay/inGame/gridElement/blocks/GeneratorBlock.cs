/*
 * A generator block keeps a step counter that advances after each finished player move that
 * modifies the grid, and raises CounterAction every Period steps. setBlockModel seeds Step, Period
 * and TargetBlockId from the generator model. BankChanged turns the supported block models, each
 * narrowed by its optional mask, into a set of valid target model ids. GetAvailableCellPositions
 * uses such an id set to find unlocked cells holding a matching block. OnEnable and OnDisable tie
 * the block to the cycle controller's step event and to the model bank's change event.
 */
using System;
using System.Collections.Generic;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.Helpers;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{

	public class GeneratorBlock : Block
	{
        public event Action<int> CounterChanged;
	    public event Action<GeneratorBlock> CounterAction; 
	
        public InGameGrid Grid;
	    public List<BlockModelProvider> SupportedTargetBlocks;
        public List<BlockModelComparsionMaskProvider> BlockModelComparsionMasks;
        public BlockFactoryController BlockFactory;

	    public GridOperationsHelper _gridOperationsHelper;
        /// <summary>
        /// Resolved through SceneComponentProvider on every access rather than cached.
        /// </summary>
        public AbstractInGameCycleController _inGameCycleController { get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); } }
        
		public int Step { get;set; }
		public int Period { get;set; }
	    public int TargetBlockId { get; set; }
         
        protected BlockModel _targetBlock;
	    protected CrabGeneratorBlockModel _crabGeneratorBlock;
        protected HashSet<int> validTargetGenerationBlocksIds = new HashSet<int>();
	    public ModelBankProvider BlocksModelBankProvider { get { return (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)); } }

	    /// <summary>
	    /// Both this method and OnEnable call BankChanged, so the target id set is built whichever
	    /// of the model or the bank becomes available last.
	    /// </summary>
	    public override void setBlockModel(BlockModel crabBlockModel)
		{
			base.setBlockModel(crabBlockModel);

            _crabGeneratorBlock = (CrabGeneratorBlockModel)crabBlockModel;
		    Step = _crabGeneratorBlock.StartGenerationCounterValue;
		    Period = _crabGeneratorBlock.Period;
		    TargetBlockId = _crabGeneratorBlock.TargetBlock;

            if (BlocksModelBankProvider.modelBank != null)
	            BankChanged(BlocksModelBankProvider, null);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

		    _inGameCycleController.FinishStepEvent += OnFinishStepEvent;
            // Without a loaded bank, building waits for modelBankChangedEvent; otherwise it runs
            // at once.
            if (BlocksModelBankProvider.modelBank == null)
            {
                BlocksModelBankProvider.modelBankChangedEvent += BankChanged;
            }
		    else
		    {
                  BankChanged(BlocksModelBankProvider, null);
		    }
		}

	    protected override void OnDisable()
	    {
            if (BlocksModelBankProvider != null)
            BlocksModelBankProvider.modelBankChangedEvent -= BankChanged;

	        if (_inGameCycleController != null) {
	            _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
	        }
            base.OnDisable();
	    }

        /// <summary>
        /// Returns early until setBlockModel has supplied a generator model. SupportedTargetBlocks
        /// and BlockModelComparsionMasks are paired by index, and a missing or null mask at that
        /// index means no mask. Each pair expands, through the bank, to concrete models whose ids
        /// are merged into the set, and the set is cleared first so that a bank change rebuilds it.
        /// </summary>
        protected virtual void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            if (_crabGeneratorBlock == null)
                return;

            validTargetGenerationBlocksIds.Clear();

            var bank = modelBankProvider.modelBank as BlockModelBank;
            _targetBlock = modelBankProvider.modelBank.getModelById(TargetBlockId) as BlockModel;

            for (int i = 0; i < SupportedTargetBlocks.Count; i++)
            {
                var mask = BlockModelComparsionMasks != null && BlockModelComparsionMasks.Count - 1 >= i
                               && BlockModelComparsionMasks[i] != null
                               ? (BlockModelComparsionMask)BlockModelComparsionMasks[i].GetModel(typeof(BlockModelComparsionMask))
                               : null;

                var models = bank.GetBlockModelsFromBank(SupportedTargetBlocks[i].Model as BlockModel, mask);

                for (int j = 0; j < models.Count; j++)
                {
                    validTargetGenerationBlocksIds.Add(models[j].Id);
                }
            }
        }

		protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
		{
		    // Counting only happens while the game result is still unknown and the step actually
		    // modified the grid.
		    if (_inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown || 
                intervention != AbstractInGameCycleController.UserIntervention.gridModification)
		        return;

			// The wrap happens before the check, so a Step equal to Period fires. With Period 3
			// and a start value of 0, the action fires on steps 1 and 4. With a start value of 2,
			// it fires on step 2. A Period of 0 forces Step to 0, so the action fires on every
			// step.
			Step = Period == 0 ? 0 : Step % Period;

			if (Step == 0)
				ApplyCounterAction();

			Step++;
            OnCounterChanged(Step);
		}

        protected virtual void ApplyCounterAction()
        {
            if (CounterAction != null) CounterAction(this);
        }

        /// <summary>
        /// Returns an empty set when there is no current sector. Cells that fail
        /// IsOperableCellPosition are skipped, and so is the position held in cellPosition.
        /// </summary>
        protected virtual HashSet<CellPosition> GetAvailableCellPositions(HashSet<int> modelsIds)
		{
            HashSet<CellPosition> availableCellPositionHashSet = new HashSet<CellPosition>();

            if (Grid.currentSector == null)
                return availableCellPositionHashSet;

            List<CellPosition> cellPositionList = Grid.currentSector.unlockedCellPositionList;
			
			for (int i = cellPositionList.Count - 1; i >= 0; i--)
			{
                if (!GridOperationsHelper.IsOperableCellPosition(cellPositionList[i]) || cellPositionList[i] == cellPosition)
                    continue;

			    Block tempBlock = cellPositionList[i].cell.block;

			    // Walks the decorator chain, so a matching block wrapped under other blocks still
			    // qualifies the cell. The walk stops at the first match.
			    while (tempBlock != null)
			    {
			        if (modelsIds.Contains(tempBlock.blockModel.Id))
			        {
			            availableCellPositionHashSet.Add(cellPositionList[i]);
			            break;
			        }

			        tempBlock = tempBlock.decoratedBlock;
			    }
			}

            return availableCellPositionHashSet;
        }

        protected virtual void OnCounterChanged(int counter)
		{
			if (CounterChanged == null) 
				return;

			CounterChanged(counter);
		}
	}
}
