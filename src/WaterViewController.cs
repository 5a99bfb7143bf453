/*
 * Decides which grid positions show water and places alternating water tiles on them. Build first
 * flood-fills inward from the grid's outer ring through cell-less positions to mark which
 * positions are outside. PlaceWater then turns every cell-less position not reached by that fill,
 * and every conveyor position, into water. It records the result in isWater, which
 * GridBorderBuilder reads.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.Scripts.inGame;
using Assets.Scripts.inGame.grid;
using UnityEngine;
using Random = UnityEngine.Random;

public class WaterViewController : GridBuilderExtension {
    /// <summary>
    /// Filled by PlaceWater and read through GridBorderBuilder.IsWater; stays null if the grid is
    /// missing.
    /// </summary>
    public bool[,] isWater;

    /// <summary>
    /// Resolved from SceneComponentProvider on every read, including once or twice per position
    /// inside PlaceWater's loop.
    /// </summary>
    private ConveyerController conveyerController {
        get {
            return (ConveyerController) SceneComponentProvider.GetComponent(typeof(ConveyerController));
        }
    }
    
    [SerializeField]
    private Transform waterOdd;
    [SerializeField]
    private Transform waterEven;
    
    /// <summary>
    /// True for cell-less positions connected to the grid edge through other cell-less positions.
    /// ComputeIsOutside sets it and PlaceWater reads it, so it must be computed first.
    /// </summary>
    private bool[,] isOutside;

    /// <summary>
    /// Paired by index, the two arrays give the four orthogonal steps: left, row +1, right, row -1.
    /// </summary>
    public static readonly int[] colsDirections = {-1, 0, +1, 0};
    public static readonly int[] rowsDirections = {0, +1, 0, -1};
    /// <summary>
    /// FIFO queue of the flood fill, held as parallel column and row arrays of width * height
    /// entries, with first and last as read and write indices.
    /// </summary>
    private int[] queueC;
    private int[] queueR;

    public override IEnumerator Build(InGameModel inGame) {
        ComputeIsOutside();
        PlaceWater();
        yield break;
    }

    // Расставляет воду, учитывая конвейеры и чередование подвариантов
    private void PlaceWater() {
        InGameGrid gr = grid;
        if (gr == null) {
            return;
        }

        isWater = new bool[gr.globalWidth, gr.globalHeight];
        for (int i = 0; i < gr.globalWidth; i++) {
            for (int j = 0; j < gr.globalHeight; j++) {
                isWater[i, j] = false;
            }
        }

        for (int i = 0; i < gr.globalWidth; i++) {
            for (int j = 0; j < gr.globalHeight; j++) {
                // Outside positions are skipped unless they are conveyors, so an empty gap open to
                // the grid edge stays dry while an enclosed gap becomes water.
                if (isOutside[i, j] && !conveyerController.isConveyerCell[i,j]) {
                    continue;
                }
                CellPosition cp = gr.GlobalGetCellPositionForced(i, j);
                if (!IsWaterCell(cp)) {
                    continue;
                }
                Transform waterSubtype;
                if ((i + j) % 2 == 0) {
                    waterSubtype = Instantiate(waterEven);
                } else {
                    waterSubtype = Instantiate(waterOdd);
                }
                // Parenting to the position's transform and zeroing localPosition centres the tile
                // on that position.
                waterSubtype.parent = cp.transform;
                waterSubtype.localPosition = Vector2.zero;
                waterSubtype.gameObject.SetActive(true);
                isWater[i, j] = true;
            }
        }
    }

    // Считает, может ли ячейка стать водой
    private bool IsWaterCell(CellPosition cp) {
        // A missing cell is checked first; otherwise only a conveyor position qualifies.
        if (cp.cell == null) {
            return true;
        }
        if (conveyerController.isConveyerCell[cp.globalCol, cp.globalRow]) {
            return true;
        }
        return false;
    }
    
    // Используя очередь, определяет, является ли ячейка внешней
    private void ComputeIsOutside() {
        var gr = grid;
        if (gr == null) {
            return;
        }
        
        int n = gr.globalWidth * gr.globalHeight;
        isOutside = new bool[gr.globalWidth, gr.globalHeight];
        for (int i = 0; i < gr.globalWidth; i++) {
            for (int j = 0; j < gr.globalHeight; j++) {
                isOutside[i, j] = false;
            }    
        }
        queueC = new int[n];
        queueR = new int[n];

        int first = 0;
        int last = 0;

        // Seeds are the top and bottom rows in full, then the left and right columns without their
        // end rows. On a 4 x 3 grid that is at most 4 + 4 + 1 + 1 = 10 positions, each corner
        // once.
        for (int i = 0; i < gr.globalWidth; i++) {
            if (gr.GlobalGetCellPositionForced(i, 0) == null || gr.GlobalGetCellPositionForced(i, 0).cell == null) {
                queueC[last] = i;
                queueR[last++] = 0;
            }
            if (gr.GlobalGetCellPositionForced(i, gr.globalHeight - 1) == null || gr.GlobalGetCellPositionForced(i, gr.globalHeight - 1).cell == null) {
                queueC[last] = i;
                queueR[last++] = gr.globalHeight - 1;
            }
        }
        for (int i = 1; i <= gr.globalHeight - 2; i++) {
            if (gr.GlobalGetCellPositionForced(0, i) == null || gr.GlobalGetCellPositionForced(0, i).cell == null) {
                queueC[last] = 0;
                queueR[last++] = i;
            }
            if (gr.GlobalGetCellPositionForced(gr.globalWidth - 1, i) == null || gr.GlobalGetCellPositionForced(gr.globalWidth - 1, i).cell == null) {
                queueC[last] = gr.globalWidth - 1;
                queueR[last++] = i;
            }
        }

        // Seeds are marked before the fill starts, so the fill never queues them again.
        for (int i = first; i < last; i++) {
            isOutside[queueC[i], queueR[i]] = true;
        }
        while (first < last) {
            for (int i = 0; i < 4; i++) {
                int newC = queueC[first] + colsDirections[i];
                int newR = queueR[first] + rowsDirections[i];
                // isOutside is indexed right after the null check with no bounds test, so the fill
                // relies on GlobalGetCellPositionForced returning null off the grid. Positions
                // that hold a cell stop the fill.
                CellPosition cp = grid.GlobalGetCellPositionForced(newC, newR);
                if (cp != null && !(isOutside[newC, newR]) && cp.cell == null) {
                    queueC[last] = newC;
                    queueR[last] = newR;
                    isOutside[newC, newR] = true;
                    last++;
                }
            }
            first++;
        }
    }
}
