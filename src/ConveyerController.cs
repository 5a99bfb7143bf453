/*
 * Builds conveyer belts from the level model and, after each grid-modifying step, rotates the
 * cells along every belt. SetUpConveyers turns each model chain into a Conveyer, which resolves
 * its nodes to grid positions and subscribes to the cycle controller's finish-step event; belts
 * that end up with fewer than two positions are dropped, and the rest get the cell sprite. On a
 * grid modification a belt locks input and waits frame by frame until the cycle controller reports
 * nothing happening or pending. It then shifts each cell one position forward, tweens the cells
 * into place and releases the input lock half a second later.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Контроллер конвейеров (создает один или несколько конвейеров).
/// </summary>
public class ConveyerController : GridBuilderExtension
{
    /// <summary>
    /// Текстура фоновой части конвейера.
    /// </summary>
    public Sprite conveyerBg;

    /// <summary>
    /// Текстура углов конвейера.
    /// </summary>
    public Sprite conveyerBgCorner;

    /// <summary>
    /// Текстура граней ячеек.
    /// </summary>
    public Sprite cellSprite;

    /// <summary>
    /// Only belts that resolved at least two cells on the grid are kept, so every entry here has
    /// two or more cells in its chain list.
    /// </summary>
    private List<Conveyer> conveyers;
    /// <summary>
    /// Indexed [column, row]. An entry is true for each in-range node of every model chain with two
    /// or more nodes, even when that node did not resolve to a position.
    /// </summary>
    public bool[,] isConveyerCell;

    /// <summary>
    /// Непосредственно конвейер.
    /// </summary>
    public class Conveyer
    {
        public string name;
        public InGameConveyerModel.ConveyerColors color;

        /// <summary>
        /// Цепочка ячеек.
        /// </summary>
        public List<CellPosition> cellPosChainList;

        /// <summary>
        /// Цепочка ячеек (в сете, для поиска).
        /// </summary>
        public HashSet<CellPosition> cellPosChainSet;

        /// <summary>
        /// Set while a WaitForPossibilityToMove coroutine is pending, so another grid-modification
        /// step arriving meanwhile starts no second rotation.
        /// </summary>
        private bool isWaiting;

        private Assets.Scripts.inGame.grid.InGameGrid grid
        {
            get
            {
                return (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
            }
        }
        /// <summary>Поиск InGomeCycleController на сцене.</summary>
        protected ShuffleInGameCycleController inGameCycleController
        {
            get
            {
                return (ShuffleInGameCycleController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
            }
        }

        /// <summary>
        /// Инициализация цепочки блоков конвейера.
        /// </summary>
        /// <param name="chainModel"></param>
        public void SetUpChain(List<InGameConveyerModel.RowColPair> chainModel)
        {
            // Nodes the grid cannot resolve are skipped, so the list can be shorter than the model
            // chain. List order is the rotation order, and the set holds the same positions for
            // lookups.
            cellPosChainList = new List<CellPosition>();
            cellPosChainSet = new HashSet<CellPosition>();
            for (int i = 0; i < chainModel.Count; i++)
            {
                CellPosition cp = grid.GetCellPositionForced(chainModel[i].Col, chainModel[i].Row);
                if (cp == null)
                    continue;
                cp.inConveyer = true;
                cellPosChainList.Add(cp);
                cellPosChainSet.Add(cp);
            }
            // Each belt subscribes here, and this hook is the only trigger for its rotation.
            inGameCycleController.FinishStepEvent += OnFinishStep;
        }

        private IEnumerator WaitForPossibilityToMove()
        {
            isWaiting = true;
            if (inGameCycleController == null)
                yield break;
            // Polls once per frame until the controller reports that nothing is happening and
            // nothing may happen. If the controller disappears, the wait ends without rotating.
            while (inGameCycleController.IsSomethingHappening() || inGameCycleController.MaySomethingHappen())
            {
                yield return null;
                if (inGameCycleController == null)
                    yield break;
            }
            ApplyConveyerModifications();
            isWaiting = false;
        }

        private void ApplyConveyerModifications()
        {
            // previous carries the cell to drop into the next position. It starts as the first
            // position's cell and then takes whatever SetCell returns.
            Cell previous = null;
            if (cellPosChainList.Count > 0)
                previous = cellPosChainList[0].cell;

            // With positions A, B, C holding cells a, b, c, and SetCell returning the cell it
            // replaced, the loop puts a into B (carrying b), b into C (carrying c), then c into A,
            // so the last cell wraps to the first position. Each target position stays locked
            // until its tween ends.
            for (int i = 0; i < cellPosChainList.Count; i++)
            {
                if (previous != null && previous.block != null)
                    previous.block.IsBeingInteractedWith = true;
                int index = (i + 1) % cellPosChainList.Count;
                CenterBlock(cellPosChainList[i].cell);
                cellPosChainList[index].IsLock = true;
                previous = cellPosChainList[index].SetCell(previous);
            }
            // Each moved cell is tweened to its position's local origin over 0.5 s. On completion
            // the position is unlocked and the block's interaction flag is cleared.
            for (int i = 0; i < cellPosChainList.Count; i++)
            {
                // Positions without a cell skip the tween and are unlocked at once.
                if (cellPosChainList[i].cell != null)
                {
                    CellPosition cellPos = cellPosChainList[i];
                    // Reports 0.5 s of activity to the cycle controller, matching the tween
                    // length.
                    inGameCycleController.ConfirmActivityFor(0.5f);
                    LeanTween.moveLocal(cellPos.cell.gameObject, Vector3.zero, 0.5f)
                        .setEase(LeanTweenType.easeInOutCubic)
                        .setOnComplete(() =>
                        {
                            OnCellMoved(cellPos);
                            if (cellPos.cell != null && cellPos.cell.block != null)
                                cellPos.cell.block.IsBeingInteractedWith = false;
                        });
                }
                else
                    OnCellMoved(cellPosChainList[i]);
            }
            // Releases the input lock taken in OnFinishStep after the same 0.5 s.
            CoroutineRunner.Instance.StartCoroutine(unlockControls());
        }

        private void CenterBlock(Cell cell)
        {
            if (cell == null)
                return;
            if (cell.block != null)
                cell.block.transform.position = cell.transform.position;
        }

        private void OnCellMoved(CellPosition cp)
        {
            cp.IsLock = false;
            if (cp.cell == null)
                return;
            cp.cell.transform.localPosition = Vector3.zero;
        }

        private IEnumerator unlockControls()
        {
            yield return new WaitForSeconds(0.5f);
            if (inGameCycleController != null && inGameCycleController.GridInputController != null)
                inGameCycleController.GridInputController.ReleaseLock(this);
        }

        private void OnFinishStep(AbstractInGameCycleController.UserIntervention userIntervention)
        {
            // Only grid-modification steps rotate the belt. Rotation is also skipped while a wait
            // is pending or the game is not resumed.
            if (userIntervention != AbstractInGameCycleController.UserIntervention.gridModification)
                return;
            if (!isWaiting && inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.resumed)
            {
                inGameCycleController.GridInputController.AddLock(this);
                CoroutineRunner.Instance.StartCoroutine(WaitForPossibilityToMove());
            }
        }
    }

    public ConveyerController() { }

    /// <summary>
    /// Runs the whole setup synchronously, and the coroutine ends without yielding a frame.
    /// </summary>
    public override IEnumerator Build(InGameModel inGame)
    {
        SetUpConveyers(inGame);
        yield break;
    }

    /// <summary>
    /// Инициализация конвейеров.
    /// </summary>
    public void SetUpConveyers(InGameModel inGame)
    {
        List<InGameConveyerModel> conv = inGame.Conveyers;

        conveyers = new List<Conveyer>();

        isConveyerCell = new bool[inGame.GridWidth, inGame.GridHeight];
        for (int i = 0; i < inGame.GridWidth; i++)
            for (int j = 0; j < inGame.GridHeight; j++)
                isConveyerCell[i, j] = false;
        for (int i = 0; i < conv.Count; i++)
        {
            if (conv[i].conveyerChain.Count < 2)
                continue;
            Conveyer conveyer = new Conveyer();
            conveyer.SetUpChain(conv[i].conveyerChain);
            conveyers.Add(conveyer);
            for (int j = 0; j < conv[i].conveyerChain.Count; j++)
            {
                var pair = conv[i].conveyerChain[j];
                if (pair.Col >= 0 && pair.Col < inGame.GridWidth && pair.Row >= 0 && pair.Row < inGame.GridHeight)
                    isConveyerCell[pair.Col, pair.Row] = true;
            }
        }

        // Walks backwards so that RemoveAt does not shift entries not yet checked.
        for (int i = conveyers.Count - 1; i >= 0; i--)
        {
            if (conveyers[i].cellPosChainList.Count < 2)
            {
                conveyers.RemoveAt(i);
                continue;
            }
        }

        // Each position gets its neighbours with wraparound. For positions 0, 1, 2 the calls are 0
        // (prev 2, next 1), 1 (prev 0, next 2) and 2 (prev 1, next 0). With exactly two positions
        // the middle loop does not run, so 0 sees 1 on both sides.
        for (int i = 0; i < conveyers.Count; i++)
        {
            CellPosition prev = conveyers[i].cellPosChainList[conveyers[i].cellPosChainList.Count - 1];
            CellPosition curr = conveyers[i].cellPosChainList[0];
            // Belts that kept fewer than two resolved cells were removed above, so this index
            // exists.
            CellPosition next = conveyers[i].cellPosChainList[1];
            MakeSomeSprites(curr, prev.currentSectorLocalRow, prev.currentSectorLocalCol,
                next.currentSectorLocalRow, next.currentSectorLocalCol);
            prev = curr;
            for (int k = 1; k < conveyers[i].cellPosChainList.Count - 1; k++)
            {
                curr = conveyers[i].cellPosChainList[k];
                next = conveyers[i].cellPosChainList[k + 1];
                MakeSomeSprites(curr, prev.currentSectorLocalRow, prev.currentSectorLocalCol,
                    next.currentSectorLocalRow, next.currentSectorLocalCol);
                prev = curr;
            }
            curr = conveyers[i].cellPosChainList[conveyers[i].cellPosChainList.Count - 1];
            next = conveyers[i].cellPosChainList[0];
            MakeSomeSprites(curr, prev.currentSectorLocalRow, prev.currentSectorLocalCol,
                next.currentSectorLocalRow, next.currentSectorLocalCol);
        }
    }

    /// <summary>
    /// Follows decoratedCell from the position's cell to the first SimpleCell and sets cellSprite
    /// on every active SpriteRenderer under its view. Without a SimpleCell in the chain, nothing
    /// changes.
    /// </summary>
    private void MakeSomeSprites(CellPosition curCellPos, int prevRow, int prevCol, int nextRow, int nextCol)
    {
        SimpleCell simpleCell = null;
        Cell tmpCell = curCellPos.cell;
        while (tmpCell != null)
        {
            if (tmpCell is SimpleCell)
            {
                simpleCell = tmpCell as SimpleCell;
                break;
            }
            tmpCell = tmpCell.decoratedCell;
        }

        if (simpleCell != null)
        {
            var spritesRenderers = simpleCell.view.GetComponentsInChildren<SpriteRenderer>(false);
            if (spritesRenderers != null)
            {
                for (int i = 0; i < spritesRenderers.Length; i++)
                {
                    spritesRenderers[i].sprite = cellSprite;
                }
            }
        }
    }
}
