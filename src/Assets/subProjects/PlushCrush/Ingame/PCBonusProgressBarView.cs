/*
 * Drives a progress bar toward the level's first required win condition. Start launches Init,
 * which polls each frame until the cycle controller exposes the level, then reads the target block
 * id and count. It subscribes to destroy events of matching blocks already on the grid, including
 * decorated layers, and to blocks the factory creates later. Each destroy unsubscribes that block
 * and advances the bar by one step of the target amount. OnDestroy detaches the factory handler
 * and every tracked block handler.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCBonusProgressBarView : MonoBehaviour
  {
    public UIProgressBar bar;
    public Transform _circleBar;
    public InGameGrid grid;
    public BlockFactoryController blockFactory;
    public ResourceViewFactoryMap ResourceViewFactory;
    public UIGrid RewardsGrid;

    /// <summary>
    /// A value of -1 means no required condition was found, so Init stops early and attaches no
    /// handlers.
    /// </summary>
    protected int _targetBlockModelId = -1;
    protected int _targetAmount;
    protected int _targetsCollected;

    protected List <Block> _targetBlocks;

    public AbstractInGameCycleController ingameCycleController
    {
      get
      {
        return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
      }
    }

    protected void Start()
    {
      StartCoroutine(Init());
    }

    protected IEnumerator Init()
    {
      bar.value = 0;

      LvlModel lvlModel = null;
      while (lvlModel == null)
      {
        lvlModel = ingameCycleController.CurrentLvl;
        yield return null;
      }

      foreach (WinConditionModel winConditionModel in lvlModel.InGame.WinConditionModels)
      {
        if (winConditionModel.Required)
        {
          // The cast expects the first required condition to be a BlockWinConditionModel; any
          // other type throws an InvalidCastException here.
          _targetBlockModelId = ((BlockWinConditionModel)winConditionModel).TargetBlock;
          _targetAmount = ((BlockWinConditionModel)winConditionModel).TargetBlockCount;
          break;
        }
      }

      if (_targetBlockModelId == -1)
      {
        Debug.LogError("No target block found, progress bar will not update");
        yield break;
      }

      _targetBlocks = new List<Block>();
      blockFactory.onCreateBlockEvent += onCreateBlockEvent;

      List<CellPosition> cellPositions = grid.currentSector.allCellPositionList;
      for (int i = cellPositions.Count - 1; i >= 0; i--)
      {
        CellPosition cellPosition = cellPositions[i];
        if (cellPosition.cell != null)
        {
          // Walks the decorator chain so that a target wrapped in other block layers is still
          // subscribed.
          for (Block block = cellPosition.cell.block; block != null; block = block.decoratedBlock)
          {
            if (block.blockModel.Id == _targetBlockModelId)
              SubscribeBlock(block);
          }
        }
      }

      ShowRewards(lvlModel);
    }

    protected void ShowRewards(LvlModel currentLevel)
    {
      if (RewardsGrid == null)
        return;

      ResourceViewFactory.BuildModificationView(currentLevel.WinModifications, RewardsGrid.transform);
      RewardsGrid.Reposition();
    }

    protected void SubscribeBlock(Block block)
    {
      block.destroyEventHandler += onBlockDestroyEvent;
      _targetBlocks.Add(block);
    }

    protected void UpdateBar()
    {
      _targetsCollected += 1;
      // Example: with a target of 20, the fifth destroy gives 5 / 20 = 0.25, which rotates the
      // circle to -45 degrees.
      bar.value = (float)_targetsCollected / (float)_targetAmount;

      if (_circleBar != null)
      {
        _circleBar.eulerAngles = new Vector3(_circleBar.eulerAngles.x, _circleBar.eulerAngles.y, bar.value * -180);
      }
    }

    //NOTE: this assumes there's single target model
    //change to List<int> and Dictionary <int, bool> if there are multiple targets
    public void onCreateBlockEvent(Block block)
    {
      if (block.blockModel.Id == _targetBlockModelId)
      {
        SubscribeBlock(block);
      }
    }

    public void onBlockDestroyEvent(Block block, bool whatever)
    {
      // Unsubscribing first stops a block from being counted twice if its destroy event fires
      // again.
      block.destroyEventHandler -= onBlockDestroyEvent;
      UpdateBar();
    }

    protected void OnDestroy()
    {
      blockFactory.onCreateBlockEvent -= onCreateBlockEvent;
      // Init may have exited before creating the list, in which case no block handlers exist to
      // remove.
      if (_targetBlocks == null)
        return;
      _targetBlocks.ForEach(block => block.destroyEventHandler -= onBlockDestroyEvent);
      _targetBlocks.Clear();
    }
  }
}
