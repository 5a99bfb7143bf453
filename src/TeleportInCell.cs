/*
 * The entry cell of a teleport pair: it finds its exit position when its model is set, and sends
 * blocks to that exit. A block is tweened to a hiding transform, then handed to the exit cell's
 * teleportOut with the same duration and completion callback. RotateByGravity turns the cell's
 * view to match the gravity direction of its position.
 */
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using System;
using UnityEngine;

public class TeleportInCell : Cell {
    public Transform transformToHide;
    [NonSerialized]
    public CellPosition outCellPos;

    /// <summary>
    /// Expects a teleport-in cell model, whose out column and row are resolved with the grid's
    /// forced global lookup. A missing exit is logged as an error and outCellPos stays null.
    /// </summary>
    public override void SetCellModel(Assets.scripts.inGame.CellModel cellModel) {
        base.SetCellModel(cellModel);
        var grid = (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid));
        var tm = cellModel as Assets.scripts.inGame.TeleportInCellModel;

        outCellPos = grid.GlobalGetCellPositionForced(tm.TeleportOutColumn, tm.TeleportOutRow);
        if (outCellPos == null) {
            DebugConsole.Log("Out teleport position is null out c: " + tm.TeleportOutColumn + " r: " + tm.TeleportOutRow + " from " + (cellPosition != null ? cellPosition.DebugCoordinatesString : "null"), LogType.Error, true);
            return;
        }
    }

    public void TeleportSend(Block block, float time, Action<Block> onPort) {
        // The hand-off happens only when the move finishes, so the exit cell receives the block
        // after the full time.
        LeanTween.move(block.gameObject, transformToHide, time).setOnComplete(() => {
            outCellPos.teleportOut.TeleportReceive(block, time, onPort);
        });
    }

    /// <summary>
    /// Down leaves the view unrotated, Left turns it -90 degrees, Right 90 and Up 180. Any other
    /// value keeps the current rotation.
    /// </summary>
    internal void RotateByGravity() {
        switch(cellPosition.gravityDir) {
            case (int)CellPosition.GravityDir.Down:
                view.transform.localEulerAngles = Vector3.zero;
                break;
            case (int)CellPosition.GravityDir.Left:
                view.transform.localEulerAngles =  new Vector3(0, 0, -90);
                break;
            case (int)CellPosition.GravityDir.Right:
                view.transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            case (int)CellPosition.GravityDir.Up:
                view.transform.localEulerAngles = new Vector3(0, 0, 180);
                break;
        }
    }
}
