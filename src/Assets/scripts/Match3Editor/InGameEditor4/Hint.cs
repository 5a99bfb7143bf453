/*
 * One row of the hint list. It holds a hint's settings (moves, message, next-button flag, visible
 * and unlocked cells, unlocked boosters) and turns its button clicks into events that carry the
 * hint itself, so one listener can serve many rows. Moves also drives the label and raises
 * MovesChanged.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class Hint : MonoBehaviour
    {
        public event Action<Hint> EditRequest;
        public event Action<Hint> DeleteRequest;
        public event Action<Hint> UpRequest;
        public event Action<Hint> DownRequest;
        public event Action<Hint> MovesChanged;

        [SerializeField]
        private UILabel movesLabel;

        [SerializeField]
        private UIToggle editingToggle;

        private int moves;
        public int Moves
        {
            get { return moves; }
            // Setting the same value does nothing, so the label is not rewritten and MovesChanged
            // is not raised. On a fresh hint the field is 0, so Init with 0 moves leaves the label
            // as the prefab set it.
            set
            {
                if (moves == value)
                {
                    return;
                }
              
                moves = value;
                movesLabel.text = value.ToString();
                if (MovesChanged != null)
                {
                    MovesChanged(this);
                }
            }
        }
        public bool ShowNextButton { get; set; }
        public string HintMessage { get; set; }
        public List<CellPositionLayout> VisibleCellPositions { get; private set; }
        public List<CellPositionLayout> UnlockedCellPositions { get; private set; }
        public List<int> UnlockedBoosterIndexes { get; private set; }

        /// <summary>
        /// Reads and writes the toggle directly; no separate flag is kept.
        /// </summary>
        public bool IsEditing
        {
            get { return editingToggle.value; }
            set { editingToggle.value = value; }
        }

        /// <summary>
        /// Stores the given lists themselves, not copies, so later edits through the properties
        /// also change the caller's lists.
        /// </summary>
        public void Init(int moves, List<CellPositionLayout> visibleCellPositions, List<CellPositionLayout> unlockedCellPositions, List<int> unlockedBoosterIndexes, string hintMessage, bool showNextButton)
        {
            HintMessage = hintMessage;
            Moves = moves;
            VisibleCellPositions = visibleCellPositions;
            UnlockedCellPositions = unlockedCellPositions;
            UnlockedBoosterIndexes = unlockedBoosterIndexes;
            ShowNextButton = showNextButton;
        }
        
        public void _OnDeleteBtnClick()
        {
            if (DeleteRequest != null)
            {
                DeleteRequest(this);
            }
        }

        public void _OnEditBtnClick()
        {
            if (EditRequest != null)
            {
                EditRequest(this);
            }
        }

        public void _OnUpBtnClick()
        {
            if (UpRequest != null)
            {
                UpRequest(this);
            }
        }

        public void _OnDownBtnClick()
        {
            if (DownRequest != null)
            {
                DownRequest(this);
            }
        }
    }
}
