/*
 * Edits one InGameEvent at a time from a panel of NGUI inputs. Display marks the event as being
 * edited and copies its moves, row, column and type into the widgets, and each widget's change
 * handler writes its value back to the event. Hide clears the editing mark and deactivates the
 * panel.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class InGameEventSettings : MonoBehaviour
    {
        [SerializeField]
        private UIInput movesInput;
        [SerializeField]
        private UIInput rowInput;
        [SerializeField]
        private UIInput columnInput;
        [SerializeField]
        private UIPopupList typeList;

        public InGameEvent CurrentEvent { get; private set; }

        /// <summary>
        /// Hides first, so the previously edited event loses its IsEditing flag before the new one
        /// gains it.
        /// </summary>
        public void Display(InGameEvent e)
        {
            Hide();
            CurrentEvent = e;
            CurrentEvent.IsEditing = true;
            gameObject.SetActive(true);

            movesInput.value = CurrentEvent.Moves.ToString();
            rowInput.value = CurrentEvent.Row.ToString();
            columnInput.value = CurrentEvent.Column.ToString();
            typeList.value = CurrentEvent.Type;
        }

        public void Hide()
        {
            if (CurrentEvent != null)
            {
                CurrentEvent.IsEditing = false;
            }
            CurrentEvent = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hooks each widget's change callback once; the handlers do nothing while no event is
        /// shown.
        /// </summary>
        private void Awake()
        {
            movesInput.onChange.Add(new EventDelegate(OnMovesInputChanged));
            rowInput.onChange.Add(new EventDelegate(OnRowInputChanged));
            columnInput.onChange.Add(new EventDelegate(OnColumnInputChanged));
            typeList.onChange.Add(new EventDelegate(OnTypeListChanged));
        }

        private void OnTypeListChanged()
        {
            if (CurrentEvent == null)
            {
                return;
            }
            CurrentEvent.Type = typeList.value;
        }

        private void OnMovesInputChanged()
        {
            if (CurrentEvent == null)
            {
                return;
            }
            int moves;
            // Text that doesn't parse as an integer, such as 12a or an empty field, leaves the
            // event's previous value unchanged.
            if (int.TryParse(movesInput.value, out moves))
            {
                CurrentEvent.Moves = moves;
            }
        }

        private void OnRowInputChanged()
        {
            if (CurrentEvent == null)
            {
                return;
            }
            int row;
            if (int.TryParse(rowInput.value, out row))
            {
                CurrentEvent.Row = row;
            }
        }

        private void OnColumnInputChanged()
        {
            if (CurrentEvent == null)
            {
                return;
            }
            int column;
            if (int.TryParse(columnInput.value, out column))
            {
                CurrentEvent.Column = column;
            }
        }        
    }
}
