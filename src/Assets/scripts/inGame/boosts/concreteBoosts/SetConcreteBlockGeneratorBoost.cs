/*
 * A boost that creates blocks from a configured model and places them on grid cells whose top
 * block view is in an allowed list. activate takes one of three paths. The first uses an
 * appearance effect, which flies to a single chosen cell and then creates one block. The second
 * uses horn effects, one per block, which fly on their ReadyToFly event and place blocks on their
 * ReadyToSetBlock event. The third places the blocks immediately, when no effect applies or the
 * game result is already known. The chosen cells stay locked while an effect is in flight, so
 * later cell searches skip them. The isAlreadyRunning flag queues repeated activations until
 * onActionComplete releases it.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Scripts.Utils.MVVMUtils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.boosts.concreteBoosts
{
    public class SetConcreteBlockGeneratorBoost : Boost
    {
        [Header("Validation")]
        [SerializeField] List<string> availableBlockViews;

        [Header("Block generation")]
        [SerializeField] protected AbstractBlockSetter blockSetter;
        [SerializeField] protected MonoBehavioursModelProvider blockModelProvider;
        [SerializeField] protected BlockFactoryController blockFactory;
        [SerializeField] protected int blocksGenerate = 1;

        [Header("FX Action")]
        [SerializeField] private GameObject actionFxPrefab;
        [SerializeField] private GameObject appearanceEffectPrefab;
        /// <summary>
        /// Horn effects of the current run, matched by index with dstCellPosList. Both lists are
        /// cleared once the blocks are set.
        /// </summary>
        public List<HornBoostFx> onActionFx = new List<HornBoostFx> ();
        private List<CellPosition> dstCellPosList = new List<CellPosition>();

        protected HashSet<string> availableBlockViewsSet;
        protected CellPosition dstCellPos = null;
        private bool useFriendlyPlaceSTartegy = false;
        private bool isAlreadyRunning = false;

        /// <summary>
        /// The boost lasts at least as long as its first horn effect.
        /// </summary>
        public override float BoostUsingDuration {
            get {
                return Mathf.Max(base.BoostUsingDuration, OnActionFxDuration);
            }
        }

        /// <summary>
        /// Example: a flyingTime of 0.8 and a clip length of 1.2 give 1.2. With no effects the
        /// duration is 0.
        /// </summary>
        protected float OnActionFxDuration {
            get {
                if (onActionFx.Count == 0) {
                    return 0;
                }
                if (onActionFx[0].Anim == null) {
                    return onActionFx[0].flyingTime;
                }
                return Mathf.Max(onActionFx[0].flyingTime, onActionFx[0].Anim.clip.length);
            }
        }

        /// <summary>
        /// Looked up from the scene on every access rather than cached.
        /// </summary>
        protected InGameGrid grid {
            get {
                return (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
            }
        }

        protected AbstractInGameCycleController ingameCycleController {
            get {
                return (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            }
        }

        protected override void Awake() {
            base.Awake();
            // The serialized list is copied into a set for the view lookups in ValidateCellPos.
            availableBlockViewsSet = new HashSet<string>(availableBlockViews);
        }

        public override void activate() {
            // A second activation during a run waits in a coroutine until onActionComplete clears
            // the flag, then activates again.
            if (isAlreadyRunning) {
                StartCoroutine(WaitAndActivate());
                return;
            }
            isAlreadyRunning = true;
            base.activate();
            // A false result means no effect was started, so blocks are placed right away.
            if (RunOnActionFx() == false) {
                GenerateBlocks();
            }
        }

        /// <summary>
        /// Checks the flag once per frame.
        /// </summary>
        IEnumerator WaitAndActivate() {
            while (isAlreadyRunning) {
                yield return null;
            }
            activate();
        }

        /// <summary>
        /// The next cell search only will prefer cells next to win-condition targets. GetDstCellPos
        /// resets the flag after one use.
        /// </summary>
        public void UseFriendlyPlaceStartegy() {
            useFriendlyPlaceSTartegy = true;
        }

        private bool RunOnActionFx() {
            // Without a cycle controller, or once the game has a result, the effects are skipped.
            if (ingameCycleController == null) {
                return false;
            }
            if (ingameCycleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown) {
                return false;
            }

            if (appearanceEffectPrefab != null) {
                var fx = Instantiate<GameObject>(appearanceEffectPrefab);
                var transform = fx.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
                var fxCtrl = fx.GetComponent<ElementSpecialAppearanceEffect>();
                // The appearance path picks one cell and creates one block, whatever
                // blocksGenerate is set to.
                dstCellPos = GetDstCellPos();

                if (dstCellPos == null) {
                    return false;
                }
                // The cell is captured in a local because dstCellPos can be changed by another
                // search before the callback runs.
                var genCellpos = dstCellPos;
                // The cell stays locked during the flight, so ValidateCellPos rejects it in other
                // searches.
                genCellpos.IsLock = true;

                fxCtrl.MakeAppearance(genCellpos.gameObject, () => {
                    genCellpos.IsLock = false;
                    GenerateBlock(genCellpos);

                    onUsing();
                    onActionComplete();
                });

                return true;
            }

            if (actionFxPrefab == null) {
                return false;
            }
            for (int i = 0; i < blocksGenerate; i++) {
                var fx = Instantiate<GameObject>(actionFxPrefab);
                var transform = fx.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.localScale = Vector3.one;
                // Each chosen cell is locked before the next pick, so every horn effect gets a
                // different cell.
                dstCellPos = GetDstCellPos();
                dstCellPosList.Add(dstCellPos);
                if (dstCellPos == null) {
                    return false;
                }
                dstCellPos.IsLock = true;
                // Indexing by i relies on onActionFx being empty when the loop starts.
                // OnFxReadyToSetBlock clears it after each run.
                onActionFx.Add(fx.GetComponent<HornBoostFx>());
                onActionFx[i].ReadyToFly += OnFxReadyToFly;
                onActionFx[i].ReadyToSetBlock += OnFxReadyToSetBlock;
                onActionFx[i].Play();
            }
            return true;
        }

        /// <summary>
        /// Marks the four orthogonal neighbours of every cell whose top block is basic-colored and
        /// whose model id is a target of any block win condition. It then keeps only the given
        /// positions on marked cells. Example: a target at (2,3) marks (1,3), (3,3), (2,2) and
        /// (2,4). When nothing passes the filter, the input list is returned unchanged.
        /// </summary>
        private List<CellPosition> FilterMatchingWithTargets(List<CellPosition> cellPositions) {
            
            var bcic = FindObjectOfType(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            var grid = bcic.Grid;
            bool[,] specialCells = new bool[grid.width, grid.height];
            for (int x = 0; x < grid.width; x++)
                for (int y = 0; y < grid.height; y++)
                    specialCells[x, y] = false;

            for (int x = 0; x < bcic.Grid.width; x++) {
                for (int y = 0; y < bcic.Grid.height; y++) {
                    var cellPosition = grid[x, y];
                    if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null)
                        continue;

                    if (cellPosition.cell.block.blockModel.IsBasicColored()) {
                        bool isTarget = false;
                        foreach (var wcm in bcic.CurrentLvl.InGame.WinConditionModels) {
                            if (wcm is BlockWinConditionModel) {
                                var bwcm = wcm as BlockWinConditionModel;
                                if (bwcm.TargetBlocks.Contains(cellPosition.cell.block.blockModel.Id)) {
                                    isTarget = true;
                                }
                            }
                        }
                        if (isTarget) {
                            if (x > 0)
                                specialCells[x - 1, y] = true;
                            if (x + 1 < grid.width)
                                specialCells[x + 1, y] = true;
                            if (y > 0)
                                specialCells[x, y - 1] = true;
                            if (y + 1 < grid.height)
                                specialCells[x, y + 1] = true;
                        }
                    }
                }
            }
            
            List<CellPosition> filtered = new List<CellPosition>();
            for(int i = 0; i < cellPositions.Count; i++) {
                // Positions are looked up by their sector-local column and row in a grid-sized
                // array.
                if(specialCells[cellPositions[i].currentSectorLocalCol, cellPositions[i].currentSectorLocalRow]) {
                    filtered.Add(cellPositions[i]);
                }
            }
            if (filtered.Count > 0) {
                return filtered;
            }
            return cellPositions;
        }

        /// <summary>
        /// Shuffles the unlocked positions and makes two passes. The first pass requires a
        /// well-connected cell. The second also accepts an isolated cell. It returns null when
        /// there is no grid, no sector, or no valid cell.
        /// </summary>
        protected virtual CellPosition GetDstCellPos() {
            if (this.grid == null || this.grid.currentSector == null) {
                return null;
            }
            var cels = this.grid.currentSector.unlockedCellPositionList;

            var shuffledCels = CDRandom.ShaffleArray(cels);

            if (useFriendlyPlaceSTartegy) {
                shuffledCels = FilterMatchingWithTargets(shuffledCels);
                useFriendlyPlaceSTartegy = false;
            }

            foreach (var cellPos in shuffledCels) {
                if (ValidateCellPos(cellPos))
                    return cellPos;
            }
            foreach (var cellPos in shuffledCels) {
                if (ValidateCellPos(cellPos, true))
                    return cellPos;
            }
            return null;
        }

        /// <summary>
        /// The block model comes from the provider, the factory builds the block, and the setter
        /// places it. A null cell only logs a warning.
        /// </summary>
        protected virtual void GenerateBlock(CellPosition dstCellPos, int idx = -1) {
            if (dstCellPos == null) {
                Debug.LogWarning("dstCellPos is null!");
                return;
            }
            
            var blockModel = blockModelProvider.GetModel(typeof (BlockModel)) as BlockModel;
            var block = blockFactory.createBlock(blockModel);
            blockSetter.setBlocks(new List<Block>() { block}, dstCellPos);
        }

        /// <summary>
        /// The first ReadyToFly event from any effect sends every effect to its own cell and
        /// unsubscribes all of them, so later events do nothing.
        /// </summary>
        void OnFxReadyToFly() {
            if (dstCellPos == null) {
                return;
            }
            for (int i = 0; i < blocksGenerate; i++) {
                onActionFx[i].ReadyToFly -= OnFxReadyToFly;
                onActionFx[i].FlyTo(dstCellPosList[i].transform.position);
            }
        }

        /// <summary>
        /// Each block gets its own cell search. onUsing and onActionComplete are called once for
        /// the whole batch.
        /// </summary>
        private void GenerateBlocks() {
            for (int i = 0; i < blocksGenerate; i++) {
                GenerateBlock(GetDstCellPos(), i);
            }
            onUsing();
            onActionComplete();
        }

        /// <summary>
        /// The first ReadyToSetBlock event places every block, unlocks its cell and stops its
        /// effect. onUsing and onActionComplete are called once per placed block. The loop stops
        /// early when there are fewer effects than blocksGenerate.
        /// </summary>
        private void OnFxReadyToSetBlock() {
            for (int i = 0; i < blocksGenerate; i++) {
                if (i >= onActionFx.Count) {
                    break;
                }
                onActionFx[i].ReadyToSetBlock -= OnFxReadyToSetBlock;
                GenerateBlock(dstCellPosList[i], i);
                dstCellPosList[i].IsLock = false;
                onActionFx[i].Stop();
                onUsing();
                onActionComplete();
            }
            onActionFx.Clear();
            dstCellPosList.Clear();
        }

        /// <summary>
        /// A cell qualifies when it is unlocked and not in a conveyor, and its top block exists, is
        /// not collapsing, and has an allowed view (a null view is looked up as an empty string).
        /// When singleCells is false, it must also be a teleport entry or have at least 2
        /// orthogonal neighbours that hold cells. Example: a corner cell with both neighbours
        /// present passes, while a cell with one neighbour passes only in the singleCells pass.
        /// </summary>
        protected virtual bool ValidateCellPos(CellPosition cellPos, bool singleCells = false) {
            if (cellPos != null && 
                !cellPos.IsLock &&
                cellPos.cell != null &&
                cellPos.cell.block != null && 
                !cellPos.cell.block.isCollapsing &&
                !cellPos.cell.block.IsKindaCollapsing) {
                if (availableBlockViewsSet.Contains(cellPos.cell.block.blockModel.View ?? string.Empty) &&
                    !cellPos.inConveyer) {
                    if (singleCells) {
                        return true;
                    }
                    if (cellPos.teleportIn != null) {
                        return true;
                    }
                    int ln;
                    int cellsCounter = 0;
                    var neighbours = grid.GetOrthogonalNeighbourCellPositions(cellPos, out ln);
                    for (int j = 0; j < ln; j++) {
                        if (neighbours[j].cell != null) {
                            cellsCounter++;
                        }
                    }
                    return cellsCounter >= 2;
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing the flag here is what lets a waiting WaitAndActivate run again.
        /// </summary>
        protected override void onActionComplete() {
            base.onActionComplete();
            isAlreadyRunning = false;
        }
    }
}
