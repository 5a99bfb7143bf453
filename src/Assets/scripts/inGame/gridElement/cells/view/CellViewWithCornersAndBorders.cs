/*
 * Draws a cell's borders and corners according to which of its eight neighbours hold a cell with
 * the same view. Setting the model defers SetViews until the grid is built; SetViews subscribes to
 * neighbour changes, computes the outline and then calls the main sprite hook for subclasses. Any
 * later neighbour change reruns SetUpView one frame on, through CoroutineRunner. The Borders,
 * InnerCorners and OuterCorners lists are indexed 0 to 3 directly, so each needs at least four
 * entries; null entries are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine.Serialization;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;

namespace Assets.scripts.inGame.gridElement.cells.view {
    public class CellViewWithCornersAndBorders : CellView {
        /// <summary>
        /// Fetched from SceneComponentProvider on every access.
        /// </summary>
        protected InGameGrid grid {
            get {
                return SceneComponentProvider.GetComponent(typeof(InGameGrid))
                    as InGameGrid;
            }
        }
        protected ShuffleInGameCycleController cycleController {
            get {
                return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController))
                    as ShuffleInGameCycleController;
            }
        }
        /// <summary>
        /// Main element sprite
        /// </summary>
        [SerializeField]
        [Header("Main Element sprite")]
        protected SpriteRenderer mainElementRenderer;

        /// <summary>
        ///Borders in clockWiseOrder
        /// </summary>
        [SerializeField]
        [Header("Borders in clockWiseOrder")]
        protected List<GameObject> Borders;

        /// <summary>
        /// Inner corners in clockWiseOrder
        /// </summary>
        [Header("Inner corners in clockWiseOrder")]
        [SerializeField]
        protected List<GameObject> InnerCorners;

        /// <summary>
        /// Outer corners in clockWiseOrder
        /// </summary>
        [Header("Outer corners in clockWiseOrder")]
        [SerializeField]
        protected List<GameObject> OuterCorners;

        /// <summary>
        /// Sprite by Decorated Block View map
        /// </summary>
        [SerializeField]
        [Header("Sprite by Decorated Block View map")]
        protected List<viewSpritesPair> spriteViewMap;

        protected CellPosition thisCellPos;
        /// <summary>
        /// Neighbour positions whose CellChanged this view handles, kept so UnsubscribeFromNearPos
        /// can detach exactly those.
        /// </summary>
        protected List<CellPosition> subscribedCells = new List<CellPosition>();

        public override void setModel(Cell cell) {
            base.setModel(cell);
            
            // Before the grid is built, SetViews runs on BuildComplete; afterwards it is called
            // with a 1f delay via CoroutineRunner.
            if (!grid.isBuildComplete) {
                grid.BuildComplete += SetViews;
            } else {
                CoroutineRunner.Instance.DelayedCall(SetViews, 1f);
            }
        }
        /// <summary>
        /// Detaches from every recorded neighbour and empties the list.
        /// </summary>
        protected void UnsubscribeFromNearPos() {
            foreach (CellPosition cellPosition in subscribedCells) {
                if (cellPosition != null) {
                    cellPosition.CellChanged -= NotMainCellChanged;
                }
            }
            subscribedCells.Clear();
        }
        /// <summary>
        /// Set cells listeners
        /// </summary>
        protected void SubscribeOnNearPos() {
            // Without a grid in the scene there is nothing to subscribe to.
            if (grid == null) {
                return;
            }
            // Without a cell or a position there are no neighbours, so existing subscriptions are
            // dropped.
            if (cell == null || cell.cellPosition == null) {
                UnsubscribeFromNearPos();
                return;
            }
            for (int col = 1; col > -2; col--) //1,0,-1
            {
                for (int row = -1; row < 2; row++) //-1,0,1
                {
                    if ((col == 0) && (row == 0)) {
                        continue;
                    }
                    var nearPos = grid.GlobalGetCellPositionForced(cell.cellPosition.globalCol + col,
                                                                   cell.cellPosition.globalRow + row);
                    // Positions outside the grid come back null and are skipped.
                    if (nearPos == null) {
                        continue;
                    }
                    subscribedCells.Add(nearPos);
                    
                    nearPos.CellChanged += NotMainCellChanged;
                }
            }
        }
        /// <summary>
        /// Set map
        ///            2
        ///        3   2   1
        ///            3   1
        ///        3   3   1
        ///            0
        /// </summary>
        protected virtual void SetUpView() {
            // 1 marks a same-view cell. Indices are [row + 1, 1 - col], so [0,1] is globalRow - 1,
            // [2,1] is globalRow + 1, [1,0] is globalCol + 1 and [1,2] is globalCol - 1. Unlike
            // SubscribeOnNearPos, this loop also visits and rewrites the centre.
            int[,] seaMap = {
                {0, 0, 0},
                {0, 1, 0},
                {0, 0, 0}
            };

            if (cell == null) {
                return;
            }

            var cellPos = cell.cellPosition;

            if (cellPos == null) {
                return;
            }

            for (int col = 1; col > -2; col--) //1,0,-1
            {
                for (int row = -1; row < 2; row++) //-1,0,1
                {
                    var pos = grid.GlobalGetCellPositionForced(cellPos.globalCol + col, cellPos.globalRow + row); //col,row!!
                    if (pos == null || pos.cell == null) {
                        // -(col - 1) maps col 1, 0, -1 to columns 0, 1, 2.
                        seaMap[row + 1, -(col - 1)] = 0;
                        continue;
                    }

                    // Walks the decorated chain, so a same-view cell under a decoration still
                    // counts as a match.
                    for (Cell _cell = pos.cell; _cell != null; _cell = _cell.decoratedCell) {
                        if (_cell.cellModel.View == cell.cellModel.View) {
                            seaMap[row + 1, -(col - 1)] = 1;
                            break;
                        }
                    }
                }
            }
            //borders
            if (Borders[0] != null) {
                // A border shows where the adjacent neighbour does not match: Borders[0] for
                // globalRow + 1, [1] for globalCol + 1, [2] for globalRow - 1, [3] for globalCol -
                // 1. Example: if only the globalCol + 1 neighbour matches, seaMap[1,0] is 1 and
                // Borders 0, 2 and 3 show.
                if (seaMap[2, 1] == 0)
                    ActivateCorner(Borders[0]);
                else
                    DeactivateCorner(Borders[0]);
            }
            if (Borders[1] != null) {
                if (seaMap[1, 0] == 0)
                    ActivateCorner(Borders[1]);
                else
                    DeactivateCorner(Borders[1]);
            }
            if (Borders[2] != null) {
                if (seaMap[0, 1] == 0)
                    ActivateCorner(Borders[2]);
                else
                    DeactivateCorner(Borders[2]);
            }
            if (Borders[3] != null) {
                if (seaMap[1, 2] == 0)
                    ActivateCorner(Borders[3]);
                else
                    DeactivateCorner(Borders[3]);
            }
            //OuterCorners
            if (OuterCorners[2] != null) {
                // An outer corner shows when both adjacent neighbours beside it are missing; in
                // the example above OuterCorners 3 and 0 show, while 2 and 1 stay hidden because
                // [1,0] matches.
                if (seaMap[0, 1] == 0 && seaMap[1, 0] == 0)
                    ActivateCorner(OuterCorners[2]);
                else
                    DeactivateCorner(OuterCorners[2]);
            }
            if (OuterCorners[3] != null) {
                if (seaMap[0, 1] == 0 && seaMap[1, 2] == 0)
                    ActivateCorner(OuterCorners[3]);
                else
                    DeactivateCorner(OuterCorners[3]);
            }
            if (OuterCorners[0] != null) {
                if (seaMap[2, 1] == 0 && seaMap[1, 2] == 0)
                    ActivateCorner(OuterCorners[0]);
                else
                    DeactivateCorner(OuterCorners[0]);
            }
            if (OuterCorners[1] != null) {
                if (seaMap[1, 0] == 0 && seaMap[2, 1] == 0)
                    ActivateCorner(OuterCorners[1]);
                else
                    DeactivateCorner(OuterCorners[1]);
            }
            //innerCorners
            if (InnerCorners[2] != null) {
                // An inner corner shows only when both adjacent neighbours match but the diagonal
                // between them does not; for example, InnerCorners[2] needs [0,1] and [1,0] set
                // and [0,0] clear.
                if (seaMap[0, 0] == 0 && seaMap[0, 1] == 1 && seaMap[1, 0] == 1)
                    ActivateCorner(InnerCorners[2]);
                else
                    DeactivateCorner(InnerCorners[2]);
            }
            if (InnerCorners[3] != null) {
                if (seaMap[0, 2] == 0 && seaMap[0, 1] == 1 && seaMap[1, 2] == 1)
                    ActivateCorner(InnerCorners[3]);
                else
                    DeactivateCorner(InnerCorners[3]);
            }
            if (InnerCorners[0] != null) {
                if (seaMap[2, 2] == 0 && seaMap[2, 1] == 1 && seaMap[1, 2] == 1)
                    ActivateCorner(InnerCorners[0]);
                else
                    DeactivateCorner(InnerCorners[0]);
            }
            if (InnerCorners[1] != null) {
                if (seaMap[2, 0] == 0 && seaMap[1, 0] == 1 && seaMap[2, 1] == 1)
                    ActivateCorner(InnerCorners[1]);
                else
                    DeactivateCorner(InnerCorners[1]);
            }

            // Also reruns updateLifeCount on each outline recompute.
            updateLifeCount();
        }
        protected void ActivateCorner(GameObject go) {
            go.SetActive(true);
        }

        protected void DeactivateCorner(GameObject go) {
            go.SetActive(false);
        }

        /// <summary>
        /// Set corners accent to view, what covers it
        /// </summary>
        /// <param name="inGameAccentLayer"></param>
        public override void SetAccent(int inGameAccentLayer) {
            base.SetAccent(inGameAccentLayer);
            // After the base accent call, inner corners are forced onto the ingameGrid layer,
            // whatever layer that call gave them.
            int innerCornerLayer = LayerMask.NameToLayer("ingameGrid");
            for (int i = 0; i < InnerCorners.Count; i++) {
                if (InnerCorners[i] != null) {
                    InnerCorners[i].layer = innerCornerLayer;
                }
            }
        }

        private IEnumerator waitAndSubscribe() {
            yield return null;
            SubscribeOnNearPos();
        }

        private void NotMainCellChanged(CellPosition arg1, Cell arg2) {
            // Each change schedules its own recompute one frame later on CoroutineRunner, so
            // several changes in one frame rebuild the outline several times.
            CoroutineRunner.Instance.StartCoroutine(WaitAndSetUp());
        }

        private IEnumerator WaitAndSetUp() {
            yield return null;
            SetUpView();
        }

        /// <summary>
        /// Public because it serves as both the BuildComplete handler and the delayed call from
        /// setModel.
        /// </summary>
        public void SetViews() {
            SubscribeOnNearPos();
            SetUpView();
            SetMainElementSprite();
        }

        protected override void Start() {
            base.Start();
            // The start sound plays only for states ordered after started (a cell made during play).
            if (cycleController.CurrentInGameState > AbstractInGameCycleController.InGameState.started) {
                SoundsProvider.SoundOnStart.Play();
            }
        }

        /// <summary>
        /// Empty hook where subclasses set the main sprite; it is called at the end of SetViews.
        /// </summary>
        protected virtual void SetMainElementSprite() { }
    }
}
