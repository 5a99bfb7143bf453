/*
 * Moves a movable block's view with a LeanTween tween whenever the model raises MoveAction. The
 * handler is attached in setModel and removed in OnDisable.
 */
using Assets.scripts.JewelBay.inGame.gridElement.blocks;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
   public class MovableBlockView : BlockView
   {
      /// <summary>
      /// Tween length in seconds.
      /// </summary>
      public float _movingDuration = 0f;
      
      protected MovableBlock _movableBlock;

      public override void setModel(Block block)
      {
         base.setModel(block);
         // A block that is not a MovableBlock leaves the field null and gets no move handling.
         this._movableBlock = block as MovableBlock;
         if (_movableBlock != null)
         {
            _movableBlock.MoveAction += OnBlockMoving;
         }
      }

      protected override void OnDisable()
      {
         base.OnDisable();
         if (_movableBlock != null)
         {
            _movableBlock.MoveAction -= OnBlockMoving;
         }
      }

      /// <summary>
      /// Method for move body of view between specific positions.
      /// </summary>
      /// <param name="block">Moving block;</param>
      /// <param name="sourcePosition">source position</param>
      /// <param name="targetPosition">target position</param>
      protected virtual void OnBlockMoving(MovableBlock block, CellPosition sourcePosition, CellPosition targetPosition)
      {
         // Snaps to the source and cancels any running tween on this object first, so each move
         // starts from its source and does not compete with an unfinished one.
         gameObject.transform.position = sourcePosition.gameObject.transform.position;
         LeanTween.cancel(gameObject);
         LeanTween.move(gameObject, targetPosition.gameObject.transform.position, _movingDuration)
            .setEase(LeanTweenType.linear);
      }
      
   }
}
