/*
 * Animates a character block and reports back to it. An appearance scales the view up from zero at
 * the start cell. A move tweens the view to the target cell. Both take 0.5 seconds and register
 * that time with the cycle controller through ConfirmActivityFor. currentTargetCellPos is non-null
 * while an animation runs, and its completion callback calls OnCharacterAppeared or
 * OnMoveCompleted on the block.
 */
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;

using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    public class CharacterBlockView : BlockView
    {

        protected CharacterBlock characterBlock;

        /// <summary>
        /// Non-null while an appear or move animation runs; StartMoving rejects new moves during
        /// that time.
        /// </summary>
        protected CellPosition currentTargetCellPos;

        protected BaseInGameCycleController ingameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }

        public override void setModel(Block block)
        {
            base.setModel(block);
            characterBlock = block as CharacterBlock;
            currentTargetCellPos = null;
            characterBlock.CharacterReadyToMove += StartMoving;
        }


        public void StartMoving(CharacterBlock cb, CellPosition targetCellPos)
        {
            // A rejected request while busy does not call back the block, so the block's own state
            // is left as it was.
            if (currentTargetCellPos != null)
            {
                Debug.LogErrorFormat("Character is already moving to {0} | c: {1} ({2}) r: {3} ({4}) ",
                    currentTargetCellPos, currentTargetCellPos.currentSectorLocalCol, currentTargetCellPos.globalCol,
                    currentTargetCellPos.currentSectorLocalRow, currentTargetCellPos.globalRow);
                return;
            }

            if (targetCellPos == null || targetCellPos.cell == null || targetCellPos.cell.block != null)
            {
                Debug.LogErrorFormat("Invalid targetCellPos for character: cp {0} | c {1} ({2}) r: {3} ({4})",
                    targetCellPos,
                    targetCellPos != null ? targetCellPos.currentSectorLocalCol : -1,
                    targetCellPos != null ? targetCellPos.globalCol : -1,
                    targetCellPos != null ? targetCellPos.currentSectorLocalRow : -1,
                    targetCellPos != null ? targetCellPos.globalRow : -1);
                // currentTargetCellPos is still null here, so the block receives null and releases
                // the target it had locked.
                OnStopMoving();
                return;
            }

            if (!targetCellPos.IsLock)
            {
                Debug.LogErrorFormat("targetCellPos is not locked, strange things can happen: cp {0} | c {1} ({2}) r : {3} ({4})",
                    targetCellPos, targetCellPos.currentSectorLocalCol, targetCellPos.globalCol,
                    targetCellPos.currentSectorLocalRow, targetCellPos.globalRow);
            }

            currentTargetCellPos = targetCellPos;

            PlayMoveAnim();
        }

        public void StartAppAnim(CellPosition targetCellPos)
        {
            currentTargetCellPos = targetCellPos;
            PlayAppAnim();
        }

        protected void PlayAppAnim()
        {
            // The view is placed on the cell, shrunk to zero and scaled to full size. OnAppeared
            // follows when the tween completes.
            float animDuration = 0.5f;

            transform.position = currentTargetCellPos.transform.position;
            transform.localScale = Vector2.zero;

            LeanTween.scale(gameObject, Vector2.one, animDuration)
                .setOnComplete(OnAppeared);

            ingameCycleController.ConfirmActivityFor(animDuration);
        }

        protected void PlayMoveAnim()
        {
            float animDuration = 0.5f;

            LeanTween.move(gameObject, currentTargetCellPos.transform.position, animDuration)
                .setOnComplete(OnStopMoving);

            ingameCycleController.ConfirmActivityFor(animDuration);

        }

        protected void OnAppeared()
        {
            // Cleared before the callback, because the block may start its next move synchronously
            // from OnCharacterAppeared.
            currentTargetCellPos = null;
            transform.localPosition = Vector3.zero;
            characterBlock.OnCharacterAppeared();
        }

        protected void OnStopMoving()
        {
            // The target is copied and the field cleared before the callback, because
            // OnMoveCompleted can call StartMoving again at once, and a non-null field would
            // reject that move.
            CellPosition temp = currentTargetCellPos;
            currentTargetCellPos = null;
            gameObject.transform.localPosition = Vector3.zero;
            characterBlock.OnMoveCompleted(temp);
        }

        public override void destroySelf()
        {
            characterBlock.CharacterReadyToMove -= StartMoving;
            base.destroySelf();
        }
    }
}
