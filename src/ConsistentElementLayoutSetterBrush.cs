/*
 * Places teleport pairs over two successive draws. The first draw puts an in-cell layout and
 * remembers it, and the second puts an out-cell layout and writes that cell's column and row into
 * the remembered in-cell's TeleportInCellModel. For example, a draw at (2,5) then at (4,1) sets
 * the exit of the first to column 4, row 1. The pending in-cell is static, so the pairing is
 * shared across all instances of this brush. It is reset whenever the grid is created.
 */
using UnityEngine;
using Assets.scripts.Match3Editor.InGameEditor4;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.Scripts.Utils.MVVMUtils;

public class ConsistentElementLayoutSetterBrush : Assets.scripts.Match3Editor.InGameEditor4.Brush
{
    [SerializeField]
    public ElementLayout inCellElementLayout;

    [SerializeField]
    public ElementLayout outCellElementLayoutl;

    private static EditorGrid Grid
    {
        get { return (SceneComponentProvider.GetComponent(typeof(EditorGrid)) as EditorGrid); }
    }

    /// <summary>
    /// Null means the next draw starts a new pair; otherwise it holds the in-cell waiting for its
    /// exit.
    /// </summary>
    private static ElementLayout inCell = null;

    public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
    {
        if (!IsDrawable(cellPosL))
            return false;

        var layoutPref = inCell == null ? inCellElementLayout : outCellElementLayoutl;
        var layout = NGUITools.AddChild(gameObject, layoutPref.gameObject).GetComponent<ElementLayout>();
        if (inCell != null)
        {
            var MBMP = inCell.gameObject.GetComponent<MonoBehavioursModelProvider>();
            var teleportInCellModel = (TeleportInCellModel)MBMP._baseModel;
            teleportInCellModel.TeleportOutColumn = cellPosL.Column;
            teleportInCellModel.TeleportOutRow = cellPosL.Row;
        }
        cellPosL.AddElementLayout(layout);
        // Flips between the two states, so a third draw starts a fresh pair.
        inCell = inCell == null ? layout : null;
        return true;
    }

    /// <summary>
    /// Accepts every cell.
    /// </summary>
    bool IsDrawable(CellPositionLayout cp)
    {
        return true;
    }

    #region mono

    /// <summary>
    /// Resets any pending in-cell if the grid already exists, and again on each later grid
    /// creation.
    /// </summary>
    private void Start()
    {
        Grid.GridCreated += OnGridCreated;
        if (Grid.IsCreated)
        {
            inCell = null;
        }
    }

    #endregion

    void OnGridCreated(EditorGrid g)
    {
        inCell = null;
    }
}
