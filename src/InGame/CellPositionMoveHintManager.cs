/*
 * Draws a hint outline around a group of grid cells with the LineRenderer on the same GameObject.
 * Init waits for the end of a frame, reads the grid's cell size from the scene and derives the
 * side and corner offsets. ShowHint hands each figure's cell positions to DrawLine. DrawLine tests
 * every cell against every other to learn which sides and corners face outside, and AddPoints
 * collects outline points into a shared HashSet. OrderOfPoints then chains those points by nearest
 * neighbour into the line's positions, and HideHint deactivates the object.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.shuffle;
using UnityEngine;

namespace InGame {
    // хинт - это просто список позиций, где надо нарисовать линию
    public class CellPositionMoveHintManager : MonoBehaviour
    {
        /// <summary>
        /// Half of the cell size minus a 0.05 margin, measured from the cell centre to a drawn
        /// side. For a 1-unit cell this is 0.475.
        /// </summary>
        private float halfWidth;
        private float halfHeight;
        /// <summary>
        /// Half extent shortened by a fifth, which marks where a side's segment stops before the
        /// corner. For example, 0.475 becomes 0.38.
        /// </summary>
        private float deltaWidth;
        private float deltaHeight;
        /// <summary>
        /// Corner bevel offset, a fifteenth of halfWidth (about 0.0317 for a 1-unit cell). It is
        /// applied equally on both axes, even when cells are not square.
        /// </summary>
        private float angle;

        private LineRenderer lineRendererComponent;
        /// <summary>
        /// Outline points of the figure being drawn. DrawLine clears the set at its start, and
        /// OrderOfPoints empties it, because it removes every point it places.
        /// </summary>
        private HashSet<Vector3> points;
        // Diagonal figure cells: 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
        private bool[] diagonalCells = new bool[4];

        public void Awake()
        {
            // Init yields until the end of the frame before reading the grid, so all offsets stay
            // zero until then.
            StartCoroutine("Init");
            lineRendererComponent = gameObject.GetComponent<LineRenderer>();
            points = new HashSet<Vector3>();
        }

        public System.Collections.IEnumerator Init()
        {
            yield return new WaitForEndOfFrame();

            var grid = SceneComponentProvider.GetComponent(typeof(Assets.Scripts.inGame.grid.InGameGrid)) as Assets.Scripts.inGame.grid.InGameGrid;
            halfHeight = (grid.cellHeight - 0.05f) / 2;
            halfWidth = (grid.cellWidth - 0.05f) / 2;
            deltaWidth = halfWidth - halfWidth / 5;
            deltaHeight = halfHeight - halfHeight / 5;
            // Derived from halfWidth alone, so the bevel size follows cell width, not height.
            angle = halfWidth / 15;
        }

        public void ShowHint(ShuffleDescription shuffleDescription) {
           

            // A null figure is skipped.
            if (shuffleDescription.FigureWithSourceCellPosition != null) {
                DrawLine(shuffleDescription.FigureWithSourceCellPosition.cellPositions);
            }
            if (shuffleDescription.FigureWithTargetCellPosition != null) {
                DrawLine(shuffleDescription.FigureWithTargetCellPosition.cellPositions);
            }
        }

        public void HideHint() {
            // The whole GameObject is deactivated; DrawLine activates it again.
            gameObject.SetActive(false);
        }

        private void DrawLine(List<CellPosition> cellPositions)
        {
            // сдесь мы проверям каждую позицию на соседство с другими позициями, а также определяем по каким границам делать контур
            bool[] neededBorders = new bool[4];
            // For each cell, every side starts as needed and is dropped when another figure cell
            // lies one step away on that side. A cell compared with itself (offset 0,0) matches no
            // case.
            points.Clear();
            for (int i = 0; i < cellPositions.Count; i++)
            {
                var currentPosition = cellPositions[i];
                for (int j = 0; j < neededBorders.Length; j++)
                {
                    neededBorders[j] = true;
                    diagonalCells[j] = false;
                }

                // Every pair is compared, so a figure of n cells costs n*n checks. A duplicate
                // position changes nothing, because the flags are only ever cleared or set.
                for (int j = cellPositions.Count - 1; j >= 0; j--)
                {
                    var compareableCellPosition = cellPositions[j];
                    var colPosition = compareableCellPosition.currentSectorLocalCol - currentPosition.currentSectorLocalCol;
                    var rowPosition = compareableCellPosition.currentSectorLocalRow - currentPosition.currentSectorLocalRow;
                    
                    // Only an adjacent figure cell in the same row to the left suppresses the
                    // left border; the same applies in each of the four directions.
                    if (colPosition == -1 && rowPosition == 0)
                    {
                        neededBorders[(byte) BordersDirections.left] = false;
                    }
                    // A figure cell one row greater covers the top side, whose points AddPoints
                    // places at +y.
                    if (colPosition == 0 && rowPosition == 1)
                    {
                        neededBorders[(byte) BordersDirections.top] = false;
                    }
                    if (colPosition == 1 && rowPosition == 0)
                    {
                        neededBorders[(byte) BordersDirections.right] = false;
                    }
                    if (colPosition == 0 && rowPosition == -1)
                    {
                        neededBorders[(byte) BordersDirections.bottom] = false;
                    }
                    // Diagonal neighbours never remove a side. They only decide whether an inner
                    // corner gets an outward bevel point in AddPoints.
                    if (colPosition == -1 && rowPosition == -1)
                    {
                        diagonalCells[0] = true;
                    }
                    if (colPosition == -1 && rowPosition == 1)
                    {
                        diagonalCells[1] = true;
                    }
                    if (colPosition == 1 && rowPosition == 1)
                    {
                        diagonalCells[2] = true;
                    }
                    if (colPosition == 1 && rowPosition == -1)
                    {
                        diagonalCells[3] = true;
                    }
                }

                // Points come from the cell's world transform, not from its row and column.
                AddPoints(currentPosition.transform.position, neededBorders);
            }

            // Worked case, one lone cell: four open sides give eight side points and four corner
            // bevels, so twelve points reach the renderer.
            var pointsToDraw = OrderOfPoints(points);
            lineRendererComponent.positionCount = pointsToDraw.Length;
            lineRendererComponent.SetPositions(pointsToDraw);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Adds two edge points for each open side and a bevel point for each corner. An outer
        /// corner is pulled inward by angle; an inner corner between two covered sides with no
        /// diagonal cell is pushed outward. The HashSet drops duplicate points.
        /// </summary>
        private void AddPoints(Vector3 center, bool[] neededBorders)
        {
            // добавляем точки для необходимых сторон
            if (neededBorders[(byte) BordersDirections.left])
            {
                // Left side: two points at x - halfWidth spanning y ± deltaHeight. The side stops
                // short of the corners, where the bevel point joins it.
                points.Add(new Vector3(center.x - halfWidth, center.y + deltaHeight, center.z));
                points.Add(new Vector3(center.x - halfWidth, center.y - deltaHeight, center.z));
            }

            if (neededBorders[(byte) BordersDirections.top])
            {
                points.Add(new Vector3(center.x + deltaWidth, center.y + halfHeight, center.z));
                points.Add(new Vector3(center.x - deltaWidth, center.y + halfHeight, center.z));
            }

            if (neededBorders[(byte) BordersDirections.right])
            {
                points.Add(new Vector3(center.x + halfWidth, center.y + deltaHeight, center.z));
                points.Add(new Vector3(center.x + halfWidth, center.y - deltaHeight, center.z));
            }

            if (neededBorders[(byte) BordersDirections.bottom])
            {
                points.Add(new Vector3(center.x + deltaWidth, center.y - halfHeight, center.z));
                points.Add(new Vector3(center.x - deltaWidth, center.y - halfHeight, center.z));
            }

            // добавляем точки для углов
            if (neededBorders[(byte) BordersDirections.left] &&
                neededBorders[(byte) BordersDirections.bottom])
            {
                // Outer corner with both sides open: the bevel point sits inside the corner by
                // angle on each axis.
                points.Add(new Vector3(center.x - halfWidth + angle, center.y - halfHeight + angle, center.z));
            }

            if (neededBorders[(byte) BordersDirections.left] &&
                neededBorders[(byte) BordersDirections.top])
            {
                points.Add(new Vector3(center.x - halfWidth + angle, center.y + halfHeight - angle, center.z));
            }

            if (neededBorders[(byte) BordersDirections.right] &&
                neededBorders[(byte) BordersDirections.top])
            {
                points.Add(new Vector3(center.x + halfWidth - angle, center.y + halfHeight - angle, center.z));
            }

            if (neededBorders[(byte) BordersDirections.right] &&
                neededBorders[(byte) BordersDirections.bottom])
            {
                points.Add(new Vector3(center.x + halfWidth - angle, center.y - halfHeight + angle, center.z));
            }

            if (!neededBorders[(byte) BordersDirections.left] &&
                !neededBorders[(byte) BordersDirections.bottom] && !diagonalCells[0])
            {
                // Inner corner with both sides covered and no figure cell on the lower-left
                // diagonal: the point goes outside the corner, at -angle on both axes.
                points.Add(new Vector3(center.x - halfWidth - angle, center.y - halfHeight - angle, center.z));
            }

            if (!neededBorders[(byte) BordersDirections.left] &&
                !neededBorders[(byte) BordersDirections.top] && !diagonalCells[1])
            {
                points.Add(new Vector3(center.x - halfWidth - angle, center.y + halfHeight + angle, center.z));
            }

            // Example, an L of cells (0,0), (1,0), (0,1): cell (0,0) has right and top covered and
            // no cell at (1,1), so it adds a point outside its top-right corner that bridges the
            // notch between its two neighbours.
            if (!neededBorders[(byte) BordersDirections.right] &&
                !neededBorders[(byte) BordersDirections.top] && !diagonalCells[2])
            {
                points.Add(new Vector3(center.x + halfWidth + angle, center.y + halfHeight + angle, center.z));
            }

            if (!neededBorders[(byte) BordersDirections.right] &&
                !neededBorders[(byte) BordersDirections.bottom] && !diagonalCells[3])
            {
                points.Add(new Vector3(center.x + halfWidth + angle, center.y - halfHeight - angle, center.z));
            }
        }

        //упорядочиваем точки для того чтобы сделать одно связанное множество
        private Vector3[] OrderOfPoints(HashSet<Vector3> listOfPoints)
        {
            int numberOfPoints = listOfPoints.Count;
            // There is one slot per point. The loop walks a copy so that points can be removed
            // from listOfPoints meanwhile, and it makes exactly Count passes, filling each slot
            // once.
            Vector3[] orderedPoints = new Vector3[numberOfPoints]; // создайем массив который будет заполняться с лева на права
            Vector3 currentPosition;
            Vector3 comparePosition = new Vector3(0, 0, 0);
            int counter = 0;
            bool startWasPicked = true;

            var currentElementOfList = new HashSet<Vector3>(listOfPoints); //создаем копию множество
            foreach (Vector3 point in currentElementOfList)
            {
                if (startWasPicked)
                {
                    // The chain starts at whichever point the HashSet yields first, so the start
                    // is not fixed by the coordinates.
                    comparePosition = point;
                    orderedPoints[0] = point;
                    listOfPoints.Remove(point);
                    startWasPicked = false;
                    counter++;
                    continue;
                }

                // Each later slot takes the nearest point not yet used. The set is never empty
                // here, since one point is removed per pass and the loop makes Count passes.
                currentPosition = FindNearestNeighbor(comparePosition, listOfPoints);
                orderedPoints[counter] = currentPosition;
                comparePosition = currentPosition;
                listOfPoints.Remove(currentPosition);
                counter++;
            }

            // The input set is empty on return, because every point has been removed from it.
            return orderedPoints;
        }

        //Ищем ближайшего соседа для точки текщего элемента обхода
        private Vector3 FindNearestNeighbor(Vector3 currentPoint, HashSet<Vector3> lookIn)
        {
            // Linear scan over the remaining points. On a tie the first point found is kept,
            // because the comparison is strict. An empty set would return the default Vector3
            // (0,0,0).
            float distance = 0;
            var distanceList = new KeyValuePair<Vector3, float>();
            bool firstSetDone = true;
            foreach (Vector3 point in lookIn)
            {
                distance = Vector3.Distance(currentPoint, point);
                if (firstSetDone)
                {
                    distanceList = new KeyValuePair<Vector3, float>(point, distance);
                    firstSetDone = false;
                    continue;
                }

                if (distance < distanceList.Value)
                {
                    distanceList = new KeyValuePair<Vector3, float>(point, distance);
                }
            }

            return distanceList.Key;
        }

        /// <summary>
        /// These values index neededBorders. Their order (left, right, bottom, top) differs from
        /// the corner order of diagonalCells.
        /// </summary>
        private enum BordersDirections : byte {
            left = 0, 
            right = 1,
            bottom = 2,
            top = 3
        }
    }
}
