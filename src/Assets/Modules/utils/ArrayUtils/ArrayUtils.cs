using System;

namespace ArrayUtils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Where a sub-array was found: its offset (x along the first dimension, y along the
        /// second) in the searched array.
        /// </summary>
        public struct SubArrayResult
        {
            public bool isValid;
            public int x;
            public int y;
        }

        /// <summary>
        /// Looks for a place in the width × height corner of array where every cell of the
        /// subWidth × subHeight sub array matches the array cell under it (match(arrayCell,
        /// subCell)). Offsets are tried row by row (y, then x, from 0); the first fit wins.
        /// </summary>
        public static SubArrayResult FindSubArray<T>(T[,] array, int width, int height, T[,] subArray, int subWidth, int subHeight, Func<T, T, bool> match)
        {
            for (int y = 0; y + subHeight <= height; y++)
            {
                for (int x = 0; x + subWidth <= width; x++)
                {
                    if (Fits(array, subArray, subWidth, subHeight, x, y, match))
                    {
                        return new SubArrayResult { isValid = true, x = x, y = y };
                    }
                }
            }
            return new SubArrayResult { isValid = false };
        }

        private static bool Fits<T>(T[,] array, T[,] subArray, int subWidth, int subHeight, int x, int y, Func<T, T, bool> match)
        {
            for (int sx = 0; sx < subWidth; sx++)
            {
                for (int sy = 0; sy < subHeight; sy++)
                {
                    if (!match(array[x + sx, y + sy], subArray[sx, sy]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
