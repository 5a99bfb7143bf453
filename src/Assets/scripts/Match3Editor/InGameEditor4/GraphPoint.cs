/*
 * Raises DeleteRequest with itself when the right mouse button is pressed while NGUI reports the
 * pointer hovering over this point.
 */
using System;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class GraphPoint : MonoBehaviour
    {
        public Action<GraphPoint> DeleteRequest;
        private bool isOver;

        public void Init()
        {
        }

        private void OnHover(bool isOver)
        {
            this.isOver = isOver;
        }

        private void Update()
        {
            if (this.isOver && Input.GetMouseButtonDown(1) && this.DeleteRequest != null)
            {
                this.DeleteRequest(this);
            }
        }
    }
}
