/*
 * Shows one selection marker on a cell. The marker is a special one when the cell's block view
 * name has an entry in specialSelectionObjects, and mainSelection otherwise. UpdateSelection hides
 * every marker, then shows the chosen one only for a non-null cell and places it on that cell. For
 * a special marker it also caches the block's view transform, and LateUpdate copies that
 * transform's position and scale onto the marker every frame.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.grid;
using UnityEngine;

public class SelectCornerChooser : MonoBehaviour
{
    [SerializeField]
    private GameObject mainSelection;

    [SerializeField]
    private List<SelectionObject> specialSelectionObjects = new List<SelectionObject>();

    private Transform cachedSelectionTransform;

    private Transform cachedViewTransform;

    private Dictionary<string, GameObject> selectionDict = new Dictionary<string, GameObject>();

    private void Start()
    {
        for (int num = specialSelectionObjects.Count - 1; num >= 0; num--)
        {
            // Dictionary.Add throws on a duplicate ViewName. The map is filled in Start, so an
            // UpdateSelection call before Start always falls back to mainSelection.
            selectionDict.Add(specialSelectionObjects[num].ViewName, specialSelectionObjects[num].GO);
        }
    }

    private void LateUpdate()
    {
        if (cachedViewTransform != null)
        {
            // LateUpdate runs after all Update calls in the frame, so the marker picks up the
            // view's movement and scale from that same frame.
            cachedSelectionTransform.localScale = cachedViewTransform.localScale;
            cachedSelectionTransform.position = cachedViewTransform.position;
        }
    }

    public void UpdateSelection(CellPosition cellPos)
    {
        DisableAllSelectables();
        GameObject selection;
        if (cellPos != null && cellPos.cell != null && cellPos.cell.block != null && cellPos.cell.block.blockModel != null && selectionDict.ContainsKey(cellPos.cell.block.blockModel.View))
        {
            selection = selectionDict[cellPos.cell.block.blockModel.View];
            cachedViewTransform = cellPos.cell.block.view.mainObject;
        }
        else
        {
            // Clearing the view transform stops LateUpdate from moving mainSelection; it stays
            // where it was placed on the cell.
            cachedViewTransform = null;
            selection = mainSelection;
        }
        // For a null cell the marker stays hidden, but its transform is still cached and no view
        // is tracked.
        selection.SetActive(cellPos != null);
        cachedSelectionTransform = selection.transform;
        if (cellPos != null)
        {
            cachedSelectionTransform.position = cellPos.transform.position;
        }
    }

    private void DisableAllSelectables()
    {
        mainSelection.SetActive(false);
        for (int num = specialSelectionObjects.Count - 1; num >= 0; num--)
        {
            specialSelectionObjects[num].GO.SetActive(false);
        }
    }

    [System.Serializable]
    private struct SelectionObject
    {
        public string ViewName;

        public GameObject GO;
    }
}
