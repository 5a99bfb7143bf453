/*
 * Spreads plague blocks over the grid after each player move that changes it. Its settings come
 * from a PlagueGeneratorCellModel: generator block ids, plague block ids and a stack of models to
 * create. The ids a plague may overwrite come from the supported views and filter masks. Once the
 * grid is built, it tracks existing plague and generator blocks and listens to their destroy and
 * damage events. A hit during a step cancels that step's spread; otherwise one new plague block is
 * placed next to a random plague block, or failing that next to a generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.JewelBay.Helpers;
using UnityEngine;
using Vexe.Runtime.Extensions;

namespace Assets.scripts.JewelBay.inGame.gridElement.cells {

  public class PlagueGeneratorCell : Cell {
    /// <summary>
    /// View names resolved through the model bank into _supportedBlocks, which together with the
    /// filter masks decide which block ids a plague may overwrite.
    /// </summary>
    [SerializeField] private List<string> supportedBlocksViews;
    public List<BlockModelComparsionMaskProvider> _supportedBlocksFilterMasks;
    public GridOperationsHelper _gridOperations;
    public GridOperationsHelper _gridOperationsHelper;

    /// <summary>
    /// Models a new plague block is picked from, one entry per id in the model's PlagueBlockStack.
    /// </summary>
    private readonly List<BlockModel> _createdBlockModels = new List<BlockModel>();
    /// <summary>
    /// Tracked blocks whose id is in DynamicTriggerBlocks, each subscribed to destroyEventHandler.
    /// </summary>
    private readonly HashSet<Block> _existsPlagueBlocks = new HashSet<Block>();
    /// <summary>
    /// Tracked blocks whose id is in StaticTriggerBlocks, each subscribed to damageEventHandler.
    /// </summary>
    private readonly HashSet<Block> _existsPlagueGeneratorsBlocks = new HashSet<Block>();
    /// <summary>
    /// Ids a neighbour's block must have to be replaced by a new plague block.
    /// </summary>
    protected HashSet<int> validBlocksIds = new HashSet<int>();
    private  List<BlockModel> _supportedBlocks= new List<BlockModel>();
    private PlagueGeneratorCellModel _plagueGeneratorCellModel;
    protected int _stepCounter;

    private HashSet<int> _plagueGenerators;
    private HashSet<int> _plagueBlocks;
    /// <summary>
    /// Set by generator damage or a non-silent plague destruction; the next grid-modifying step
    /// clears it instead of spreading.
    /// </summary>
    private bool _isGotDamage;

    private AbstractInGameCycleController _inGameCycleController;
    private InGameGrid _grid;
    private BlockModelBankProvider _blocksModelBankProvider;
    private BlockFactoryController _blockFactory;
    private BlockModelBankProvider blockModelBankProvider;


    /// <summary>
    /// The supported models must be filled before the ids are computed. The grid holds no block yet
    /// here: Start tracks its plague blocks once the grid is built.
    /// </summary>
    public override void SetCellModel(CellModel cellModel) {
      base.SetCellModel(cellModel);
      FillSupportedMovableBlocks();
      _plagueGeneratorCellModel = (PlagueGeneratorCellModel) cellModel;
      InitializeGeneratorData(_blocksModelBankProvider, null);
    }
    /// <summary>
    /// Walks the view names from last to first, so _supportedBlocks holds them in reverse order; a
    /// bank that is not a BlockModelBank leaves the list unchanged.
    /// </summary>
    protected void FillSupportedMovableBlocks() {
      BlockModelBank modelBank = blockModelBankProvider.modelBank as BlockModelBank;
      if (modelBank == null) {
        return;
      }
      // Clearing keeps repeated calls from SetCellModel and InitializeGeneratorData from adding
      // each model twice.
      _supportedBlocks.Clear();
      for (int i = supportedBlocksViews.Count - 1; i >= 0; i--) {
        BlockModel model = modelBank.GetModelByView(supportedBlocksViews[i]);
        _supportedBlocks.Add(model);
      }
    }


    protected override void RegisterComponents() {
      base.RegisterComponents();
      blockModelBankProvider = (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
      // The explicit cast throws if the registered controller is not a
      // ShuffleInGameCycleController.
      _inGameCycleController = (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
      _grid = (InGameGrid) SceneComponentProvider.GetComponent(typeof(InGameGrid));
      _blocksModelBankProvider = (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
      _blockFactory = (BlockFactoryController) SceneComponentProvider.GetComponent(typeof(BlockFactoryController));
    }

    protected void Start() {
      _inGameCycleController.FinishStepEvent += OnFinishStepEvent;
      // The plague blocks are tracked once the grid is filled with its blocks (and the bank loaded).
      if (_grid.isBuildComplete) {
        OnGridBuildComplete();
      } else {
        _grid.BuildComplete += OnGridBuildComplete;
      }
    }

    private void OnGridBuildComplete() {
      // Removing the handler keeps this a one-time call; this is the setup pass that finds blocks,
      // because the grid is filled by now.
      _grid.BuildComplete -= OnGridBuildComplete;
      InitializeGeneratorData(_blocksModelBankProvider, null);
    }

    protected void OnDestroy() {
      if (_grid != null) {
        _grid.BuildComplete -= OnGridBuildComplete;
      }
      if (_inGameCycleController != null) {
        _inGameCycleController.FinishStepEvent -= OnFinishStepEvent;
      }
      CleanUpResource();
      base.OnDisable();
    }

    /// <summary>
    /// Returns without change until a provider with a loaded bank exists; otherwise it refills the
    /// supported models, recomputes validBlocksIds and rebuilds tracking through SetModelData.
    /// </summary>
    private void InitializeGeneratorData(ModelBankProvider modelBankProvider, ModelBank modelBank) {
      if (modelBankProvider == null || modelBankProvider.modelBank == null) {
        return;
      }
      BlockModelBank blockModelBank = modelBankProvider.modelBank as BlockModelBank;
      FillSupportedMovableBlocks();
      validBlocksIds = GridOperationsHelper.GetBlocksByMask(blockModelBank, _supportedBlocks, _supportedBlocksFilterMasks);
      SetModelData(_plagueGeneratorCellModel, blockModelBank);
    }

    private void SetModelData(PlagueGeneratorCellModel plagueGeneratorCellModel, BlockModelBank blockModelBank) {
      if (plagueGeneratorCellModel == null || blockModelBank == null) {
        return;
      }
      // Clearing first makes the second setup replace, not double, the subscriptions and lists.
      CleanUpResource();
      _plagueGenerators = new HashSet<int>(plagueGeneratorCellModel.StaticTriggerBlocks);
      _plagueBlocks = new HashSet<int>(plagueGeneratorCellModel.DynamicTriggerBlocks);

      // Repeated ids stay as repeated entries; an id whose model is not a BlockModel adds null.
      foreach (int blockId in plagueGeneratorCellModel.PlagueBlockStack) {
        _createdBlockModels.Add(blockModelBank.getModelById(blockId) as BlockModel);
      }

      // A block id found in both sets is handled as a generator, since AddPlagueBlock checks
      // generators first.
      GridOperationsHelper.GetBlocksByIds(_grid, _plagueBlocks, false)
                  .Foreach(AddPlagueBlock);
      
      GridOperationsHelper.GetBlocksByIds(_grid, _plagueGenerators, false)
                  .Foreach(x => AddPlagueBlock(x));
    }
    

    private void CleanUpResource() {
      UnsubscripeFromPlagueBlocksEvents();
      _existsPlagueBlocks.Clear();
      _createdBlockModels.Clear();
      _existsPlagueGeneratorsBlocks.Clear();
    }

    /// <summary>
    /// Runs only while the game is undecided and the step changed the grid. Example: a move that
    /// damages a generator sets _isGotDamage, so this step creates nothing and clears the flag; the
    /// next move with no hit spreads one block.
    /// </summary>
    protected virtual void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention) {
      if (_inGameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown || intervention != AbstractInGameCycleController.UserIntervention.gridModification) {
        return;
      }
      if (_isGotDamage || _existsPlagueBlocks.Count == 0 && _existsPlagueGeneratorsBlocks.Count == 0) {
        _isGotDamage = false;
        return;
      }
      // At most one block per step: generators are tried only when no tracked plague block has a
      // valid neighbour.
      if (GeneratePlagueBlock(_existsPlagueBlocks)) {
        return;
      }
      GeneratePlagueBlock(_existsPlagueGeneratorsBlocks);
    }

    /// <summary>
    /// Needs SetModelData to have built both id sets; a block whose id is in neither set is not
    /// tracked.
    /// </summary>
    public void AddPlagueBlock(Block block) {
       if (block == null) {
        return;
      }
       
      if (_plagueGenerators.Contains(block.blockModel.Id)) {
        _existsPlagueGeneratorsBlocks.Add(block);
        block.damageEventHandler += OnPlagueBlockDamaging;
      } else if (_plagueBlocks.Contains(block.blockModel.Id)) {
        _existsPlagueBlocks.Add(block);
        block.destroyEventHandler += PlagueBlockDestroyed;
      }
    }

    public void UnsubscripeFromPlagueBlocksEvents() {
      foreach (var plagueBlock in _existsPlagueBlocks) {
        if (plagueBlock == null) {
          continue;
        }
        plagueBlock.destroyEventHandler -= PlagueBlockDestroyed;
      }
      foreach (var plagueBlock in _existsPlagueGeneratorsBlocks) {
        if (plagueBlock == null) {
          continue;
        }
        plagueBlock.damageEventHandler -= OnPlagueBlockDamaging;
      }
    }


    private void PlagueBlockDestroyed(Block plagueBlock, bool isSilent) {
      if (!_plagueGeneratorCellModel.DynamicTriggerBlocks.Contains(plagueBlock.blockModel.Id)) {
        return;
      }
      // Only a non-silent destruction counts as damage, so silently removed plague blocks do not
      // cancel the spread.
      _existsPlagueBlocks.Remove(plagueBlock);
      if (!isSilent) {
        OnPlagueBlockDamaging(plagueBlock);
      }
    }

    private void OnPlagueBlockDamaging(Block sourceBlock) {
      _isGotDamage = true;
    }

    /// <summary>
    /// Tries the blocks, and each block's orthogonal neighbours, in orders from CDRandom; the first
    /// operable neighbour whose block id is in validBlocksIds gets a plague block. Returns false
    /// for an empty set or when no neighbour qualifies.
    /// </summary>
    private bool GeneratePlagueBlock(HashSet<Block> blocks) {
      if (blocks.Count == 0) {
        return false;
      }
      var array = new Block[blocks.Count];
      blocks.CopyTo(array);
      Block[] randomBlock = CDRandom.GetRandomElements(blocks.Count, array);
      foreach (Block block in randomBlock) {
        CellPosition blockPosition = block.cellPosition;
        if (!GridOperationsHelper.IsOperableCellPosition(blockPosition)) {
          continue;
        }

        int neighbourCount;
        // Only the first neighbourCount entries of the buffer are valid, e.g. a corner cell gives
        // neighbourCount 2.
        CellPosition[] buffer = _grid.GetOrthogonalNeighbourCellPositions(blockPosition, out neighbourCount);
        CellPosition[] correctBuffer = new CellPosition[neighbourCount];
        Array.Copy(buffer, correctBuffer, neighbourCount);
        CellPosition[] randomCellPosition = CDRandom.GetRandomElements(correctBuffer.GetLength(0), correctBuffer);
        foreach (CellPosition cellPosition in randomCellPosition) {
          // Short-circuiting reads the neighbour's block only after the position passes the
          // operable check.
          if (!GridOperationsHelper.IsOperableCellPosition(cellPosition) ||
              !validBlocksIds.Contains(cellPosition.cell.block.blockModel.Id)) {
            continue;
          }
          CreatePlagueBlock(cellPosition);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// With an empty _createdBlockModels nothing is made, although GeneratePlagueBlock still
    /// returns true.
    /// </summary>
    protected virtual void CreatePlagueBlock(CellPosition cellPosition) {
      BlockModel[] modelCollection = CDRandom.GetRandomElements(1, _createdBlockModels.ToArray());
      BlockModel resultModel = modelCollection.Length > 0 ? modelCollection[0] : null;
      if (resultModel == null) {
        return;
      }
      Block newBlock = _blockFactory.createBlock(resultModel);
      GridOperationsHelper.InsertBlock(cellPosition, newBlock, null); 
      // Tracking the new block lets it spread in a later step if its id is a plague or generator
      // id.
      AddPlagueBlock(newBlock);
    }
  }
}
