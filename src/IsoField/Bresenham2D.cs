/*
 * Rasterizes the straight line between two tiles into grid cells with integer Bresenham stepping.
 * The cells go into arrays supplied by the caller.
 */
using Assets.Scripts.Lobby;
using UnityEngine;

namespace IsoField
{
    public class Bresenham2D
    {
        /// <summary>
        /// Writes every cell from start to end, both included, and returns max(|dx|,|dy|)+1 cells;
        /// the arrays must hold that many. Example: (0,0) to (3,1) yields (0,0), (1,0), (2,1),
        /// (3,1), count 4. Equal tiles yield one cell.
        /// </summary>
        public static int Fill(TileLight start, TileLight end, int[] x, int[] y) {
            int count = 0;
            int deltaX = end.x - start.x;
            int deltaY = end.y - start.y;
            int doubleAbsX = Mathf.Abs(deltaX) << 1;
            int doubleAbsY = Mathf.Abs(deltaY) << 1;
            int stepX = (int) Mathf.Sign((float) deltaX);
            int stepY = (int) Mathf.Sign((float) deltaY);
            int currentX = start.x;
            int currentY = start.y;
            // Ties go to the x-major loop, so on a diagonal both axes step every iteration.
            if (doubleAbsX >= doubleAbsY) {
                // Error starts at 2|dy| - |dx|. When it is non-negative the minor axis steps and
                // 2|dx| is taken off; each major step adds 2|dy|. For (0,0) to (3,1) it runs -1,
                // 1, -5+2=-3, -1.
                int errorX = doubleAbsY - (doubleAbsX >> 1);
                while (true) {
                    x[count] = currentX;
                    y[count] = currentY;
                    ++count;
                    if (currentX != end.x) {
                        if (errorX >= 0) {
                            currentY += stepY;
                            errorX -= doubleAbsX;
                        }

                        currentX += stepX;
                        errorX += doubleAbsY;
                    } else {
                        break;
                    }
                }
                return count;
            }

            // Mirror of the loop above with the axes swapped, for steep lines.
            int errorY = doubleAbsX - (doubleAbsY >> 1);
            while (true) {
                x[count] = currentX;
                y[count] = currentY;
                ++count;
                if (currentY != end.y) {
                    if (errorY >= 0) {
                        currentX += stepX;
                        errorY -= doubleAbsY;
                    }

                    currentY += stepY;
                    errorY += doubleAbsX;
                } else {
                    break;
                }
            }
            return count;
        }
    }
}
