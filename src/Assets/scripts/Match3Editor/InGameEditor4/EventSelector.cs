/*
 * Keeps an ordered list of in-game event rows shown in an NGUI grid, and mirrors each event onto
 * the editor cell grid as brush-drawn element layouts. AddEvent creates a row, subscribes to its
 * delete, edit, up and down requests, and draws the matching brushes at its cell. The handlers
 * then reorder the list, move the brush, or unsubscribe, destroy and erase. The Events list is the
 * single source of row order because the grid's custom sort reads it, so each reorder is followed
 * by a deferred grid reposition. EventCountChanged is raised after each add and each single
 * delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class EventSelector : MonoBehaviour
    {
        [SerializeField] private InGameEvent           prefab;
        [SerializeField] private UIGrid                grid;
        [SerializeField] private InGameEventSettings   eventSettings;
        [SerializeField] private EditorGrid            cellGrid;
        [SerializeField] private List<EventBrushes>    eventBrushes;
        public event Action EventCountChanged;

        #region UNITY_METHODS

        private void Awake()
        {
            Events              =  new List<InGameEvent>();
            // Sorts grid children by their position in Events, so swapping two list entries and
            // repositioning is enough to swap two rows. A child whose component is not in the list
            // gets index -1 from IndexOf and sorts first.
            grid.onCustomSort   =  (tr1, tr2) =>
            {
                InGameEvent e1 = tr1.GetComponent<InGameEvent>();
                InGameEvent e2 = tr2.GetComponent<InGameEvent>();
                return Events.IndexOf(e1) - Events.IndexOf(e2);
            };
        }

        #endregion

        public List<InGameEvent> Events { get; private set; }

        /// <summary>
        /// A fresh event starts at 0 moves on cell (0, 0) with the "redButterfly" type and is
        /// opened in the settings panel at once.
        /// </summary>
        public void AddEmptyEvent()
        {
            var e = AddEvent(0, 0, 0, "redButterfly");
            eventSettings.Display(e);
        }

        public InGameEvent AddEvent(int moves ,int r, int c, string type)
        {
            // NGUITools.AddChild parents the instance under the grid, so it becomes one of the
            // children the custom sort orders.
            var e = NGUITools.AddChild(grid.gameObject, prefab.gameObject).GetComponent<InGameEvent>();
            e.Init(moves,r, c, type);
            
            e.DeleteRequest += OnEventDeleteRequest;
            e.EditRequest   += OnEventEditRequest;
            e.UpRequest     += OnEventUpRequest;
            e.DownRequest   += OnEventDownRequest;
            
            Events.Add(e);
            
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            
            // cellGrid is indexed column first, then row.
            var l = cellGrid[c,r];
            // Every brush entry whose Type matches draws, not just the first one found.
            for (int i = eventBrushes.Count - 1; i >= 0; i--)
            {
                var eb = eventBrushes[i];
                if(eb.Type != type)
                    continue;
                eb.Brush.Draw(l,null,moves);
            }
            
            EventCountChanged?.Invoke();
            
            return e;
        }
        
        public void DeleteAllEvents()
        {
            // Iterates a copy because DeleteEvent removes each event from Events during the loop.
            foreach (var e in new List<InGameEvent>(Events))
            {
                // Passing false skips a reposition per event, and a single reposition is scheduled
                // after the loop. DeleteBrush still reads the event's Column and Row afterwards,
                // which works because Destroy only takes effect at the end of the frame.
                DeleteEvent(e, false);
                DeleteBrush(e.Column,e.Row);
            }
            Events.Clear();
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        private void OnEventDeleteRequest(InGameEvent sender)
        {
            DeleteBrush(sender.Column,sender.Row);
            DeleteEvent(sender, true);
        }

        private void OnEventEditRequest(InGameEvent sender)
        {
            ChangeBrush(sender);
            eventSettings.Display(sender);
        }

        private void OnEventUpRequest(InGameEvent sender)
        {
            var i = Events.IndexOf(sender);
            
            // Index 0 is already first, and -1 means the sender is not in the list; both leave the
            // order unchanged.
            if (i <= 0)
                return;
            
            Events[i]       = Events[i-1];
            Events[i-1]     = sender;

            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        private void OnEventDownRequest(InGameEvent sender)
        {
            var i = Events.IndexOf(sender);
            
            // The last event cannot move further down.
            if (i >= Events.Count - 1)
                return;
            
            Events[i]       = Events[i+1];
            Events[i+1]     = sender;

            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        private void DeleteEvent(InGameEvent e, bool isRepositionGrid)
        {
            Events.Remove(e);
            e.DeleteRequest -= OnEventDeleteRequest;
            e.EditRequest   -= OnEventEditRequest;
            e.UpRequest     -= OnEventUpRequest;
            e.DownRequest   -= OnEventDownRequest;
            // Hides the settings panel only if it is showing the event being deleted.
            if (eventSettings.CurrentEvent == e)
                eventSettings.Hide();
            Destroy(e.gameObject);
            if (isRepositionGrid)
                CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
            EventCountChanged?.Invoke();
        }

        /// <summary>
        /// Waits one frame before Reposition so objects added or destroyed this frame are settled.
        /// It runs on the shared CoroutineRunner, so the null check covers the grid being destroyed
        /// in the meantime.
        /// </summary>
        private IEnumerator RepositionGrids()
        {
            yield return null;
            if (grid != null)
                grid.Reposition();
        }

        #region brushes
        
        /// <summary>
        /// Erases the brush at the event's saved OldColumn/OldRow, then redraws it at the current
        /// cell with the current Moves. Nothing is redrawn when the current cell does not exist.
        /// </summary>
        private void ChangeBrush(InGameEvent gameEvent)
        {
            DeleteBrush(gameEvent.OldColumn, gameEvent.OldRow);
            
            var l = cellGrid[gameEvent.Column, gameEvent.Row];
            if(l == null)
                return;

            for (int i = eventBrushes.Count - 1; i >= 0; i--)
            {
                var eb = eventBrushes[i];
                if(eb.Type != gameEvent.Type)
                    continue;
                eb.Brush.Draw(l,null,gameEvent.Moves);
            }
        }

        /// <summary>
        /// Removes every element layout whose object name contains "InGameEvent" from the cell at
        /// column c, row r; other layouts in the cell are kept.
        /// </summary>
        private void DeleteBrush(int c, int r)
        {
            var l = cellGrid[c,r];
            var e = l.ElementLayouts;
            foreach(ElementLayout e1 in e)
            {
                if(e1.name.Contains("InGameEvent"))
                    l.RemoveElementLayout(e1);
            }
        }
        
        #endregion
    }
}
