/*
 * Finds the world point a block or cell animation should fly to when that element counts toward an
 * unfinished win condition. Both overloads scan the cycle controller's unexecuted win conditions,
 * take the anchor of the first condition that accepts the model, and return the anchor's position.
 * When the anchor and the view are on different layers, the point is projected to screen space
 * through the anchor layer's camera and back to world space through the view layer's camera, with
 * z set to 0. With no controller the result is the zero vector; with no matching condition it is a
 * vector of NaN.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame
{
    public static class WinConditionAnimTargetManager
    {
        /// <summary>
        /// Looked up from SceneComponentProvider on every access rather than cached, so it is null
        /// whenever no BaseInGameCycleController is registered.
        /// </summary>
        static BaseInGameCycleController ingameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }

        public static Vector3 GetTargetForAnim(BlockModel blockModel, BlockView blockView)
        {
            if (ingameCycleController == null)
            {
                return Vector3.zero;
            }

            Transform anchor = null;

            // Only the first accepting WinConditionGetSomeBlock is used; any later matching
            // conditions are ignored.
            foreach (var winCondition in ingameCycleController.CurrentUnexecutedWinConditions)
            {
                if (winCondition is WinConditionGetSomeBlock)
                {
                    var t = winCondition as WinConditionGetSomeBlock;
                    if (t.IsValidBlockForTarget(blockModel))
                    {
                        anchor = t.blockAnchor;
                        break;
                    }
                }
            }

            if (anchor == null)
            {
                // All-NaN components mark "no condition wants this block", which is different from
                // the zero vector returned when there is no controller.
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }

            if (anchor.gameObject.layer == blockView.gameObject.layer)
            {
                return anchor.position;
            }
            else
            {
                // Each layer is drawn by its own camera, so the anchor is first projected to the
                // screen by its layer's camera, then unprojected by the block layer's camera with
                // a depth argument of 0.
                var cameraForScreenToWorldPoint = NGUITools.FindCameraForLayer(anchor.gameObject.layer);
                var cameraForWorldToScreenPoint = NGUITools.FindCameraForLayer(blockView.gameObject.layer);
                var coord = cameraForWorldToScreenPoint.ScreenToWorldPointForPerspectiveCamera(cameraForScreenToWorldPoint.WorldToScreenPoint(anchor.position), 0);

                // The Z coordinate is dropped so the target lies on the z = 0 plane of the block's
                // world.
                coord.z = 0;

                return coord;
            }

        }

        /// <summary>
        /// Mirrors the block overload but matches WinConditionGetSomeCell through
        /// IsValidCellForTarget, still reading that condition's blockAnchor field.
        /// </summary>
        public static Vector3 GetTargetForAnim(CellModel cellModel, CellView cellView)
        {
            if (ingameCycleController == null)
            {
                return Vector3.zero;
            }

            Transform anchor = null;

            foreach (var winCondition in ingameCycleController.CurrentUnexecutedWinConditions)
            {
                if (winCondition is WinConditionGetSomeCell)
                {
                    var t = winCondition as WinConditionGetSomeCell;
                    if (t.IsValidCellForTarget(cellModel))
                    {
                        anchor = t.blockAnchor;
                        break;
                    }
                }
            }

            if (anchor == null)
            {
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }

            if (anchor.gameObject.layer == cellView.gameObject.layer)
            {
                return anchor.position;
            }
            else
            {
                var cameraForScreenToWorldPoint = NGUITools.FindCameraForLayer(anchor.gameObject.layer);
                var cameraForWorldToScreenPoint = NGUITools.FindCameraForLayer(cellView.gameObject.layer);
                var coord = cameraForWorldToScreenPoint.ScreenToWorldPointForPerspectiveCamera(cameraForScreenToWorldPoint.WorldToScreenPoint(anchor.position), 0);

                coord.z = 0;

                return coord;
            }

        }
    }
}
