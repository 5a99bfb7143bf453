using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;

namespace Match3Editor
{
    /// <summary>
    /// Supplies the cell view tables to the level editor and the board snapshots.
    /// </summary>
    public class CellModelProvider : MonoBehavioursModelProvider
    {
        /// <summary>
        /// The kinds of cell whose views are named in code.
        /// </summary>
        public enum CellView
        {
            simple1,
            simple2,
            jb_ice1,
            jb_ice2,
            jb_ice3,
            jb_halloween_dust
        }

        /// <summary>
        /// Maps each cell to the view key written into level data.
        /// </summary>
        public static Dictionary<CellView, string> CellViewEnum2String = new Dictionary<CellView, string>()
        {
            {CellView.simple1, "simpleCell"},
            {CellView.simple2, "simpleCell2"},
            {CellView.jb_ice1, "jb_ice1"},
            {CellView.jb_ice2, "jb_ice2"},
            {CellView.jb_ice3, "jb_ice3"},
            {CellView.jb_halloween_dust, "jb_halloween_dust"}
        };
    }
}
