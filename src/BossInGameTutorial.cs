using UnityEngine;

public class BossInGameTutorial: InGameTutorial
{
	GameObject bossContainer;
    int lastLayer;
    Transform lastParent;

    /// <summary>
    /// Lifts the boss (the board's "cats_octopus" block, the boss the cycle controller names) out of
    /// the board onto the tutorial, keeping its parent and layer for AnimationEnd.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        foreach (CellPosition cellPos in inGameCycleController.Grid.currentSector.allCellPositionList)
        {
            if (cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.blockModel.View == "cats_octopus")
            {
                bossContainer = cellPos.cell.block.gameObject;
            }
        }
        lastParent = bossContainer.transform.parent;
        lastLayer = bossContainer.layer;
        bossContainer.transform.parent = transform;
        ChangeLayer(bossContainer, gameObject.layer);
    }

    /// <summary>
    /// Sets the layer on the object and, recursively, on every descendant.
    /// </summary>
    void ChangeLayer(GameObject obj, int layer)
    {
        obj.layer = layer;
        if (obj.transform.childCount == 0)
        {
            return;
        }
        foreach (Transform item in obj.transform)
        {
            ChangeLayer(item.gameObject, layer);
        }
    }

    /// <summary>
    /// Restores the boss container's parent and layer. Toggling it off and on around the layer
    /// change makes its components rerun their enable logic.
    /// </summary>
    public override void AnimationEnd()
    {
        base.AnimationEnd();
        bossContainer.transform.parent = lastParent;
        bossContainer.SetActive(false);
        ChangeLayer(bossContainer, lastLayer);
        bossContainer.SetActive(true);
    }
}
