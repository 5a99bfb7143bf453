/*
 * Finds which shuffle figure shape fits a run of cell positions. The constructor stores the
 * candidate models and sizes a reusable byte grid to the largest figure. Each search marks the
 * valid cells of celPosCC from head up to but not including limit as 1 in that grid, relative to
 * their bounding box. It then slides each of a model's block bitmaps over the grid and builds a
 * ConcreteShuffleFigure at the first fit. One overload tests a single given model; the other walks
 * all stored models in ascending priority order.
 */
using System;
using System.Collections.Generic;
using ArrayUtils;
using UnityEngine;
 
namespace Assets.Scripts.inGame.shuffle.shuffleFigure.ConcreteFigure {
    public class ConcreteShuffleFigureSelector : IShuffleFigureSelector
    {
        /// <summary>
        /// Candidate models. When built from a list, this is the caller's own list, sorted in
        /// place.
        /// </summary>
        readonly List<ConcreteShuffleFigureModel> _availableShuffleFigureModels;

        public ConcreteShuffleFigureSelector(ConcreteShuffleFigureModel model) {
            _availableShuffleFigureModels = new List<ConcreteShuffleFigureModel>(1) { model };
            AllocateBitMap();
        }

        public ConcreteShuffleFigureSelector(List<ConcreteShuffleFigureModel> availableShuffleFigureModels) {
            _availableShuffleFigureModels = availableShuffleFigureModels;
            // Sorts ascending by priority, so the list-based search tries lower priority values
            // first.
            _availableShuffleFigureModels.Sort((x, y) => x.priority.CompareTo(y.priority));
            AllocateBitMap();
        }

        /// <summary>
        /// Sizes the grid to the largest width and the largest height over all models, taken
        /// independently. For example, figures of 3 by 1 and 2 by 2 give a 3 by 2 grid. With no
        /// models it starts as 0 by 0 and grows on the first search.
        /// </summary>
        void AllocateBitMap() {
            var maxSizeX = 0;
            var maxSizeY = 0;

            for (var i = _availableShuffleFigureModels.Count - 1; i >= 0; i--) {
                int width, height;
                _availableShuffleFigureModels[i].GetMaxSizes(out width, out height);

                if (width > maxSizeX) {
                    maxSizeX = width;
                }

                if (height > maxSizeY) {
                    maxSizeY = height;
                }
            }

            celPosCcBitMap = new byte[maxSizeX, maxSizeY];
        }

        /// <summary>
        /// Returns null when no variant of concreteModel fits. head is inclusive and limit
        /// exclusive.
        /// </summary>
        public IShuffleFigure findShuffleFigure(ConcreteShuffleFigureModel concreteModel, CellPosition[] celPosCC,
            int head, int limit) {
            var minX = int.MaxValue;
            var minY = int.MaxValue;
            var maxX = int.MinValue;
            var maxY = int.MinValue;
            for (var i = head; i < limit; i++) {
                var cp = celPosCC[i];
                // Null positions and cells without a block are logged and left out of both the
                // bounding box and the grid.
                if (cp == null || cp.cell == null || cp.cell.block == null) {
                    DebugConsole.Log("bad celPosCC! " + (cp == null ? "null" : cp.DebugCoordinatesString), LogType.Warning, true);
                    continue;
                }

                if (cp.currentSectorLocalCol < minX) {
                    minX = cp.currentSectorLocalCol;
                }

                if (cp.currentSectorLocalCol > maxX) {
                    maxX = cp.currentSectorLocalCol;
                }

                if (cp.currentSectorLocalRow < minY) {
                    minY = cp.currentSectorLocalRow;
                }

                if (cp.currentSectorLocalRow > maxY) {
                    maxY = cp.currentSectorLocalRow;
                }
            }

            // Bounding box of the valid cells, e.g. columns 3..5 and rows 1..2 give width 3 and
            // height 2. If no entry is valid, the min and max stay at their extremes and the
            // arithmetic overflows.
            var width = maxX - minX + 1;
            var height = maxY - minY + 1;

            // resize bitMap
            var bitMapWidth = celPosCcBitMap.GetLength(0);
            var bitMapHeight = celPosCcBitMap.GetLength(1);
            // The grid only ever grows and is shared by both search methods, so cells outside
            // width by height may hold stale data until they are cleared below.
            if (width > bitMapWidth || height > bitMapHeight) {
                celPosCcBitMap = new byte[
                    (width > bitMapWidth ? width : bitMapWidth),
                    (height > bitMapHeight ? height : bitMapHeight)
                ];
            }

            // null bitMap
            for (var x = 0; x < celPosCcBitMap.GetLength(0); x++) {
                for (var y = 0; y < celPosCcBitMap.GetLength(1); y++) {
                    celPosCcBitMap[x, y] = 0;
                }
            }

            // fill bitMap
            for (var i = head; i < limit; i++) {
                var cp = celPosCC[i];
                if (cp == null || cp.cell == null || cp.cell.block == null) {
                    continue;
                }

                if (cp.currentSectorLocalCol - minX < 0 || (cp.currentSectorLocalRow - minY) < 0) {
                    continue;
                }

                try {
                    // Marks the cell relative to the box corner. For example, column 4 and row 2
                    // with minX 3 and minY 1 set grid[1, 1].
                    celPosCcBitMap[cp.currentSectorLocalCol - minX, (cp.currentSectorLocalRow - minY)] = 1;
                } catch (Exception e) {
                    DebugConsole.Log(cp.DebugCoordinatesString, LogType.Error, false);
                    DebugConsole.Log("minX: " + minX + ", minY: " + minY, LogType.Error, false);
                    Debug.LogException(e);
                }
            }

            // Variants are tried in list order, and the first fit wins.
            for (var i = 0; i < concreteModel.blockBitMaps.Count; i++) {
                var bitMap = concreteModel.blockBitMaps[i];
                // Only the width by height corner is searched, though the grid may be larger. The
                // predicate lets a 0 in the figure match anything, while a 1 must land on an
                // occupied cell, so the figure's blocks must be a subset of the given cells.
                var subResult = ArrayUtils.ArrayUtils.FindSubArray(celPosCcBitMap, width, height, bitMap,
                    bitMap.GetLength(0), bitMap.GetLength(1),
                    (byte arI, byte subArI) => { return subArI == 0 || subArI == arI; }
                );
                if (!subResult.isValid) {
                    continue;
                }

                var concreteShuffleFigure = new ConcreteShuffleFigure(concreteModel);
                // The match offset is in grid coordinates; adding minX and minY turns it back into
                // a sector-local column and row.
                concreteShuffleFigure.calcBlocks(bitMap, subResult.x + minX, subResult.y + minY, celPosCC, head, limit);

                return concreteShuffleFigure;
            }

            return null;
        }


        /// <summary>
        /// Runs the same search as the other overload, but over every stored model; returns null if
        /// none fits.
        /// </summary>
        public IShuffleFigure findShuffleFigure(CellPosition[] celPosCC,
            int head, int limit) {
            var minX = int.MaxValue;
            var minY = int.MaxValue;
            var maxX = int.MinValue;
            var maxY = int.MinValue;
            for (var i = head; i < limit; i++) {
                var cp = celPosCC[i];
                if (cp == null || cp.cell == null || cp.cell.block == null) {
                    DebugConsole.Log("bad celPosCC! " + (cp == null ? "null" : cp.DebugCoordinatesString), LogType.Warning, true);
                    continue;
                }

                if (cp.currentSectorLocalCol < minX) {
                    minX = cp.currentSectorLocalCol;
                }

                if (cp.currentSectorLocalCol > maxX) {
                    maxX = cp.currentSectorLocalCol;
                }

                if (cp.currentSectorLocalRow < minY) {
                    minY = cp.currentSectorLocalRow;
                }

                if (cp.currentSectorLocalRow > maxY) {
                    maxY = cp.currentSectorLocalRow;
                }
            }

            var width = maxX - minX + 1;
            var height = maxY - minY + 1;

            // resize bitMap
            var bitMapWidth = celPosCcBitMap.GetLength(0);
            var bitMapHeight = celPosCcBitMap.GetLength(1);
            if (width > bitMapWidth || height > bitMapHeight) {
                celPosCcBitMap = new byte[
                    (width > bitMapWidth ? width : bitMapWidth),
                    (height > bitMapHeight ? height : bitMapHeight)
                ];
            }

            // Clears the whole grid, including the area beyond width by height left over from
            // larger earlier calls.
            Array.Clear(celPosCcBitMap, 0, celPosCcBitMap.Length);

            for (var i = head; i < limit; i++) {
                var cp = celPosCC[i];
                if (cp == null || cp.cell == null || cp.cell.block == null) {
                    continue;
                }

                if (cp.currentSectorLocalCol - minX < 0 || (cp.currentSectorLocalRow - minY) < 0) {
                    continue;
                }

                celPosCcBitMap[cp.currentSectorLocalCol - minX, (cp.currentSectorLocalRow - minY)] = 1;
            }


            // The outer loop runs through models in sorted priority order and the inner loop
            // through each model's variants. The first model with any fitting variant is chosen,
            // even if a later model would also fit.
            for (var i = 0; i < _availableShuffleFigureModels.Count; i++) {
                var concreteModel = _availableShuffleFigureModels[i];
                for (var j = 0; j < concreteModel.blockBitMaps.Count; j++) {
                    var bitMap = concreteModel.blockBitMaps[j];
                    var subResult = ArrayUtils.ArrayUtils.FindSubArray(celPosCcBitMap, width, height, bitMap,
                        bitMap.GetLength(0), bitMap.GetLength(1),
                        (byte arI, byte subArI) => { return subArI == 0 || subArI == arI; }
                    );
                    if (!subResult.isValid) {
                        continue;
                    }

                    var concreteShuffleFigure = new ConcreteShuffleFigure(concreteModel);
                    concreteShuffleFigure.calcBlocks(bitMap, subResult.x + minX, subResult.y + minY, celPosCC, head,
                        limit);

                    return concreteShuffleFigure;
                }
            }

            return null;
        }

        /// <summary>
        /// Indexed by column, then row.
        /// </summary>
        byte[,] celPosCcBitMap;
    }
}
