/*
 * Holds a tunnel as start and finish coordinates plus a path of cells stored as parallel column
 * and row lists, with -1 meaning unset. Handles JSON round trips, cloning and equality. Validation
 * treats two cells as linked only when they are equal or orthogonally adjacent, and searches from
 * the start through path cells to reach the finish and, if required, every path cell.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils.Json;
using System.Linq;

public class InGameTunnelModel : BaseModel
{
    public const string START_COL   = "startCol";
    public const string START_ROW   = "startRow";
    public const string FINISH_COL  = "finishCol";
    public const string FINISH_ROW  = "finishRow";
    public const string PATH_COLS   = "pathCols";
    public const string PATH_ROWS   = "pathRows";
    public const string FORBID_FALL = "forbidFall";

    /// <summary>
    /// Marks a start or finish coordinate as unset; RemoveStart and RemoveFinish write it back.
    /// </summary>
    public const short UNINITED = -1;

    public InGameTunnelModel()
    {
        StartCol    = UNINITED;
        StartRow    = UNINITED;
        FinishCol   = UNINITED;
        FinishRow   = UNINITED;
        PathCols    = new List<int>();
        PathRows    = new List<int>();
    }

    /// <summary>
    /// Path arrays are optional; when present, pathRows must have at least as many entries as
    /// pathCols, since both are read by the same index.
    /// </summary>
    public InGameTunnelModel(JSONNode json) : this()
    {
        StartCol    = json[START_COL].AsInt;
        StartRow    = json[START_ROW].AsInt;
        FinishCol   = json[FINISH_COL].AsInt;
        FinishRow   = json[FINISH_ROW].AsInt;

        if (!JSON.IsNull(json, PATH_COLS))
        {
            JSONNode colsArr    = json[PATH_COLS];
            JSONNode rowsArr    = json[PATH_ROWS];

            PathCols    = new List<int>();
            PathRows    = new List<int>();

            for (int i = 0; i < colsArr.Count; i++)
            {
                PathCols.Add(colsArr[i].AsInt);
                PathRows.Add(rowsArr[i].AsInt);
            }
        }

        ForbidFallIntoTunnel    = json[FORBID_FALL].AsBool;
    }

    // We dont know about grid and cells pool so int values are kept as props
    public int      StartCol    {get; set;}
    public int      StartRow    {get; set;}
    /// <summary>
    /// Defined only when both the column and the row are set.
    /// </summary>
    public bool     IsStartDefined  {get{return (StartCol != UNINITED && StartRow != UNINITED);}}
    public int      FinishCol   {get; set;}
    public int      FinishRow   {get; set;}
    public bool     IsFinishDefined {get{return (FinishCol != UNINITED && FinishRow != UNINITED);}}
    /// <summary>
    /// Parallel lists: entry i is the cell (PathCols[i], PathRows[i]), so both must always have the
    /// same length.
    /// </summary>
    public List<int>    PathCols    {get; set;}
    public List<int>    PathRows    {get; set;}

    public bool     ForbidFallIntoTunnel    {get; set;}

    public bool     IsInited    {get{return (IsStartDefined && IsFinishDefined);}}
    /// <summary>
    /// Stricter than IsInited: the finish and every path cell must be reachable from the start.
    /// </summary>
    public bool     IsValid     {get{return ValidateTunnel(true);}}

    public JSONNode ToJson()
    {
        JSONClass rootNode  = new JSONClass();

        rootNode[START_COL].AsInt   = StartCol;
        rootNode[START_ROW].AsInt   = StartRow;
        rootNode[FINISH_COL].AsInt  = FinishCol;
        rootNode[FINISH_ROW].AsInt  = FinishRow;

        JSONArray colsArr   = new JSONArray();
        JSONArray rowsArr   = new JSONArray();

        for (int i = 0; i < PathCols.Count; i++)
        {
            // In SimpleJSON, index -1 appends a new array element.
            colsArr[-1].AsInt   = PathCols[i];
            rowsArr[-1].AsInt   = PathRows[i];
        }

        rootNode[PATH_COLS]     = colsArr;
        rootNode[PATH_ROWS]     = rowsArr;
        rootNode[FORBID_FALL].AsBool    = ForbidFallIntoTunnel;

        return rootNode;
    }

    public override object Clone()
    {
        var model   = (InGameTunnelModel)base.Clone();

        model.StartCol      = StartCol;
        model.StartRow      = StartRow;
        model.FinishCol     = FinishCol;
        model.FinishRow     = FinishRow;

        // New lists, so the clone's path can be edited without changing this model.
        model.PathCols      = new List<int>(PathCols);
        model.PathRows      = new List<int>(PathRows);

        return model;
    }

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj))
            return false;

        var otherModel  = (InGameTunnelModel)obj;
        return (  otherModel.StartCol == StartCol && otherModel.StartRow == StartRow &&
                     otherModel.FinishCol == FinishCol && otherModel.FinishRow == FinishRow &&
                     otherModel.PathCols.SequenceEqual(PathCols) && otherModel.PathRows.SequenceEqual(PathRows));
    }

    /// <summary>
    /// Uses only the path counts, which equal models always share, so the hash agrees with Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return (base.GetHashCode() ^ StartCol.GetHashCode() ^ StartRow.GetHashCode() ^
                FinishCol.GetHashCode() ^ FinishRow.GetHashCode() ^
                PathCols.Count.GetHashCode() ^ PathRows.Count.GetHashCode());
    }

    public void RemoveStart()
    {
        StartCol    = UNINITED;
        StartRow    = UNINITED;
    }

    public void RemoveFinish() 
    {
        FinishCol    = InGameTunnelModel.UNINITED;
        FinishRow    = InGameTunnelModel.UNINITED;
    }

    /// <summary>
    /// Out-of-range indexes are ignored; a valid index is removed from both lists together.
    /// </summary>
    public void RemoveCellFromPath(int cellInd)
    {
        if (cellInd < 0 || cellInd >= PathCols.Count)
            return;

        PathCols.RemoveAt(cellInd);
        PathRows.RemoveAt(cellInd);
    }

    public bool ValidateTunnel(bool allCellsMustBeReachable)
    {
        if (!IsInited)
            return false;

        // The finish must be reachable even when path cells are not checked.
        bool    everyCellIsReachable    = CheckPathExistance(StartRow, StartCol, FinishRow, FinishCol);

        if (everyCellIsReachable == false)
            return false;

        if (!allCellsMustBeReachable)
            return true;
        
        // Each path cell gets its own search from the start.
        for (int i = 0; i < PathCols.Count; i++)
        {
            if (CheckPathExistance(StartRow, StartCol, PathRows[i], PathCols[i]) == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Depth-first walk over path cells: from the current cell, every unvisited adjacent path cell
    /// is pushed, and the last one pushed becomes current. Example: start (0,0), finish (0,3), path
    /// (0,1) and (0,2) gives start, then (0,1), then (0,2), which is adjacent to the finish, so the
    /// result is true.
    /// </summary>
    bool CheckPathExistance(int fromR, int fromC, int toR, int toC)
    {
        bool    everyCellIsReachable    = CheckCellsReachability(fromR, fromC, toR, toC);

        if (everyCellIsReachable == true)
            return true;

        if (PathCols.Count == 0)
            return false;

        int     curR    = fromR;
        int     curC    = fromC;

        // Cells are marked visited when pushed, so each path cell is entered at most once and the
        // loop ends.
        bool[]  visitedCells    = new bool[PathCols.Count];
        Stack<int>  nextCells   = new Stack<int>();

        while (true)
        {
            everyCellIsReachable = CheckCellsReachability(curR, curC, toR, toC);

            if (everyCellIsReachable == true)
            {
                return true;
            }

            for (int i = 0; i < PathCols.Count; i++)
            {
                if (visitedCells[i]) // Skip already visited cells
                    continue;

                // Skips a path cell that matches the current position.
                if (curC == PathCols[i] && curR == PathRows[i]) // Skip current cell
                    continue;

                everyCellIsReachable    = CheckCellsReachability(curR, curC, PathRows[i], PathCols[i]);

                if (everyCellIsReachable == true)
                {
                    nextCells.Push(i);
                    visitedCells[i] = true;
                }
            }

            if (nextCells.Count > 0)
            {
                int nextInd   = nextCells.Pop();

                curC   = PathCols[nextInd];
                curR   = PathRows[nextInd];
            }
            else
            {
                // Stack exhausted: no unvisited path cell is adjacent anywhere along the walk.
                break;
            }
        }

        // If we got  here we did  not get end of tunnel
        // Last try
        everyCellIsReachable    = CheckCellsReachability(curR, curC, toR, toC);
        return everyCellIsReachable;
    }

    /// <summary>
    /// Despite their names, dx is the row difference and dy the column difference. Identical cells
    /// count as reachable; a diagonal step such as (2,3) to (3,4) does not.
    /// </summary>
    bool CheckCellsReachability(int r1, int c1, int r2, int c2)
    {
        int     dx  = Mathf.Abs(r1 - r2);
        int     dy  = Mathf.Abs(c1 - c2);

        if (dx > 1 || dy > 1) // Cells are too far to reach somehow
            return false;

        if (dx == 1 && dy == 1) // No dia moves are permitted
            return false;

        return true;
    }
}
