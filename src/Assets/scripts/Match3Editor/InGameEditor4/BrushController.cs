/*
 * Routes each grid touch to a brush chosen by the mouse button held at that moment: the active
 * brush for the left button, or the cleaner brush for the right one.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class BrushController : MonoBehaviour
    {
        [SerializeField]
        private ActiveBrushProvider activeBrushProvider;

        [SerializeField]
        private EditorGrid grid;

        #region MonoBehaviour

        void Awake()
        {
            grid.OnTouch += OnTouch;
        }

        #endregion

        void OnTouch(CellPositionLayout sender)
        {
            // Left wins if both buttons are held; with neither held, or no brush set, the touch
            // does nothing.
            Brush brush = null;
            if (Input.GetMouseButton(0))
                brush = activeBrushProvider.ActiveBrush;
            else if (Input.GetMouseButton(1))
                brush = activeBrushProvider.CleanerActiveBrush;

            if (brush != null)
                brush.Draw(sender);
        }
    }
}
