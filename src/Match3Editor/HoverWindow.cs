/*
 * Base for pop-up windows. Show activates the window, lets the subclass fill it, then sizes the
 * scroll panel's clip region to the content and places the window. Hide lets the subclass clear
 * its content and deactivates it.
 */
using Assets.modules.Toast;
using UnityEngine;

namespace Match3Editor
{
    public abstract class HoverWindow : MonoBehaviour
    {
        public UIScrollView scrollView;
        public UITable table;
        public void Show(Vector3 position, object windowParams)
        {
            this.gameObject.SetActive(true);
            this.FillWindow(windowParams);
            this.table.Reposition();
            var panel = this.scrollView.panel;
            Vector4 vector = panel.baseClipRegion;
            // Measured after filling and repositioning, so the clip region matches the new
            // content.
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(this.scrollView.transform, this.scrollView.transform);
            vector.z = bounds.size.x;
            vector.w = bounds.size.y;
            panel.baseClipRegion = vector;
            panel.Refresh();

            // Offsets the window from position by half the content width against the scroll view's
            // x axis.
            this.transform.position = position - this.scrollView.transform.TransformVector(new Vector3(bounds.extents.x, 0));
        }
        protected abstract void FillWindow(object windowParams);
        protected abstract void CleanWindow();
        public void Hide()
        {
            this.CleanWindow();
            this.gameObject.SetActive(false);
        }
    }
}
