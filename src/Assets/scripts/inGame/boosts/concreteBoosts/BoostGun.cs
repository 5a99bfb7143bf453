/*
 * Extends the local damaging boost's target list. When the tapped cell exists and is damageable,
 * its damageable neighbours and then the cell itself are appended after whatever the base class
 * returned.
 */
using System.Collections.Generic;

namespace Assets.scripts.inGame.boosts.concreteBoosts
{
  public class BoostGun : LocalDamagingBoost
  {
    protected override List<CellPosition> getTargetCellPositions(CellPosition cellPos)
    {
      List<CellPosition> retList = base.getTargetCellPositions(cellPos);
      if (checkCellPos(cellPos))
      {
        int neighboursLength;
        CellPosition[] neighbours = grid.GetNeighbourCellPositions(cellPos, out neighboursLength);
        for (int i = 0; i < neighboursLength; i++)
        {
          if (checkCellPos(neighbours[i]))
            retList.Add(neighbours[i]);
        }
        retList.Add(cellPos);
      }
      return retList;
    }

    bool checkCellPos(CellPosition cellPos)
    {
      return cellPos != null && cellPos.IsDamageable;
    }
  }
}
