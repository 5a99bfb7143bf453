/*
 * Batches score popups. Each score adds to a per-cell total, and after 0.7 s of real time a
 * coroutine merges that cell with pending cells and shows one base label with the sum at the
 * original cell. The merge takes orthogonally connected pending cells, or every pending cell when
 * more than seven others remain.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.Scripts.inGame.scoreManager;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Ingame
{
  public class PCScoreManagerView : ScoreManagerView
  {
    bool blockWaitForLabel = false;

    protected Dictionary<CellPosition, int> currentScores = new Dictionary<CellPosition, int>();

    InGameGrid grid
    {
      get { return (InGameGrid)SceneComponentProvider.GetComponent(typeof(InGameGrid)); }
    }

    protected override void createOrUpdateScoreLabel(CellPosition cellPos, int score, Color? color = null)
    {
      // Each call starts its own timer; a later timer for a cell that was already merged finds no
      // entry and exits.
      StartCoroutine(WaitForLabelShow(cellPos));

      if (currentScores.ContainsKey(cellPos))
      {
        currentScores[cellPos] += score;
      }
      else
      {
        currentScores.Add(cellPos, score);
      }
    }

    IEnumerator WaitForLabelShow(CellPosition cellPos)
    {
      yield return new WaitForSecondsRealtime(.7f);
      if (!currentScores.ContainsKey(cellPos) || blockWaitForLabel)
      {
        yield break;
      }
      blockWaitForLabel = true;
      List<CellPosition> cellList = new List<CellPosition>();
      cellList.Add(cellPos);
      int score = currentScores[cellPos];
      currentScores.Remove(cellPos);
      // Example: with eight other pending cells, all nine totals are summed into one label instead
      // of running the neighbour flood.
      if (currentScores.Count > 7)
      {
        foreach (var item in currentScores)
        {
          score += item.Value;
          cellList.Add(item.Key);
        }
        foreach (CellPosition item in cellList)
        {
          currentScores.Remove(item);
        }
      }
      else
      {
        // Breadth-first flood: length grows as neighbours are appended, so newly added cells are
        // expanded too. Removing each cell from the dictionary prevents it being visited again.
        int length = cellList.Count;
        for (int i = 0; i < length; i++)
        {
          CellPosition element = cellList[i];
          int neighboursLength;
          CellPosition[] ortogonals = grid.GetOrthogonalNeighbourCellPositions(element, out neighboursLength);
          for (int j = 0; j < neighboursLength; j++)
          {
            CellPosition position = ortogonals[j];
            if (!currentScores.ContainsKey(position))
            {
              continue;
            }
            score += currentScores[position];
            currentScores.Remove(position);
            cellList.Add(position);
            length++;
          }
        }
      }

      blockWaitForLabel = false;
      base.createOrUpdateScoreLabel(cellPos, score);
    }
  }
}
