/*
 * One row in the event list, holding an event's moves, cell and type and showing them in a label.
 * Button clicks become requests that pass this row to the listeners. It also remembers the cell
 * the event held before an edit, so a listener can erase the brush drawn at the old position.
 */
using System;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class InGameEvent : MonoBehaviour
    {
        public event Action<InGameEvent> EditRequest;
        public event Action<InGameEvent> DeleteRequest;
        public event Action<InGameEvent> UpRequest;
        public event Action<InGameEvent> DownRequest;
        public event Action<InGameEvent> MovesChanged;

        private int row;

        private int column;

        private string type;
        [SerializeField]
        private UILabel descrLabel;
        [SerializeField]
        private UIToggle   editingToggle;

        private int moves;

        /// <summary>
        /// True until the first Row or Column change, and set true again after each edit click; see
        /// UpdateAllCellsPos.
        /// </summary>
        private bool editClick = true;

        public int Moves
        {
            get { return moves; }
            set
            {
                // Equal values return early, so MovesChanged and the description update fire only
                // on a real change.
                if (moves == value)
                    return;
                moves = value;
                UpdateDescription();
                MovesChanged?.Invoke(this);
            }
        }

        public int Row
        {
            get { return row; }
            set
            {
                // Snapshots the previous cell before the new value is stored.
                UpdateAllCellsPos();
                row = value;
                UpdateDescription();
            }
        }

        public int Column
        {
            get { return column; }
            set
            {
                UpdateAllCellsPos();
                column = value;
                UpdateDescription();
            }
        }

        public string Type
        {
            get { return type; }
            set
            {
                type = value;
                UpdateDescription();
            }
        }

        public int OldRow { get; set; }
        public int OldColumn { get; set; }

        public bool IsEditing
        {
            get { return editingToggle.value; }
            set { editingToggle.value = value; }
        }

        public void Init(int moves,int r, int c, string type)
        {
            // On a fresh instance, moves 0 equals the default and returns early, but the Row and
            // Column setters still refresh the label.
            Moves       = moves;
            Row         = r;
            Column      = c;
            Type        = type;
        }

        private void UpdateDescription()
        {
            // For example, 5 moves at column 2, row 3 of type "redButterfly" gives "#5 (2;3)" on
            // one line and the type on the next.
            var description = "#" + Convert.ToString(moves) + " (" + Convert.ToString(column) + ";" + Convert.ToString(row) + ")\n" + type;
            descrLabel.text = description;
        }

        /// <summary>
        /// Only the first Row or Column assignment after an edit click, or after creation, saves
        /// the position held before it. Later assignments leave OldRow and OldColumn alone until
        /// the next edit click. In Init this stores (0, 0), the fields' defaults.
        /// </summary>
        private void UpdateAllCellsPos()
        {
            if (!editClick)
                return;
            editClick = false;
            
            OldRow      = row;
            OldColumn   = column;
        }
        
        public void _OnDeleteBtnClick()
        {
            DeleteRequest?.Invoke(this);
        }

        public void _OnEditBtnClick()
        {
            // Re-arms the old-position snapshot before listeners react to the edit request.
            editClick = true;
            EditRequest?.Invoke(this);
        }

        public void _OnUpBtnClick()
        {
            UpRequest?.Invoke(this);
        }

        public void _OnDownBtnClick()
        {
            DownRequest?.Invoke(this);
        }
    }
}
