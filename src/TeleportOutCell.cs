/*
 * The exit side of a teleport. The cell counts the blocks it receives, snaps each one to an appear
 * point, tweens it to the cell with LeanTween and invokes a callback on arrival. It also rotates
 * its view to match the gravity direction. Flush resets the count.
 */
using UnityEngine;

public class TeleportOutCell : Cell
{
    [System.NonSerialized]
    public int portedBlockCount;

    public void TeleportReceive(Block block, float time, System.Action<Block> onPort)
    {
        // The count rises before the tween starts and is reset only by Flush.
        ++portedBlockCount;
        block.transform.position = transformToAppear.position;
        LeanTween.move(block.gameObject, transform, time).setOnComplete(()=>
        {
            if (onPort != null)
            {
                onPort(block);
            }
        });
    }

    public Transform transformToAppear;

    /// <summary>
    /// Down gives 0°, Left −90°, Right 90° and Up 180° about the Z axis. Any other value leaves the
    /// rotation unchanged.
    /// </summary>
    public void RotateByGravity()
    {
        switch (cellPosition.gravityDir)
        {
            case (int)CellPosition.GravityDir.Down:
                view.transform.localEulerAngles = Vector3.zero;
                break;
            case (int)CellPosition.GravityDir.Left:
                view.transform.localEulerAngles = new Vector3(0f, 0f, -90f);
                break;
            case (int)CellPosition.GravityDir.Right:
                view.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                break;
            case (int)CellPosition.GravityDir.Up:
                view.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                break;
        }
    }

    public void Flush()
    {
        portedBlockCount = 0;
    }
}
