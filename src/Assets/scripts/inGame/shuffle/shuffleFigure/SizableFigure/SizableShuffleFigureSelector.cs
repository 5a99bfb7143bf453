using System.Collections.Generic;

namespace Assets.Scripts.inGame.shuffle.shuffleFigure.SizableFigure
{
    /// <summary>
    /// Recognises figures by the lines a group of linked blocks forms: a model of Width x 1 needs a
    /// row of at least Width blocks, 1 x Height a column of at least Height, and Width x Height a row
    /// and a column of those lengths crossing in one cell (T and L shapes). Models are tried in
    /// ascending priority, so the first that fits wins. The figure covers every block of the group
    /// that lies on a row or column as long as the shortest line model.
    /// </summary>
    public class SizableShuffleFigureSelector : IShuffleFigureSelector
    {
        readonly List<SizableShuffleFigureModel> _models;
        readonly int _minLineLength;

        /// <summary>
        /// Cell index in the group by sector-local column and row, -1 where none; sized for the
        /// largest sector and grown when needed.
        /// </summary>
        int[,] _map;
        int[] _rowRuns;
        int[] _colRuns;

        /// <summary>
        /// Sorts the caller's list in place by priority.
        /// </summary>
        public SizableShuffleFigureSelector(List<BaseShuffleFigureModel> models, int maxWidth, int maxHeight)
        {
            _models = new List<SizableShuffleFigureModel>();
            foreach (BaseShuffleFigureModel model in models)
            {
                _models.Add((SizableShuffleFigureModel)model);
            }
            _models.Sort((x, y) => x.priority.CompareTo(y.priority));

            _minLineLength = int.MaxValue;
            foreach (SizableShuffleFigureModel model in _models)
            {
                if (model.Width == 1 && model.Height < _minLineLength)
                {
                    _minLineLength = model.Height;
                }
                if (model.Height == 1 && model.Width < _minLineLength)
                {
                    _minLineLength = model.Width;
                }
            }

            _map = new int[maxWidth, maxHeight];
        }

        public IShuffleFigure findShuffleFigure(CellPosition[] celPosCC, int head, int limit)
        {
            int count = limit - head;
            if (count <= 0)
            {
                return null;
            }

            int width = 0;
            int height = 0;
            for (int i = head; i < limit; i++)
            {
                CellPosition cp = celPosCC[i];
                if (cp.currentSectorLocalCol + 1 > width)
                {
                    width = cp.currentSectorLocalCol + 1;
                }
                if (cp.currentSectorLocalRow + 1 > height)
                {
                    height = cp.currentSectorLocalRow + 1;
                }
            }
            if (width > _map.GetLength(0) || height > _map.GetLength(1))
            {
                _map = new int[System.Math.Max(width, _map.GetLength(0)), System.Math.Max(height, _map.GetLength(1))];
            }
            for (int c = 0; c < _map.GetLength(0); c++)
            {
                for (int r = 0; r < _map.GetLength(1); r++)
                {
                    _map[c, r] = -1;
                }
            }
            for (int i = head; i < limit; i++)
            {
                _map[celPosCC[i].currentSectorLocalCol, celPosCC[i].currentSectorLocalRow] = i;
            }

            // The length of the row and of the column of group cells through each cell.
            if (_rowRuns == null || _rowRuns.Length < celPosCC.Length)
            {
                _rowRuns = new int[celPosCC.Length];
                _colRuns = new int[celPosCC.Length];
            }
            for (int i = head; i < limit; i++)
            {
                CellPosition cp = celPosCC[i];
                _rowRuns[i] = RunLength(cp.currentSectorLocalCol, cp.currentSectorLocalRow, 1, 0, width, height)
                    + RunLength(cp.currentSectorLocalCol, cp.currentSectorLocalRow, -1, 0, width, height) + 1;
                _colRuns[i] = RunLength(cp.currentSectorLocalCol, cp.currentSectorLocalRow, 0, 1, width, height)
                    + RunLength(cp.currentSectorLocalCol, cp.currentSectorLocalRow, 0, -1, width, height) + 1;
            }

            List<CellPosition> cells = new List<CellPosition>();
            for (int i = head; i < limit; i++)
            {
                if (_rowRuns[i] >= _minLineLength || _colRuns[i] >= _minLineLength)
                {
                    cells.Add(celPosCC[i]);
                }
            }
            if (cells.Count == 0)
            {
                return null;
            }

            foreach (SizableShuffleFigureModel model in _models)
            {
                for (int i = head; i < limit; i++)
                {
                    if (_rowRuns[i] >= model.Width && _colRuns[i] >= model.Height)
                    {
                        return new SizableShuffleFigure(model, cells);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// How many group cells follow the cell in direction dc, dr without a gap.
        /// </summary>
        int RunLength(int c, int r, int dc, int dr, int width, int height)
        {
            int length = 0;
            c += dc;
            r += dr;
            while (c >= 0 && r >= 0 && c < width && r < height && _map[c, r] >= 0)
            {
                length++;
                c += dc;
                r += dr;
            }
            return length;
        }
    }
}
