/*
 * Groups several damaging controllers into one. Its positions are the children's positions
 * concatenated, with duplicates kept. Damage damages every child and then itself, passing the
 * carpet flag if either the argument or its own placeCarpet is set. Init must run before either
 * call, since the list is null until then. The list is kept by reference, so later changes by the
 * caller are seen.
 */
using System.Collections.Generic;
using Assets.scripts.inGame.blockChain;

public class CompositeCellPositionDamagingController : CellPositionDamagingController
{
    private List<CellPositionDamagingController> combinedControllers;

    public override List<CellPosition> GetAllCellPositions()
    {
        List<CellPosition> allCellPositions = new List<CellPosition>();
        foreach (CellPositionDamagingController controller in combinedControllers)
        {
            allCellPositions.AddRange(controller.GetAllCellPositions());
        }
        return allCellPositions;
    }

    public override bool Damage(bool makeCarpet = false)
    {
        foreach (CellPositionDamagingController controller in combinedControllers)
        {
            controller.Damage(makeCarpet || placeCarpet);
        }
        return base.Damage(makeCarpet || placeCarpet);
    }

    public void Init(List<CellPositionDamagingController> controllers)
    {
        combinedControllers = controllers;
    }
}
