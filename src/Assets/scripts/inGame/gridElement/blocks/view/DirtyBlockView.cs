/*
 * Shows a block that wraps a goal block and tints its sprite to the wrapped block's colour. When
 * generated, it wraps a new instance of the first target of the first block-collecting win
 * condition whose target has a basic coloured view. It also listens for found block chains. If its
 * own cell is in a found figure, every block of that figure is struck from the unexecuted
 * collection goals and given a normal death.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.gridElement.blocks.view;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
  public class DirtyBlockView : BlockView
  {
    [SerializeField]
    private Sprite[] colorBlocks = new Sprite[BlockModel.BASIC_COLORED_VIEWS.Length];
    
    private InGameGrid grid;

    private ShuffleInGameCycleController inGameCycleController;

    private void Start()
    {
      grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));

      inGameCycleController =
          (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));

      BlockChainDamager.OnFindBlockChains -= OnFindBlockChains;
      BlockChainDamager.OnFindBlockChains += OnFindBlockChains;

      UpdateView();
    }

    /// <summary>
    /// Only the first matching win condition is used: foundTarget ends the outer loop after one
    /// block is created and wrapped. A condition is checked only by its first target, and a
    /// non-coloured target is skipped.
    /// </summary>
    protected override void OnGeneratedEvent(Block b)
    {
      bool foundTarget = false;

      foreach (WinCondition winCondition in inGameCycleController.CurrentWinConditions)
      {
        WinConditionGetSomeBlock winConditionGetSomeBlock = winCondition as WinConditionGetSomeBlock;

        if (winConditionGetSomeBlock != null)
        {
          foreach (string view in BlockModel.BASIC_COLORED_VIEWS)
          {
            if (view == winConditionGetSomeBlock.TargetBlocks[0].View)
            {
              Block decoratedBlock = grid.blockFactory.createBlock(winConditionGetSomeBlock.TargetBlocks[0]);
              b.setDecoratedBlock(decoratedBlock);

              foundTarget = true;
              break;
            }
          }
        }

        if (foundTarget)
        {
          break;
        }
      }

      UpdateView();

      // Subscribed here as well as in Start; removed first so the handler is registered only once.
      BlockChainDamager.OnFindBlockChains -= OnFindBlockChains;
      BlockChainDamager.OnFindBlockChains += OnFindBlockChains;

      base.OnGeneratedEvent(b);
    }

    protected override void OnDestroyEvent()
    {
      BlockChainDamager.OnFindBlockChains -= OnFindBlockChains;

      base.OnDestroyEvent();
    }

    /// <summary>
    /// Handler for found chains. Nothing happens without a placed block or with an empty chain
    /// list.
    /// </summary>
    private void OnFindBlockChains(List<IShuffleFigure> target)
    {
      if (block == null || block.cellPosition == null || target == null || target.Count == 0)
      {
        return;
      }

      // Looks up the grid's own cell position for the block's global coordinates; each figure's
      // cell positions are tested against it.
      var targetCellPosition = grid.GlobalGetCellPositionForced(block.cellPosition.globalCol, block.cellPosition.globalRow);

      foreach (var shuffleFigure in target)
      {
        if (shuffleFigure.cellPositions.Contains(targetCellPosition))
        {
          foreach (var cellPosition in shuffleFigure.cellPositions)
          {
            if (cellPosition.cell == null || cellPosition.cell.block == null)
            {
              continue;
            }

            var targetBlock = cellPosition.cell.block;

            foreach (WinCondition winCondition in inGameCycleController.CurrentUnexecutedWinConditions)
            {
              WinConditionGetSomeBlock winConditionGetSomeBlock = winCondition as WinConditionGetSomeBlock;
              if (winConditionGetSomeBlock != null)
              {
                // For a dirty block, the wrapped block is the goal object, so the wrapped block is
                // struck from targets rather than the dirty wrapper.
                if (targetBlock.view is DirtyBlockView)
                {
                  winConditionGetSomeBlock.RemoveBlockFromTargets(targetBlock.decoratedBlock);
                }
                else
                {
                  winConditionGetSomeBlock.RemoveBlockFromTargets(targetBlock);
                }
              }
            }

            targetBlock.setNormalDeath();

            if (targetBlock.view is DirtyBlockView)
            {
              // Dirty blocks also get damageBypass after being marked for a normal death.
              targetBlock.damageBypass = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// Swaps the first renderer's sprite to the colour matching the wrapped block's view; without a
    /// wrapped block or a colour match, the base sprite stays.
    /// </summary>
    public override void UpdateView()
    {
      base.UpdateView();

      if (block != null && block.decoratedBlock != null)
      {
        for (int i = 0; i < BlockModel.BASIC_COLORED_VIEWS.Length; i++)
        {
          if (block.decoratedBlock.blockModel.View == BlockModel.BASIC_COLORED_VIEWS[i])
          {
            Sprites._spriteRendereres[0].sprite = colorBlocks[i];
            break;
          }
        }
      }
    }

  }
}
