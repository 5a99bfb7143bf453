/*
 * Shows or hides editor grid element layouts by layer, following the child toggle triggers. Awake
 * records each trigger's layer and value in a map and subscribes to its changes, and every change
 * reapplies the map to all cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class LayerCanvasController : MonoBehaviour
    {
        [SerializeField]
        private EditorGrid grid;

        private Dictionary<int, bool> layerVisibilities = new Dictionary<int, bool>();

        private void Awake()
        {
            LayerCanvasTrigger[] triggers = GetComponentsInChildren<LayerCanvasTrigger>();
            foreach (var item in triggers)
            {
                item.ValueChanged += OnTriggerValueChanged;
                // If two triggers share a layer, the later one's value wins here, and afterwards
                // whichever trigger changed last.
                layerVisibilities[item.Layer] = item.Value;
            }
            UpdateLayerCanvases();
        }

        private void OnTriggerValueChanged(LayerCanvasTrigger trigger)
        {
            layerVisibilities[trigger.Layer] = trigger.Value;
            UpdateLayerCanvases();
        }

        private void UpdateLayerCanvases()
        {
            for (int c = 0; c < grid.Width; c++)
            {
                for (int r = 0; r < grid.Height; r++)
                {
                    foreach (var item in grid[c,r].ElementLayouts)
                    {
                        // Layouts on a layer with no trigger keep their current visibility and log
                        // a warning.
                        if (!layerVisibilities.ContainsKey(item.Layer))
                        {
                            Debug.LogWarning("No layer " + item.Layer + " in canvas");   
                            continue;
                        }
                        item.IsDisplay = layerVisibilities[item.Layer];
                    }
                }
            }
        }
    }
}
