/*
 * Owns the ordered list of hint rows shown in a UIGrid. AddHint creates a row from the prefab,
 * wires its five events and appends it; list order is display order because the grid's custom sort
 * compares list indices. Row requests come back here to delete, move up or down, or open the row
 * in hintSettings, and each added or deleted row raises HintCountChanged. Hints is created in
 * Awake, so adding must wait until this component has awoken.
 */
using Assets.Modules.utils;
using Assets.Scripts.Utils.MVVMUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class HintSelector : MonoBehaviour
    {
        public event Action HintCountChanged;

        [SerializeField]
        private Hint hintPrefab;

        [SerializeField]
        private UIGrid hintGrid;

        [SerializeField]
        private HintSettings hintSettings;

        public List<Hint> Hints { get; private set; }

        public void AddEmptyHint()
        {
            Hint hint = AddHint(0, new List<CellPositionLayout>(), new List<CellPositionLayout>(), new List<int>(), String.Empty, false);
            hintSettings.Display(hint);
        }

        public Hint AddHint(int moves, List<CellPositionLayout> visibleCellPositions, List<CellPositionLayout> unlockedCellPositions, List<int> unlockedBoosters, string message, bool showNextButton)
        {            
            Hint hint = NGUITools.AddChild(hintGrid.gameObject, hintPrefab.gameObject).GetComponent<Hint>();
            hint.Init(moves, visibleCellPositions, unlockedCellPositions, unlockedBoosters, message, showNextButton);
            hint.DeleteRequest += OnHintDeleteRequest;
            hint.EditRequest += OnHintEditRequest;
            hint.MovesChanged += OnHintMovesChanged;
            hint.UpRequest += OnHintUpRequest;
            hint.DownRequest += OnHintDownRequest;
            Hints.Add(hint);
            
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
		
            if (HintCountChanged != null)
            {
                HintCountChanged();
            }
            return hint;
        }

        /// <summary>
        /// Iterates over a copy because DeleteHint removes from Hints. Rows are deleted without
        /// repositioning, and the grid is laid out once at the end, yet HintCountChanged still
        /// fires once per deleted row.
        /// </summary>
        public void DeleteAllHints()
        {
            foreach (Hint hint in new List<Hint>(Hints))
            {
                DeleteHint(hint, false);
            }
            Hints.Clear();
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        private void Awake()
        {
            Hints = new List<Hint>();
            // Sorts by position in Hints, so swapping entries and repositioning is enough to
            // reorder the rows on screen.
            hintGrid.onCustomSort = (Transform tr1, Transform tr2) =>
            {
                Hint hint1 = tr1.GetComponent<Hint>();
                Hint hint2 = tr2.GetComponent<Hint>();
                return Hints.IndexOf(hint1) - Hints.IndexOf(hint2);
            };
        }

        private void OnHintDeleteRequest(Hint sender)
        {            
            DeleteHint(sender, true);           
        }

        private void OnHintEditRequest(Hint sender)
        {
            hintSettings.Display(sender);
        }

        /// <summary>
        /// Up and down swap the hint with its neighbour in Hints and re-lay the grid; a hint
        /// already at the top or bottom stays where it is.
        /// </summary>
        private void OnHintUpRequest(Hint sender)
        {
            int index = Hints.IndexOf(sender);
            if (index > 0)
            {
                Hints[index] = Hints[index - 1];
                Hints[index - 1] = sender;
                CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            }
        }

        private void OnHintDownRequest(Hint sender)
        {
            int index = Hints.IndexOf(sender);
            if (index < Hints.Count - 1)
            {
                Hints[index] = Hints[index + 1];
                Hints[index + 1] = sender;
                CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            }
        }

        private void OnHintMovesChanged(Hint hint)
        {
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        /// <summary>
        /// Unsubscribes before destroying so the destroyed row keeps no handlers into this
        /// selector, and hides the settings panel if it was showing this hint.
        /// </summary>
        private void DeleteHint(Hint hint, bool isRepositionGrid)
        {
            Hints.Remove(hint);
            hint.DeleteRequest -= OnHintDeleteRequest;
            hint.EditRequest -= OnHintEditRequest;
            hint.MovesChanged -= OnHintMovesChanged;
            hint.UpRequest -= OnHintUpRequest;
            hint.DownRequest -= OnHintDownRequest;

            if (hintSettings.CurrentHint == hint)
            {
                hintSettings.Hide();
            }

            Destroy(hint.gameObject);

            if (isRepositionGrid)
            {
                CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            }

            if (HintCountChanged != null)
            {
                HintCountChanged();
            }
        }

        /// <summary>
        /// Waits one frame before repositioning, and checks that the grid still exists since it may
        /// have been destroyed in between.
        /// </summary>
        private IEnumerator RepositionGrids()
        {
            yield return null;
            if (hintGrid != null)
            {                
                hintGrid.Reposition();                
            }
        }
    }
}
