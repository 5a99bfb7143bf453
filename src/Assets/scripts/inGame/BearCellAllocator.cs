using System;
using System.Collections.Generic;

namespace Assets.scripts.inGame {
    /// <summary>
    /// Places each area's rectangular piece randomly within its allowed cells so no two pieces
    /// overlap.
    /// </summary>
    public static class BearCellAllocator {
        public class Allocation
        {
            // Из за особенностей работы будем хранить ячейки через этот-же конвертор BearCellModel.GetCellIndex()
            public HashSet<int> cellPositionsIndexes;
            public bool isRotated;


            public Allocation(HashSet<int> cps, bool rotated)
            {
                cellPositionsIndexes = new HashSet<int>(cps);
                isRotated = rotated;
            }

            /// <summary>
            /// Rejects the allocation if any of its cells is already taken.
            /// </summary>
            public bool IsAllowed(HashSet<int> busy)
            {
                foreach (var pos in busy)
                {
                    if (cellPositionsIndexes.Contains(pos))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Decodes indexes back into column and row; col starts at int.MaxValue and row at
            /// int.MinValue so the first cell always qualifies.
            /// </summary>
            public void GetLeftMostTopMostCoords(int gridWidth, out int col, out int row)
            {
                col = int.MaxValue;
                row = int.MinValue;

                foreach (var pos in cellPositionsIndexes)
                {
                    int auxRow = pos / gridWidth;
                    int auxCol = pos % gridWidth;
                    if(auxRow >= row && auxCol <= col)
                    {
                        col = auxCol;
                        row = auxRow;
                    }
                }
            }
        }

        public class AllowedAllocations
        {
            public List<Allocation>     allocations;

            public AllowedAllocations(List<Allocation> a)
            {
                allocations = new List<Allocation>(a);
            }

            public Allocation GetRandomAllowedAllocation(HashSet<int> busy)
            {
                List<int> allowedAllocationsIndexes = new List<int>();

                for (int i = 0; i < allocations.Count; i++)
                {
                    if (allocations[i].IsAllowed(busy))
                    {
                        allowedAllocationsIndexes.Add(i);
                    }
                }

                if (allowedAllocationsIndexes.Count == 0)
                {
                    return null;
                }

                return allocations[allowedAllocationsIndexes[UnityEngine.Random.Range(0, allowedAllocationsIndexes.Count)]];
            }

            public int SizeOfSingleAllocation
            {
                get
                {
                    // All allocations of one area share a size, so the first one stands for all;
                    // an empty list gives 0.
                    return allocations.Count == 0 ? 0 : allocations[0].cellPositionsIndexes.Count;
                }
            }
        }

        // Здесь и далее осознано не выношу ради производительности общие подсчеты в отдельный метод
        public static List<AllowedAllocations> CalcPossiblePositions(BearCellAreaModel[] bearCellAreaModels, int gridWidth)
        {
            List<AllowedAllocations> result = new List<AllowedAllocations>();

            for (int idx = 0; idx < bearCellAreaModels.Length; idx++)
            {
                List<Allocation> allocations = new List<Allocation>();
                // Angle 0 uses the piece as given, angle 1 swaps width and height; a square piece
                // therefore yields each placement twice.
                for (int angle = 0; angle < 2; angle++)
                {
                    int width  = bearCellAreaModels[idx].BearWidth;
                    int height = bearCellAreaModels[idx].BearHeight;
                    if (angle == 1)
                    {
                        int swp = width;
                        width  = height;
                        height = swp;
                    }
                    var cols = bearCellAreaModels[idx].AllowedCols;
                    var rows = bearCellAreaModels[idx].AllowedRows;
                    HashSet<int> current = new HashSet<int>();

                    // Each allowed cell in turn is tried as the top-left corner of a width x
                    // height rectangle built from allowed cells.
                    for (int i = 0; i < cols.Count; i++)
                    {
                        // При каждой итерации из-за специфики задачи будет образовано не более одной фигуры
                        for (int j = 0; j < cols.Count; j++)
                        {
                            int diffX = cols[j] - cols[i];
                            int diffY = rows[j] - rows[i];
                            if (diffX >= 0 && diffX < width && diffY >= 0 && diffY < height)
                            {
                                 // Используем ячейки в одном параметре. Я приведет к лучшей производительности + скорее всего будут и другие хорошие решения, если найдется проблема в этом подходе.
                                 current.Add(rows[j] * gridWidth + cols[j]);
                            }
                        }
                        // Kept only when every cell of the rectangle is allowed, e.g. a 2x3 piece
                        // needs all 6.
                        if (current.Count == width * height)
                        {
                             allocations.Add(new Allocation(current, angle == 1));
                        }
                        current.Clear();
                    }
                }

                result.Add(new AllowedAllocations(allocations));
            }

            return result;
        }

        public static Allocation[] GetSomeAllocation(BearCellAreaModel[] areaModels, int gridWidth, int maxAttempts, out int resultAttempts)
        {
            // Ищем разрешенных геометрии направления virtualPosition(0, 0) -> expected position для всех областей.
            var allowedAllocations = CalcPossiblePositions(areaModels, gridWidth);
            // Теперь ищем случайные размещения.
            // Сначала отсортируем области по возрастаию количества кол-ва возможных геометрий и к область, размер которых не вмещает та же область, но с меньшей геометрией по размеру (например для случая 2х2, и 2х3)
            // будем расставлять их первыми
            // Здесь сделана ставка на то, что в тестовых уровнях не будет 100 областей по 100 вариаций приличных размеров.
            // В таком случае только сортировка в отсортированном массиве может складывать достаточно много операций.

            int[] indexes = new int[allowedAllocations.Count];
            // Indexes are sorted instead of the lists so result stays aligned with areaModels.
            for (int i = 0; i < indexes.Length; i++) { indexes[i] = i; }

            Allocation[] result = new Allocation[areaModels.Length];

            // Отсортируем по количеству всех аллокаций в порядке возрастания
            for (int i = 0; i < indexes.Length; i++) {
                for (int j = 0; j < indexes.Length - 1 - i; j++) {
                    if (allowedAllocations[indexes[j]].allocations.Count > allowedAllocations[indexes[j + 1]].allocations.Count 
                        || allowedAllocations[indexes[j]].allocations.Count == allowedAllocations[indexes[j + 1]].allocations.Count 
                        && allowedAllocations[indexes[j]].SizeOfSingleAllocation < allowedAllocations[indexes[j + 1]].SizeOfSingleAllocation)
                    {
                        var swp = indexes[j];
                        indexes[j]     = indexes[j + 1];
                        indexes[j + 1] = swp;
                    }
                }
            }

            int attempts = 0;
            HashSet<int> busy = new HashSet<int>();
            // Each attempt places all areas greedily in sorted order; one dead end discards the
            // whole attempt and restarts with an empty board.
            for (; attempts < maxAttempts; attempts++) {
                bool foundAllocation = true;
                for (int i = 0; i < indexes.Length; i++) {
                    var allocation = allowedAllocations[indexes[i]].GetRandomAllowedAllocation(busy);
                    if (allocation == null) {
                        foundAllocation = false;
                        break;
                    }

                    foreach(var el in allocation.cellPositionsIndexes) { busy.Add(el); }

                    result[indexes[i]] = allocation;
                }

                if (foundAllocation) {
                    // Number of failed attempts before success, 0 when the first attempt works.
                    resultAttempts = attempts;
                    return result;
                }

                busy.Clear();
                for (int i = 0; i < result.Length; i++) {
                    result[i] = null;
                }
            }

            // Returns null after maxAttempts failures; resultAttempts then equals maxAttempts.
            resultAttempts = maxAttempts;
            return null;
        }

        // Score: Относительное количество попыток поиска принятого размещения на данном наборе евристик
        public static int ValidateAllocations(BearCellAreaModel[] areaModels, int gridWidth, int maxAttempts) {
            int resultAttempts;
            GetSomeAllocation(areaModels, gridWidth, maxAttempts, out resultAttempts);
            return resultAttempts;
        }

        public static Allocation[] GetSomeAllocation(BearCellAreaModel[] areaModels, int gridWidth, int maxAttempts) {
            int resultAttempts;
            var someAllocations = GetSomeAllocation(areaModels, gridWidth, maxAttempts, out resultAttempts);
            return someAllocations;
        }
    }
}
