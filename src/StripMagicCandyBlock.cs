/*
 * Strip-shaped magic candy block: besides the base block's cells, it reports a strip of the grid
 * of its set width and orientation as affected. setBlockModel loads the width and orientation from
 * a StripBlockModel, and both can be changed afterwards; turning the block raises
 * orientationChangeEventHandler. When set to rotate and set off by another strip block's damage,
 * it turns across that block before building its own damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame.blockChain;
using Assets.Scripts.inGame.grid;

public class StripMagicCandyBlock : MagicCandyBlock
{   
    public bool _profitableRotation  = false;

    public event System.Action<StripMagicCandyBlock> orientationChangeEventHandler;

    private int _stripWidth = 0;
    public int stripWidth
    {
        get
        {
            return _stripWidth;
        }

        set
        {
            _stripWidth = value;
        }
    }

    private bool _isVertical = false;
    public bool isVertical
    {
        get
        {
            return _isVertical;
        }
        set
        {
            // The event fires only on a real change, so writing the same value again is silent.
            if (value == _isVertical)
            {
                return;
            }
            
            _isVertical = value;

            if (this.orientationChangeEventHandler != null)
            {
                this.orientationChangeEventHandler(this);
            }
        }
    }

    private bool startIsVertical = false;
    
    public override void setBlockModel(Assets.scripts.inGame.BlockModel blockModel)
    {
        base.setBlockModel(blockModel);

        // Writes the backing fields directly, so loading a model never raises the orientation
        // event; a model that is not a StripBlockModel makes the cast throw InvalidCastException.
        Assets.scripts.inGame.StripBlockModel stripModel = (Assets.scripts.inGame.StripBlockModel)blockModel;
        _stripWidth = stripModel.StripeWidth;
        _isVertical = stripModel.IsVertical;
    }

    protected override List<Assets.scripts.inGame.blockChain.CellPositionDamagingController> GetInternalSubCellPosDmgController
        (CellPositionDamagingControllerFactory cpDmgControllerFactoy, Assets.scripts.inGame.blockChain.CellPositionDamagingController cpDmgController, CellPosition myCellPos, InGameGrid grid, bool makeCarpet)
    {
        Assets.scripts.inGame.blockChain.CellPositionDamagingController emitController = cpDmgController;
        if (emitController == null)
        {
            return base.GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
        }

        Assets.scripts.inGame.blockChain.CellPositionDamagingController lastEmitController = emitController;
        // Without the rotation flag, or when the emitter is not a strip block, the base behaviour
        // applies unchanged.
        if (!_profitableRotation || !(lastEmitController.blockEmitter is StripMagicCandyBlock))
        {
            return base.GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
        }

        StripMagicCandyBlock parentBlock = (StripMagicCandyBlock)lastEmitController.blockEmitter;
        // Turns across the parent strip, so a horizontal strip setting this one off makes it
        // vertical.
        this.isVertical = !parentBlock.isVertical;

        return base.GetInternalSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);
    }

    protected override Assets.scripts.inGame.blockChain.CellPositionDamagingController createDamageController(CellPositionDamagingControllerFactory cpDmgControllerFactory)
    {
        Assets.scripts.inGame.blockChain.CellPositionDamagingController result = base.createDamageController(cpDmgControllerFactory);

        result.DamageSourceType = Assets.scripts.inGame.blockChain.DamageType.Elements;

        // Divides the step time by 2 * width + 1: width 0 keeps damageIterT, and width 1 gives
        // damageIterT / 3.
        result.AdditionalDelayAfterDamage = damageIterT / (stripWidth * 2f + 1);

        return result;
    }

    public override List<CellPosition> GetAffectedCellPositions(InGameGrid grid, CellPosition myCellPos)
    {
        List<CellPosition> result = base.GetAffectedCellPositions(grid, myCellPos);
        // The strip cells from grid.getCellPositionInStrip are appended to the base result.
        result.AddRange(grid.getCellPositionInStrip(myCellPos, stripWidth, isVertical));

        return result;
    }
}
