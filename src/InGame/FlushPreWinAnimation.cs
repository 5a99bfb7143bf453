/*
 * Win transition that spawns a wave prefab at the camera and sends each dynamic block upward with
 * a zigzag sideways offset, staggered by row, then parks the grid far out of view. HideIngameParts
 * runs the base hiding first, then the wave and the block tweens, and returns the longer of the
 * two waits. The block tweens ignore time scale, so they still play when the game's time scale is
 * zero.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.inGame.grid;
using InGame;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;

namespace InGame
{
    public class FlushPreWinAnimation : BasePreWinAnimation
    {
        [Space]
        [Header("Через сколько запускать винпопап")]
        [SerializeField]
        [Header("Анимация волны")]
        private float totalTime = 1.5f;
        [SerializeField]
        [Header("Время волны в одну сторону")]
        private float flushTime = 1f;

        [SerializeField]
        [Header("Параметры сдвига элементов")]
        private float dx = 0.3525f;
        [SerializeField]
        private float dy = 8.46f;

        [SerializeField]
        private AnimationCurve curveX;
        [SerializeField]
        private AnimationCurve curveY;

        [Header("Задержка между строками")]
        [SerializeField]
        private float rowDelay = 0.083333336f;

        [Header("Изначальная задержка")]
        [SerializeField]
        private float startDelay;

        [SerializeField]
        [Header("Волна (префаб)")]
        private GameObject wave;

        public override float HideIngameParts()
        {
            float t = base.HideIngameParts();

            // The wave is placed at the camera's x and y with z set to 0. The sound plays at the
            // wave's Animator if one is found, otherwise at that point.
            if (wave != null)
            {
                Vector3 pos = Camera.main.transform.position;
                pos.z = 0;
                GameObject waveGO = Instantiate(wave, pos, Quaternion.identity);
                waveGO.SetActive(true);
                Animator animator = (Animator)waveGO.GetComponentInChildren(typeof(Animator));
                if (animator != null)
                {
                    animator.enabled = true;
                    animator.SetTrigger("hide");
                }

                Vector3 soundPos = animator != null ? animator.transform.position : pos;
                Singleton<Assets.modules.Sounds.AudioManager>.Instance.SoundController.Play("ingameWaveFlush", soundPos);
            }

            // HideGrid returns 2 × totalTime, or 0 if the grid is missing, and the base returns 0.
            // With defaults the caller waits 3 seconds.
            return Mathf.Max(t, HideGrid());
        }


        /// <summary>
        /// In each column, the first dynamic block found (lowest y) keeps its x. Each later block
        /// shifts by dx, to the right on even rows and to the left on odd rows. Static blocks and
        /// empty cells are skipped.
        /// </summary>
        private float HideGrid()
        {
            InGameGrid grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
            if (grid == null)
                return 0f;

            for (int x = 0; x < grid.width; x++)
            {
                bool isFirstInColumn=true;
                for (int y = 0; y < grid.height; y++)
                {
                    CellPosition cp = grid.GetCellPositionForced(x, y);
                    if (cp == null || cp.cell == null || cp.cell.block == null)
                        continue;
                    if (cp.cell.block.dynamic == false)
                        continue;
                    

                    // Cancels any running LeanTweens on the block so they do not compete with the
                    // flush motion.
                    LeanTween.cancel(cp.cell.block.gameObject);

                    float dxDir = 0f;
                    if(!isFirstInColumn)
                    {
                        if (y % 2 == 0)
                        {
                            dxDir = dx;
                        }
                        else
                            dxDir = -dx;
                            
                    }

                     

                    isFirstInColumn = false;
                    // The delay grows by rowDelay per row: with defaults, row 6 starts 0.5 s after
                    // startDelay.
                    LeanTween.moveX(cp.cell.block.gameObject, cp.cell.block.transform.position.x + dxDir, flushTime)
                        .setEase(curveX)
                        .setDelay(rowDelay * y + startDelay)
                        .setIgnoreTimeScale(true);
                    LeanTween.moveY(cp.cell.block.gameObject, cp.cell.block.transform.position.y + dy, flushTime)
                        .setEase(curveY)
                        .setDelay(rowDelay * y + startDelay)
                        .setIgnoreTimeScale(true);
                }


            }

            // The grid is moved after flushTime, not after totalTime. The coroutine runs on this
            // component.
            StartCoroutine(DeactivateGrid());

            return 2*totalTime;
        }

        IEnumerator DeactivateGrid()
        {
            yield return new WaitForSeconds(flushTime);

            InGameGrid grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
            if (grid != null)
                grid.gameObject.transform.position = new Vector3(0, 10000, 0);
        }
    }
}
