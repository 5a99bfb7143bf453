/*
 * Fills an NGUI popup with named preset curves. After skipping the first change callback, it
 * reshapes the linked Graph with the chosen preset's 0–1 values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    [RequireComponent(typeof(UIPopupList))]
    public class GraphPatternSelector : MonoBehaviour
    {
        [SerializeField]
        private Graph graph;
        private UIPopupList popupList;
        /// <summary>
        /// Values are graph fractions: "1" and "0" are flat two-point lines along the top and
        /// bottom edges.
        /// </summary>
        private Dictionary<string, float[]> points = new Dictionary<string, float[]>()
        {
            {"1", new[] {1f, 1}},
            {"0", new[] {0f, 0}},
            {"test",new[] {0f,0.01f,0.03f,0.06f,0.15f,0.5f,0.85f,0.93f,0.97f,0.99f,1f}}
        };
        private bool firstSelect;
        private void Awake()
        {
            this.popupList = this.GetComponent<UIPopupList>();
            // Items and itemData come from the same dictionary's Keys and Values, whose orders
            // match, so each name pairs with its own array.
            this.popupList.items = this.points.Keys.ToList();
            this.popupList.itemData = this.points.Values.Cast<object>().ToList();
            this.popupList.onChange.Add(new EventDelegate(this.OnSelected));
        }
        private void OnSelected()
        {
            if (!this.firstSelect)
            {
                this.firstSelect = true;
                return;
            }
            this.graph.Init((float[])this.popupList.data);
        }
    }
}
