/*
 * A scene component that hands out Block objects from a pool and sets each one up from a model. It
 * attaches a view chosen by the model's View name, moves the block to the named layer and notifies
 * listeners. createBlock is virtual, and callers get the block only after blockCreatedEvent has
 * run.
 */
using Assets.modules.utils.pool;
using Assets.Modules.utils.singletone;
using Assets.Scripts;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using System;
using UnityEngine;

namespace Assets.scripts.inGame
{
    public class BlockFactory : MonoBehaviour
    {
        public string _blockType;

        public ObjectPoolWrapper _pool;

        public Action<Block> blockCreatedEvent;

        public string layerName = "ingameGrid";

		public BlockViewFactoryController _blockViewFactoryController
		{
			get {
				return SceneComponentProvider.GetComponent(typeof(BlockViewFactoryController)) as BlockViewFactoryController;
			}
		}

		public string blockType
		{
			get { return _blockType;  }
		}

		public virtual Block createBlock(BlockModel blockModel) {

			// A pooled object may carry an earlier block's transform, so scale and rotation are
			// reset after the model is set.
			Block block = _pool.getObject<Block>();
			block.setBlockModel(blockModel);

			block.transform.localScale = Vector3.one;
			block.transform.localScale = Vector3.one;
			block.transform.localEulerAngles = Vector3.zero;

			
			// With no view controller, or with a null or empty View, the block is returned without
			// a visual child.
			if (_blockViewFactoryController != null && !string.IsNullOrEmpty( blockModel.View)){
				var view = _blockViewFactoryController.createBlockView(blockModel.View);
				if (view != null)
				{
					view.transform.parent = block.transform;
					view.transform.localScale = Vector3.one;
					view.transform.localPosition = Vector3.zero;
					view.transform.localEulerAngles = Vector3.zero;

					view.setModel(block);
				}
			}
			// LayerMask.NameToLayer returns -1 if layerName is not a defined layer.
			GameObjectUtils.MoveToLayer (block.transform, LayerMask.NameToLayer(layerName));


			if ( blockCreatedEvent != null)
			{
				blockCreatedEvent.Invoke(block);
			}

			return block;
		}
    }
}
