/*
 * Win transition that shrinks and fades every grid cell to nothing in rings spreading out from the
 * grid's center, either at a fixed pace or with a wave that speeds up. HideIngameParts chooses the
 * mode from isAcceleration, runs the base hiding, and returns whichever wait is longer. Each cell
 * is deactivated when its scale tween finishes.
 */
using UnityEngine;
using Assets.Scripts.inGame.grid;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;

namespace InGame
{
    public class ScalePreWinAnimation : BasePreWinAnimation
    {



        [Header("Исезновения поля")]
        [SerializeField]
        [Header("Если с ускорением, то галочка")]
        private bool isAcceleration;
        [SerializeField]
        [Header("Параметры скорости исезновения поля с ускорением")]
        private float hideWaveSpeed; //cells per second
        [SerializeField]
        private float hideWaveAcceleration; //cells per second ^2
        [SerializeField]
        private float cellCollapseSpeed; //cells per second
        [SerializeField]
        private float cellCollapseAcceleration; //cells per second ^2

        [SerializeField]
        [Header("Параметры исезновения поля без ускорения")]
        [Header("Время исчезновения клетки")]
        private float timeToCell = 0.3f;
        [SerializeField]
        [Header("Время задержки передволной")]
        private float timeToWave = 0.1f;

        /// <summary>
        /// Precomputes a start time and a duration for each ring, then tweens every cell by its
        /// ring. Ring 0 starts at 0 and lasts 1/cellCollapseSpeed. Each later ring starts
        /// 1/(current wave speed) after the previous one, and both speeds then grow by their
        /// acceleration divided by the current wave speed. With hideWaveSpeed 10 and acceleration
        /// 20, ring 1 starts at 0.1 s and the wave speed becomes 12. A zero speed makes these
        /// values infinite.
        /// </summary>
        protected float HideGrid()
        {
            InGameGrid grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
            
            if (grid == null)
            {
                Debug.LogError("Could not get the Grid!");
                return 0;
            }
            
            float currentHideWaveSpeed = hideWaveSpeed;
            float currentCellCollapseSpeed = cellCollapseSpeed;

            List<float> timesToHardDestroy = new List<float>();
            List<float> durationsToHardDestroy = new List<float>();

            timesToHardDestroy.Add(0);
            durationsToHardDestroy.Add(1 / cellCollapseSpeed);

            // Precomputes rings 0 up to the outermost ring of the grid.
            for (int i = 1; i <= Mathf.Max((grid.width - 1) / 2, (grid.height - 1) / 2); i++)
            {
                currentCellCollapseSpeed += cellCollapseAcceleration / currentHideWaveSpeed;
                durationsToHardDestroy.Add(1 / currentCellCollapseSpeed);
                timesToHardDestroy.Add(timesToHardDestroy[timesToHardDestroy.Count - 1] + 1 / currentHideWaveSpeed);
                currentHideWaveSpeed += hideWaveAcceleration / currentHideWaveSpeed;
            }

            // The center covers one or two rows and columns. A height of 7 gives yTop = yBottom =
            // 3, while a height of 8 gives 3 and 4, so both middle rows are ring 0.
            int yTop = (grid.height - 1) / 2;
            int yBottom = grid.height / 2;
            int xLeft = (grid.width - 1) / 2;
            int xRight = grid.width / 2;



            float time = 0f;

            // Disables every Animator under the grid before the cells are tweened.
            Animator[] animators = grid.GetComponentsInChildren<Animator>();
            foreach (Animator a in animators)
                a.enabled = false;

            for (int x = 0; x < grid.width; x++)
            {
                for (int y = 0; y < grid.height; y++)
                {
                    CellPosition cp = grid.GetCellPositionForced(x, y);
                    if (cp == null)
                        continue;

                    // The ring is the larger of the distances to the nearest center column and the
                    // nearest center row. It never exceeds (max(width, height) − 1) / 2, which is
                    // the last ring precomputed above.
                    int dist = Mathf.RoundToInt(Mathf.Max(Mathf.Min(Mathf.Abs(x - xLeft), Mathf.Abs(x - xRight)), Mathf.Min(Mathf.Abs(y - yTop), Mathf.Abs(y - yBottom))));

                    SpriteRenderer[] spriteRenderers = cp.GetComponentsInChildren<SpriteRenderer>(); 
                    foreach(SpriteRenderer s in spriteRenderers)
                    {
                        LeanTween.alpha(s.gameObject, 0, durationsToHardDestroy[dist])
                            .setDelay(timesToHardDestroy[dist]);
                    }

                    LeanTween.scale(cp.gameObject, Vector3.zero, durationsToHardDestroy[dist])
                        .setDelay(timesToHardDestroy[dist])
                        .setOnComplete(OnScaleCompleted)
                        .setOnCompleteParam(cp.gameObject);
                    // time keeps the latest moment any cell finishes, which is the wait returned
                    // to the caller.
                    time = Mathf.Max(time, durationsToHardDestroy[dist] + timesToHardDestroy[dist]);
                }
            }
            
            return time;
        }


        /// <summary>
        /// Fixed-pace mode: each cell waits timeToWave per ring and then fades and shrinks over
        /// timeToCell. With defaults, ring 3 starts at 0.3 s and finishes at 0.6 s.
        /// </summary>
        protected float HideGridCenterToEdgesNoAccel()
        {
            InGameGrid grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));

            if (grid == null)
            {
                Debug.LogError("Could not get the Grid!");
                return 0;
            }


            int yTop = (grid.height - 1) / 2;
            int yBottom = grid.height / 2;
            int xLeft = (grid.width - 1) / 2;
            int xRight = grid.width / 2;



            float time = 0f;

            Animator[] animators = grid.GetComponentsInChildren<Animator>();
            foreach (Animator a in animators)
                a.enabled = false;

            for (int x = 0; x < grid.width; x++)
            {
                for (int y = 0; y < grid.height; y++)
                {
                    CellPosition cp = grid.GetCellPositionForced(x, y);
                    if (cp == null)
                        continue;

                    int dist = Mathf.RoundToInt(Mathf.Max(Mathf.Min(Mathf.Abs(x - xLeft), Mathf.Abs(x - xRight)), Mathf.Min(Mathf.Abs(y - yTop), Mathf.Abs(y - yBottom))));

                    SpriteRenderer[] spriteRenderers = cp.GetComponentsInChildren<SpriteRenderer>();
                    foreach (SpriteRenderer s in spriteRenderers)
                    {
                        LeanTween.alpha(s.gameObject, 0, timeToCell)
                            .setDelay(timeToWave * dist);
                    }

                    LeanTween.scale(cp.gameObject, Vector3.zero, timeToCell)
                        .setDelay(timeToWave * dist)
                        .setOnComplete(OnScaleCompleted)
                        .setOnCompleteParam(cp.gameObject);
                    time = Mathf.Max(time, timeToCell + timeToWave * dist);
                }
            }

            return time;
        }

        public override float HideIngameParts()
        {
            float t = base.HideIngameParts();

            if (isAcceleration)
                return Mathf.Max(t, HideGrid());
            else
                return Mathf.Max(t, HideGridCenterToEdgesNoAccel());
        }

        /// <summary>
        /// Receives the cell GameObject passed through setOnCompleteParam and deactivates it once
        /// it has shrunk.
        /// </summary>
        private void OnScaleCompleted(object cp)
        {
            (cp as GameObject).SetActive(false);
        }
    }
}
