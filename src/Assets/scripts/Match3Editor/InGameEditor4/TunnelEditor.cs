/*
 * Edits a single tunnel on the editor grid: a start cell, a finish cell and an ordered path of
 * cells stored in an InGameTunnelModel. Four mode toggles map to cell actions. While the component
 * is enabled, each grid touch creates the model if needed, runs the action for the current mode,
 * and refreshes a validity label. Each tunnel cell gets a marker object parented to that cell,
 * tracked in a dictionary by cell and hidden while the component is disabled. A tunnel assigned
 * before the grid exists waits for GridCreated, and its cells missing from the grid are dropped
 * from the model with an error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class TunnelEditor : MonoBehaviour
    {
        /// <summary>
        /// Negative codes returned by CheckCellPosInTunnel alongside path indices, which are 0 or
        /// more.
        /// </summary>
        private const short START_INDEX = -3;
        private const short FINISH_INDEX = -2;
        private const short NOPE_INDEX = -1;

        [SerializeField]
        private EditorGrid grid;

        [SerializeField]
        [UnityEngine.HeaderAttribute("Toggles")]
        private UIToggle clearToggle;
        [SerializeField]
        private UIToggle startToggle;
        [SerializeField]
        private UIToggle finishToggle;
        [SerializeField]
        private UIToggle pathToggle;
        [SerializeField]
        private UIToggle tunnelTargetToggle;
        [SerializeField]
        private UIToggle forbidFallToggle;

        [SerializeField]
        [UnityEngine.HeaderAttribute("Markers")]
        private Transform startMarkerPrefab;
        [SerializeField] 
        private Transform finishMarkerPrefab;
        [SerializeField]
        private Transform pathMarkerPrefab;

        [SerializeField]
        [UnityEngine.HeaderAttribute("Labels")]
        private UILabel tunnelValidityLabel;

        private InGameTunnelModel tunnel;

        /// <summary>
        /// Set when a tunnel is assigned before the grid is built, so OnGridCreated draws it then.
        /// </summary>
        private bool createTunnelAfterGridCreation;
        private bool drawMarkersOnEnable;
        
        /// <summary>
        /// One marker per tunnel cell. Dictionary.Add throws if a cell already has one, so the add
        /// actions first check that the cell is not in the tunnel.
        /// </summary>
        private readonly Dictionary<CellPositionLayout, Transform> markers = new Dictionary<CellPositionLayout, Transform>();
        private readonly Dictionary<UIToggle, System.Action<CellPositionLayout>> actions = new Dictionary<UIToggle, System.Action<CellPositionLayout>>();
        /// <summary>
        /// Null until a mode toggle changes, and touches do nothing while it is null.
        /// </summary>
        private System.Action<CellPositionLayout> currentAction;

        private bool isActive;

        public InGameTunnelModel Tunnel
        {
            get
            {
                if (tunnel == null)
                {
                    return null;
                }

                // Each read copies the forbid-fall toggle into the model, so callers get the
                // current checkbox value.
                tunnel.ForbidFallIntoTunnel = ForbidFall;
                return tunnel;
            }

            set
            {
                if (tunnel != null)
                {
                    // Only the markers are cleared; the old model itself is not changed.
                    ClearTunnel();
                }

                tunnel = value;
                createTunnelAfterGridCreation = false;

                if (tunnel != null)
                {
                    // With the grid built, markers are drawn now; otherwise drawing waits for
                    // OnGridCreated.
                    if (grid.IsCreated)
                    {
                        OnTunnelAcquired();
                    }
                    else
                    {
                        createTunnelAfterGridCreation = true;
                    }
                }
            }
        }

        public bool TunnelTarget
        {
            get
            {
                return tunnelTargetToggle.value;
            }
            set
            {
                tunnelTargetToggle.value = value;
            }
        }

        public bool ForbidFall
        {
            get
            {
                return forbidFallToggle.value;
            }

            set
            {
                forbidFallToggle.value = value;
            }
        }

        #region CALLBACKS

        public void OnToggleChanged ()
        {
            if (!isActive)
            {
                return;
            }

            // UIToggle.current is the NGUI toggle raising this change. The tunnel-target and
            // forbid-fall toggles are not registered, so only the four mode toggles reach here.
            if (!actions.ContainsKey(UIToggle.current))
            {
                Debug.LogError("There is no pressed key in dictionary");
                return;
            }

            currentAction = actions[UIToggle.current];
        }

        public void ClearTunnel()
        {
            // Entries whose marker is already null are skipped, but every entry is removed from
            // the dictionary afterwards.
            foreach (var m in markers)
            {
                if (m.Value != null)
                {
                    Destroy(m.Value.gameObject);
                }
            }

            markers.Clear();
        }

        #endregion

        #region UNITY_METHODS

        private void Awake()
        {
            actions.Add(clearToggle, ClearCell);
            actions.Add(startToggle, AddStartCell);
            actions.Add(finishToggle, AddFinishCell);
            actions.Add(pathToggle, AddPathCell);
            
            clearToggle.onChange.Add(new EventDelegate(OnToggleChanged));
            startToggle.onChange.Add(new EventDelegate(OnToggleChanged));
            finishToggle.onChange.Add(new EventDelegate(OnToggleChanged));
            pathToggle.onChange.Add(new EventDelegate(OnToggleChanged));
            
            // Subscribed in Awake and not removed in this class, so grid rebuilds are seen even
            // while the component is disabled.
            grid.GridCreated += OnGridCreated;
        }

        private void OnEnable()
        {
            isActive = true;
            
            // Touches are handled only while enabled; OnDisable removes this subscription.
            grid.OnTouch += OnCellPosTouch;

            if (drawMarkersOnEnable)
            {
                OnTunnelAcquired();
                drawMarkersOnEnable = false;
            }
            else
            {
                // Shows the markers that OnDisable hid.
                foreach (var m in markers)
                {
                    m.Value.gameObject.SetActive(true);
                }
            }
        }

        private void OnDisable()
        {
            isActive = false;
            
            grid.OnTouch -= OnCellPosTouch;

            foreach (var m in markers)
            {
                m.Value.gameObject.SetActive(false);
            }
        }

        private void OnCellPosTouch(CellPositionLayout cp)
        {
            if(!isActive)
                return;
            
            // The first touch creates an empty model through the Tunnel setter.
            CheckTunnel();

            if (currentAction != null)
            {
                currentAction(cp);
                // The label is refreshed only when an action ran.
                UpdateTunnelValidityLabel();
            }
        }

        #endregion

        #region CELL_OPERATIONS

        private void AddStartCell(CellPositionLayout cp)
        {
            // A cell already in the tunnel in any role is refused, and so is a second start. An
            // existing start must be cleared before it can move.
            if (CheckCellPosInTunnel(cp) != NOPE_INDEX || tunnel.IsStartDefined)
            {
                return;
            }

            tunnel.StartCol = cp.Column;
            tunnel.StartRow = cp.Row;

            AddMarker(cp, startMarkerPrefab);
        }

        private void AddFinishCell(CellPositionLayout cp)
        {
            // Same rules as the start: a used cell or an already defined finish is refused.
            if (CheckCellPosInTunnel(cp) != NOPE_INDEX || tunnel.IsFinishDefined)
            {
                return;
            }

            tunnel.FinishCol = cp.Column;
            tunnel.FinishRow = cp.Row;

            AddMarker(cp, finishMarkerPrefab);
        }

        private void AddPathCell(CellPositionLayout cp)
        {
            // Path cells are appended in touch order, so PathCols and PathRows stay parallel lists
            // with one entry per cell.
            if (CheckCellPosInTunnel(cp) != NOPE_INDEX)
            {
                return;
            }

            tunnel.PathCols.Add(cp.Column);
            tunnel.PathRows.Add(cp.Row);

            AddMarker(cp, pathMarkerPrefab);
        }

        private void ClearCell(CellPositionLayout cp)
        {
            int cellIndex = CheckCellPosInTunnel(cp);
            switch (cellIndex)
            {
                case START_INDEX:
                    tunnel.RemoveStart();
                    break;
                case FINISH_INDEX:
                    tunnel.RemoveFinish();
                    break;
                // A cell outside the tunnel has nothing to clear and no marker to remove.
                case NOPE_INDEX:
                    return;
                default:
                    // Any other value is a path index; for example, 1 removes the second path
                    // cell.
                    tunnel.RemoveCellFromPath(cellIndex);
                    break;
            }

            RemoveMarker(cp);
        }

        /// <summary>
        /// Start is tested before finish, and both before the path. For path columns [2, 4] and
        /// rows [1, 1], touching column 4, row 1 returns 1, and a cell in no role returns
        /// NOPE_INDEX.
        /// </summary>
        private int CheckCellPosInTunnel(CellPositionLayout cp)
        {
            if(tunnel.StartCol == cp.Column && tunnel.StartRow == cp.Row) { return START_INDEX; }
            if(tunnel.FinishCol == cp.Column && tunnel.FinishRow == cp.Row) { return FINISH_INDEX; }
            
            for(int i = 0; i < tunnel.PathCols.Count; i++)
            {
                if (tunnel.PathCols[i] == cp.Column && tunnel.PathRows[i] == cp.Row)
                {
                    return i;
                }
            }

            return NOPE_INDEX;
        }

        #endregion

        private void CheckTunnel()
        {
            if (tunnel == null)
            {
                Tunnel = new InGameTunnelModel();
            }
        }

        private void OnGridCreated(EditorGrid g)
        {
            if (createTunnelAfterGridCreation)
            {
                createTunnelAfterGridCreation = false;
                OnTunnelAcquired();
            }
            else
            {
                // A grid rebuilt with no tunnel waiting drops the current tunnel and clears its
                // markers.
                Tunnel = null;
            }
        }

        private void OnTunnelAcquired()
        {
            // The toggle takes the model's value here, the reverse of the Tunnel getter.
            ForbidFall = tunnel.ForbidFallIntoTunnel;

            // A null cell from the grid indexer makes TryAddMarker fail, and the start is then
            // removed from the model.
            if (tunnel.IsStartDefined && !TryAddMarker(grid[tunnel.StartCol, tunnel.StartRow], startMarkerPrefab))
            {
                WriteSomething("Cell marked as start of the tunnel doesnt exist, removing it from tunnel", LogType.Error);
                tunnel.RemoveStart();
            }

            if (tunnel.IsFinishDefined && !TryAddMarker(grid[tunnel.FinishCol, tunnel.FinishRow], finishMarkerPrefab))
            {
                WriteSomething("Cell marked as finish of the tunnel doesnt exist, removing it from tunnel", LogType.Error);
                tunnel.RemoveFinish();
            }

            List<int> indicesToRemove = new List<int>();
            for (int i = 0; i < tunnel.PathCols.Count; i++)
            {
                if (!TryAddMarker(grid[tunnel.PathCols[i], tunnel.PathRows[i]], pathMarkerPrefab))
                {
                    WriteSomething("Cell marked as path of tunnel doesnt exist, removing it from tunnel", LogType.Error);
                    indicesToRemove.Add(i);
                }
            }

            // Removes in reverse so earlier removals don't shift indices still to be removed. With
            // indices [1, 3], removing 1 first would move the old index 3 to 2.
            for (int i = indicesToRemove.Count - 1; i >= 0; i--)
            {
                tunnel.RemoveCellFromPath(indicesToRemove[i]);
            }

            UpdateTunnelValidityLabel();
        }

        #region MARKERS

        /// <summary>
        /// Returns false for a null cell and adds no marker.
        /// </summary>
        private bool TryAddMarker(CellPositionLayout cp, Transform marker)
        {
            if (cp == null)
            {
                return false;
            }

            AddMarker(cp, marker);
            return true;
        }

        private void AddMarker(CellPositionLayout cp, Transform marker)
        {
            // NGUITools.AddChild parents the marker under the cell, so Unity destroys it along
            // with the cell. The world position is then set to the cell's own.
            Transform markerInstance = NGUITools.AddChild(cp.gameObject, marker.gameObject).transform;
            markerInstance.position = cp.transform.position;
            markers.Add(cp, markerInstance);
            // A marker added while this object is inactive starts hidden like the others, and
            // OnEnable shows it.
            if (!gameObject.activeSelf)
            {
                markerInstance.gameObject.SetActive(false);
            }
        }

        private void RemoveMarker(CellPositionLayout cp)
        {
            // Throws KeyNotFoundException if the cell has no marker; ClearCell calls it only after
            // finding the cell in the tunnel.
            Destroy(markers[cp].gameObject);
            markers.Remove(cp);
        }

        #endregion

        private void UpdateTunnelValidityLabel ()
        {
            if(tunnelValidityLabel == null)
                return;
            
            // Validity is reported only for a model whose IsInited is true.
            if (tunnel.IsInited)
            {
                tunnelValidityLabel.text = tunnel.IsValid ? "Tunnel is valid" : "Tunnel is not valid";
            }
            else
            {
                tunnelValidityLabel.text = "Tunnel doesnt exist";
            }
        }
        
        /// <summary>
        /// Writes to the Unity console and shows a toast at the matching level. Exception is
        /// reported as Error, and Assert matches no case, so nothing is written for it.
        /// </summary>
        private void WriteSomething(string str, LogType logType = LogType.Log)
        {
            switch (logType)
            {
                case LogType.Log:
                    Debug.Log(str);
                    Assets.modules.Toast.Toast.Log(str, Assets.modules.Toast.Toast.LogLevel.Debug,4);
                    break;
                case LogType.Warning:
                    Debug.LogWarning(str);
                    Assets.modules.Toast.Toast.Log(str, Assets.modules.Toast.Toast.LogLevel.Warning,4);
                    break;
                case LogType.Exception:
                case LogType.Error:
                    Debug.LogError(str);
                    Assets.modules.Toast.Toast.Log(str, Assets.modules.Toast.Toast.LogLevel.Error,4);
                    break;
            }
        }
    }
}
