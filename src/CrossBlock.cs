/*
 * Magic candy block that also clears a vertical and a horizontal strip through its cell, with the
 * widths read from a CrossBlockModel. The widths are zeroed while a shuffle combo is prepared and
 * are reloaded from the model afterwards.
 */
using Assets.scripts.inGame;
using Assets.Scripts.inGame.grid;
using System.Collections.Generic;

public class CrossBlock : MagicCandyBlock
{
    private int _vStripWidth;
    private int _hStripWidth;

    public int vStripWidth
    {
        get { return _vStripWidth; }
        set { _vStripWidth = value; }
    }

    public int hStripWidth
    {
        get { return _hStripWidth; }
        set { _hStripWidth = value; }
    }

    public override void setBlockModel(BlockModel blockModel)
    {
        base.setBlockModel(blockModel);

        // This is a direct cast, so a model of any other type throws InvalidCastException here,
        // after the base setup has already run.
        CrossBlockModel crossBlockModel = (CrossBlockModel)blockModel;
        _vStripWidth = crossBlockModel.VerticalStripWidth;
        _hStripWidth = crossBlockModel.HorizontalStripWidth;
    }

    public override List<CellPosition> GetAffectedCellPositions(InGameGrid grid, CellPosition myCellPos)
    {
        // Adds the vertical strip and then the horizontal one to whatever cells the base block
        // already affects.
        var cellPositions = base.GetAffectedCellPositions(grid, myCellPos);
        cellPositions.AddRange(grid.getCellPositionInStrip(myCellPos, vStripWidth, true));
        cellPositions.AddRange(grid.getCellPositionInStrip(myCellPos, hStripWidth, false));
        return cellPositions;
    }

    public override void PrepareForCombo(Assets.Scripts.inGame.shuffle.shuffleCombo.AbstractShuffleCombo combo)
    {
        base.PrepareForCombo(combo);
        hStripWidth = 0;
        vStripWidth = 0;
    }

    public override void RestoreAfterCombo(Assets.Scripts.inGame.shuffle.shuffleCombo.AbstractShuffleCombo combo, bool success)
    {
        base.RestoreAfterCombo(combo, success);
        
        // The widths come back from the model whether or not the combo succeeded.
        var crossBlock = blockModel as CrossBlockModel;
        hStripWidth = crossBlock.HorizontalStripWidth;
        vStripWidth = crossBlock.VerticalStripWidth;
    }
}
