using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.blocks.view
{
    /// <summary>
    /// A part of a block view (one stage of a life counter, a border piece) that is bound to its
    /// view and the grid when the view is set up, and drawn on the view's layer.
    /// </summary>
    public class InGameViewItemPart : MonoBehaviour
    {
        protected BlockView view;
        protected InGameGrid grid;

        public virtual void SetView(BlockView view, InGameGrid grid)
        {
            this.view = view;
            this.grid = grid;
            GameObjectUtils.MoveToLayer(transform, view.gameObject.layer);
        }
    }
}
