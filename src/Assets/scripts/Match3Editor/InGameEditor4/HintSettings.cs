/*
 * Edits one Hint at a time through UI controls and the editor grid. Display copies the hint's
 * moves, message, booster flags and show-next flag into the controls and puts a marker on each
 * cell in its visible and unlocked position lists. Each control's change handler writes straight
 * back into CurrentHint, and grid touches add or remove cell positions. The two marker
 * dictionaries mirror the hint's position lists and are kept in step by paired Add/Remove methods.
 * Hide removes every marker and clears the hint's IsEditing flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class HintSettings : MonoBehaviour
    {

        /// <summary>
        /// Supplies OnTouch events, which this panel subscribes to only while it is enabled.
        /// </summary>
        [SerializeField]
        private EditorGrid grid;
        /// <summary>
        /// A toggle's position in this list is the booster index stored in the hint's
        /// UnlockedBoosterIndexes.
        /// </summary>
        [SerializeField]
        private List<UIToggle> boosterToggles;
        [SerializeField]
        private UIInput movesInput;
        [SerializeField]
        private UIInput messageInput;

        [SerializeField]
        private Transform unlockedCellPosMarkerPrefab;
        [SerializeField]
        private Transform visibleCellPosMarkerPrefab;
        [SerializeField]
        private UIToggle selectVisibleCellPositions;
        /// <summary>
        /// When both selection toggles are on, OnCellPosTouch edits only the visible positions.
        /// </summary>
        [SerializeField]
        private UIToggle selectUnlockedCellPositions;

        [SerializeField]
        private UIToggle showNextButton;

        /// <summary>
        /// Holds one marker per cell position in the matching hint list, keyed by cell, so a marker
        /// can be found and destroyed when its position is removed.
        /// </summary>
        private Dictionary<CellPositionLayout, Transform> unlockedCellPosMarkers = new Dictionary<CellPositionLayout, Transform>();
        private Dictionary<CellPositionLayout, Transform> visibleCellPosMarkers = new Dictionary<CellPositionLayout, Transform>();

        public Hint CurrentHint { get; private set; }

        public void Display(Hint hint)
        {
            // Hide first removes the markers of any previous hint and clears its IsEditing, so
            // only one hint is edited at a time. The panel is activated before markers are made so
            // that OnEnable's grid subscription is in place. Each position may appear only once
            // per list, because the marker dictionaries use Add, which throws on a repeated key.
            Hide();
            CurrentHint = hint;
            CurrentHint.IsEditing = true;
            gameObject.SetActive(true);

            movesInput.value = CurrentHint.Moves.ToString();
            messageInput.value = CurrentHint.HintMessage;
            // Toggle i is checked when i is in UnlockedBoosterIndexes; for example, indexes {0, 2}
            // check the first and third toggles.
            for (int i = 0; i < boosterToggles.Count; i++)
            {
                boosterToggles[i].value = CurrentHint.UnlockedBoosterIndexes.Contains(i);
            }

            foreach (var cellPos in CurrentHint.VisibleCellPositions)
            {
                AddVisibleCellPosMarker(cellPos);
            }

            foreach (var cellPos in CurrentHint.UnlockedCellPositions)
            {
                AddUnlockedCellPosMarker(cellPos);
            }

            showNextButton.value = CurrentHint.ShowNextButton;
        }

        /// <summary>
        /// Only the markers are removed here. The hint's position lists stay intact, so a later
        /// Display can rebuild the markers from them.
        /// </summary>
        public void Hide()
        {
            if (CurrentHint != null)
            {
                RemoveAllMarkers();
                CurrentHint.IsEditing = false;
            }
            CurrentHint = null;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Listeners are registered once here rather than in OnEnable, so they last across hide and
        /// show. Each handler returns early when no hint is loaded.
        /// </summary>
        void Awake()
        {
            foreach (var toggle in boosterToggles)
            {
                toggle.onChange.Add(new EventDelegate(OnBoosterToggleChanged));
            }

            movesInput.onChange.Add(new EventDelegate(OnMovesInputChanged));
            messageInput.onChange.Add(new EventDelegate(OnMessageInputChanged));
        }

        /// <summary>
        /// Markers are children of grid cells, not of this panel, so activating the panel does not
        /// show them. They are switched on here, and off in OnDisable.
        /// </summary>
        void OnEnable()
        {
            grid.OnTouch += OnCellPosTouch;
            foreach (var kvp in visibleCellPosMarkers)
            {
                kvp.Value.gameObject.SetActive(true);
            }
            foreach (var kvp in unlockedCellPosMarkers)
            {
                kvp.Value.gameObject.SetActive(true);
            }
        }

        void OnDisable()
        {
            grid.OnTouch -= OnCellPosTouch;
            foreach (var kvp in visibleCellPosMarkers)
            {
                kvp.Value.gameObject.SetActive(false);
            }
            foreach (var kvp in unlockedCellPosMarkers)
            {
                kvp.Value.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A touch toggles membership: a position already in the list loses its entry and marker,
        /// and any other position gains both. With neither selection toggle on, the touch does
        /// nothing.
        /// </summary>
        private void OnCellPosTouch(CellPositionLayout cellPos)
        {
            if (CurrentHint == null)
            {
                return;
            }

            if (selectVisibleCellPositions.value)
            {
                if (CurrentHint.VisibleCellPositions.Contains(cellPos))
                {
                    RemoveVisibleCellPos(cellPos);
                }
                else
                {
                    AddVisibleCellPos(cellPos);
                }
            }
            else if (selectUnlockedCellPositions.value)
            {
                if (CurrentHint.UnlockedCellPositions.Contains(cellPos))
                {
                    RemoveUnlockedCellPos(cellPos);
                }
                else
                {
                    AddUnlockedCellPos(cellPos);
                }
            }
        }

        /// <summary>
        /// Walks copies of the key sets because each removal changes the dictionary being
        /// enumerated.
        /// </summary>
        private void RemoveAllMarkers()
        {
            foreach (CellPositionLayout cellPos in new List<CellPositionLayout>(visibleCellPosMarkers.Keys))
            {
                RemoveVisibleCellPosMarker(cellPos);
            }
            foreach (CellPositionLayout cellPos in new List<CellPositionLayout>(unlockedCellPosMarkers.Keys))
            {
                RemoveUnlockedCellPosMarker(cellPos);
            }
        }

        private void AddVisibleCellPos(CellPositionLayout cellPos)
        {
            CurrentHint.VisibleCellPositions.Add(cellPos);
            AddVisibleCellPosMarker(cellPos);
        }

        private void AddVisibleCellPosMarker(CellPositionLayout cellPos)
        {
            // The marker is parented to the cell object, then placed at the cell's world position.
            var marker = NGUITools.AddChild(cellPos.gameObject, visibleCellPosMarkerPrefab.gameObject).transform;
            marker.position = cellPos.transform.position;
            visibleCellPosMarkers.Add(cellPos, marker);
        }

        private void RemoveVisibleCellPos(CellPositionLayout cellPos)
        {
            CurrentHint.VisibleCellPositions.Remove(cellPos);
            RemoveVisibleCellPosMarker(cellPos);
        }

        private void RemoveVisibleCellPosMarker(CellPositionLayout cellPos)
        {
            Destroy(visibleCellPosMarkers[cellPos].gameObject);
            visibleCellPosMarkers.Remove(cellPos);
        }

        private void AddUnlockedCellPos(CellPositionLayout cellPos)
        {
            CurrentHint.UnlockedCellPositions.Add(cellPos);
            AddUnlockedCellPosMarker(cellPos);
        }

        private void AddUnlockedCellPosMarker(CellPositionLayout cellPos)
        {
            var marker = NGUITools.AddChild(cellPos.gameObject, unlockedCellPosMarkerPrefab.gameObject).transform;
            marker.position = cellPos.transform.position;
            unlockedCellPosMarkers.Add(cellPos, marker);
        }

        private void RemoveUnlockedCellPos(CellPositionLayout cellPos)
        {
            CurrentHint.UnlockedCellPositions.Remove(cellPos);
            RemoveUnlockedCellPosMarker(cellPos);
        }

        private void RemoveUnlockedCellPosMarker(CellPositionLayout cellPos)
        {
            Destroy(unlockedCellPosMarkers[cellPos].gameObject);
            unlockedCellPosMarkers.Remove(cellPos);
        }

        private void OnBoosterToggleChanged()
        {
            if (CurrentHint == null)
            {
                return;
            }

            // UIToggle.current is the toggle raising this event, and its index in boosterToggles
            // is the booster index.
            int index = boosterToggles.IndexOf(UIToggle.current);
            if (index < 0)
            {
                return;
            }

            // The Contains checks keep each booster index in the list at most once.
            if (UIToggle.current.value && !CurrentHint.UnlockedBoosterIndexes.Contains(index))
            {
                CurrentHint.UnlockedBoosterIndexes.Add(index);
            }
            else if (!UIToggle.current.value && CurrentHint.UnlockedBoosterIndexes.Contains(index))
            {
                CurrentHint.UnlockedBoosterIndexes.Remove(index);
            }
        }

        private void OnMovesInputChanged()
        {
            if (CurrentHint == null)
            {
                return;
            }

            int moves;
            // Text that fails to parse, such as an empty field or "12a", leaves Moves at its last
            // valid value.
            if (int.TryParse(movesInput.value, out moves))
            {
                CurrentHint.Moves = moves;
            }
        }

        private void OnMessageInputChanged()
        {
            if (CurrentHint == null)
            {
                return;
            }

            CurrentHint.HintMessage = messageInput.value;
        }

        public void OnShowNextButtonChanged()
        {
            if (CurrentHint == null)
            {
                return;
            }
            CurrentHint.ShowNextButton = showNextButton.value;
        }

        public void _OnResetGridBtnClick()
        {
            if (CurrentHint == null)
            {
                return;
            }
            ResetGridInfo();
        }

        /// <summary>
        /// Unlike RemoveAllMarkers, this also removes each position from the hint's lists through
        /// the Remove*CellPos methods. Positions are found through the marker keys, so the loops
        /// walk copies of those keys.
        /// </summary>
        private void ResetGridInfo()
        {
            foreach (CellPositionLayout cellPos in new List<CellPositionLayout>(visibleCellPosMarkers.Keys))
            {
                RemoveVisibleCellPos(cellPos);
            }
            visibleCellPosMarkers.Clear();

            foreach (CellPositionLayout cellPos in new List<CellPositionLayout>(unlockedCellPosMarkers.Keys))
            {
                RemoveUnlockedCellPos(cellPos);
            }
            unlockedCellPosMarkers.Clear();
        }

    }
}
