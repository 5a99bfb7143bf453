/*
 * Highlights chosen board cells and boost buttons by moving them onto accent render layers, which
 * the two accent cameras switched on by ShowAccent draw. ShowAccent also locks screen rotation and
 * the scroll settings buttons, then passes the mask's cell coordinates to ShowGridAccent and its
 * boost indexes to ShowBoostAccent. Every change first records the old layer or parent in layers,
 * uiLayers or uiParents. HideAccent puts those records back and clears them, so each ShowAccent
 * needs a HideAccent before the next one.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Modules.utils.DeviceStatus;

public class InGameUIAccent : MonoBehaviour 
{
    [SerializeField] private string uiAccentLayerName;
    [SerializeField] private string inGameAccentLayerName;
    [SerializeField] private Camera uiAccentCamera;
    [SerializeField] private Transform uiAccentParent;
    [SerializeField] private Camera inGameAccentCamera;
    [SerializeField] private Assets.Scripts.inGame.grid.InGameGrid grid;
    [SerializeField] private Transform shuffle;
    [SerializeField] private Transform[] boosts;
    [SerializeField] private ScrollSettingsPanel scrollSettingsPanel;
    
    private DeviceStatus _deviceStatus;
    private int uiAccentLayer;
    private int inGameAccentLayer;
    /// <summary>
    /// Original layer of each renderer object changed by SetLayer; only the first recorded value is
    /// kept, so repeated accenting still restores the pre-accent layer.
    /// </summary>
    private Dictionary<GameObject, int> layers = new Dictionary<GameObject, int>();
    /// <summary>
    /// Old layer of every transform SetUILayer touched, appended in the order they were visited.
    /// </summary>
    private List<GenericPairClass<GameObject, int>> uiLayers = new List<GenericPairClass<GameObject, int>>();
    private Dictionary<Transform, Transform> uiParents = new Dictionary<Transform, Transform>();

    public void ShowAccent(IInGameUIMaskModel mask)
    {
        if (_deviceStatus != null)
        {
            _deviceStatus.LockRotation();
        }
        uiAccentCamera.enabled = true;
        inGameAccentCamera.enabled = true;

        if (scrollSettingsPanel != null)
        {
            scrollSettingsPanel.LockButtons();
        }
        
        // Columns and rows are parallel arrays read at the same index, so rows must be at least as
        // long as columns.
        if (mask.cellPosColumns != null && mask.cellPosRows != null)
        {
            ShowGridAccent(mask.cellPosColumns, mask.cellPosRows);
        }

        if (mask.visibleBoostIndexes != null)
        {
            ShowBoostAccent(mask.visibleBoostIndexes);
        }         
    }

    public void HideAccent()
    {
        uiAccentCamera.enabled = false;
        inGameAccentCamera.enabled = false;

        if (scrollSettingsPanel != null)
        {
            scrollSettingsPanel.UnLockButtons();
        }
        
        RestoreLayers();
        RestoreUILayers();
        RestoreUIParents();
        _deviceStatus.UnlockRotation();
    }

    private void Awake()
    {
        _deviceStatus = DeviceStatus.Instance;
        // Layer names are turned into indices once; LayerMask.NameToLayer gives -1 for a name the
        // project does not define.
        uiAccentLayer = LayerMask.NameToLayer(uiAccentLayerName);
        inGameAccentLayer = LayerMask.NameToLayer(inGameAccentLayerName);
    }

    private void ShowGridAccent(int[] columns, int[] rows)
    {      
        // The shuffle hierarchy goes through SetUILayer, so it is recorded in uiLayers and
        // restored by RestoreUILayers.
        SetUILayer(shuffle, inGameAccentLayer);

        // Marks which sector-local cells were accented, for the bear check below.
        var checkedCells = new bool[grid.width, grid.height];
        for (int i = 0; i < columns.Length; i++)
        {
            int gridColPos;
            int gridRowPos;
            // Coordinates outside the current sector are logged and skipped, and they are not
            // marked in checkedCells.
            if (!grid.ConvertToLocal(columns[i], rows[i], out gridColPos, out gridRowPos))
            {
                DebugConsole.Log("Accent pos is out of current sector");
                continue;
            }

            CellPosition cellPos = grid[gridColPos, gridRowPos];
            if (cellPos != null)
            {
                // The layer is read before SetLayer changes it, so the cell's border parts can be
                // put back on it.
                var rootLayer = cellPos.gameObject.layer;
                SetLayer(cellPos.gameObject, inGameAccentLayer);
				if (cellPos.cell != null)
        		{
            		cellPos.cell.SetAccent(inGameAccentLayer);
        		}
                cellPos.SetOldLayerToBorderParts(rootLayer);
            }
            else
            {
                Debug.LogWarning(string.Format("cellPos is null c:{0} r:{1}", columns[i], rows[i]));
            }
            // Marked even when the cell position is null.
            checkedCells[gridColPos, gridRowPos] = true;
        }

        //adding non grid cells
        for (int i = 0; i < grid.nonGridCells.Count; i++)
        {
            var cell = grid.nonGridCells[i];
            // A bear cell is accented only when every cell it covers was marked; a bear over four
            // cells with only three of them in the mask stays on its own layer.
            if (cell is BearCell)
            {
                var covered = (cell as BearCell).CoveredCellPositions;
                bool isActive = true;
                for (int j = 0; j < covered.Count; j++)
                {
                    if (!checkedCells[covered[j].currentSectorLocalCol, covered[j].currentSectorLocalRow])
                    {
                        isActive = false;
                        break;
                    }
                }
                if (isActive)
                {
                    SetLayer(cell.gameObject, inGameAccentLayer);
                }
            }
        }
    }

    private void ShowBoostAccent(int[] boostIndexes)
    {
        for (int i = 0; i < boostIndexes.Length; i++)
        {
            int boostIndex = boostIndexes[i];
            // Negative or too-large indexes are ignored without a message.
            if (boostIndex >= 0 && boostIndex < boosts.Length)
            {
				SetUILayer(boosts[boostIndex], uiAccentLayer);
                // uiParents.Add throws if the same boost is reparented again before HideAccent
                // clears the map, for example when an index repeats in one mask.
                SetUIParent(boosts[boostIndex], uiAccentParent);
            }
        }
    }

    private void SetLayer(GameObject root, int layer)
    {
        // Only objects that carry a Renderer are moved, and each records its original layer before
        // the change.
        var renderers = root.GetComponentsInChildren<Renderer>(); ;
        for (int i = 0; i < renderers.Length; i++)
        {
            var go = renderers[i].gameObject;
            if (!layers.ContainsKey(go))
            {
                layers.Add(go, go.layer);
            }
            go.layer = layer;
        }
        var renderer = root.GetComponent<Renderer>();
        if (renderer != null)
        {
            if (!layers.ContainsKey(root))
            {
                layers.Add(root, root.layer);
            }
            root.layer = layer;
        }    
    }

    private void SetUILayer(Transform root, int layer)
    {
        // Children are handled before the root, and every transform is recorded whether or not it
        // renders.
        foreach (Transform child in root)
        {
            SetUILayer(child, layer);
        }
        var go = root.gameObject;
        uiLayers.Add(new GenericPairClass<GameObject, int>(go, go.layer));
        go.layer = layer;
    }

    private void SetUIParent(Transform root, Transform parent)
    {
        uiParents.Add(root, root.parent);
        root.parent = parent;
        AlertUIAboutNewParent(root);
    }

    private void AlertUIAboutNewParent(Transform root)
    {
        // Every UIWidget under the moved transform gets ParentHasChanged, both on the move to the
        // accent parent and on the way back.
        var widgets = root.gameObject.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].ParentHasChanged();
        }
        var widget = root.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.ParentHasChanged();
        }
    }

    private void RestoreLayers()
    {
        if (layers == null)
        {
            return;
        }
        foreach (var pair in layers)
        {
            // Objects destroyed while accented compare equal to null in Unity and are skipped.
            if (pair.Key == null)
            {
                continue;
            }
            pair.Key.layer = pair.Value;
        }
        layers.Clear();
    }

    private void RestoreUILayers()
    {
        foreach (var pair in uiLayers)
        {
            pair.left.layer = pair.right;
        }
        uiLayers.Clear();
    }

    private void RestoreUIParents()
    {
        foreach (var pair in uiParents)
        {
            // Each boost goes back under its recorded parent, and its widgets are notified again.
            pair.Key.parent = pair.Value;
            AlertUIAboutNewParent(pair.Key);
        }
        uiParents.Clear();
    }
}
