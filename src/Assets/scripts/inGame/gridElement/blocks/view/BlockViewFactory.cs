/*
 * Ties one view type name to a pool, and createBlockView takes a BlockView from that pool. The
 * method is virtual, so subclasses can replace how the view is obtained.
 */
using Assets.modules.utils.pool;
using Assets.scripts.inGame.gridElement.blocks.view;
using UnityEngine;

namespace Assets.Scripts.inGame.gridElement.blocks.view
{
    public class BlockViewFactory : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        public string _blockViewType;
        // ReSharper disable once InconsistentNaming
        public ObjectPoolWrapper _pool;

        public string blockViewType => this._blockViewType;

        public virtual BlockView createBlockView()
        {
            return this._pool.getObject<BlockView>();
        }
    }
}
