/*
 * Maps view type names to the factories in _blockViewFactories and hands creation of a view to the
 * matching factory. The map is built lazily on first use.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.blocks.view;

using UnityEngine;

namespace Assets.scripts.inGame
{
    public class BlockViewFactoryController : MonoBehaviour
    {
        public List<BlockViewFactory> _blockViewFactories;
        private Dictionary<string, BlockViewFactory> _blockViewFactoryMap;

        private Dictionary<string, BlockViewFactory> blockViewFactoryMap
        {
            get
            {
                // The map is built only once, so changes to _blockViewFactories after the first
                // lookup are not reflected in it.
                if (_blockViewFactoryMap == null)
                {
                    _blockViewFactoryMap = new Dictionary<string, BlockViewFactory>();
                    foreach (BlockViewFactory blockViewFactory in _blockViewFactories)
                    {
                        // Empty slots in the serialized list are skipped.
                        if(blockViewFactory == null)
                        {
                            continue;
                        }

                        // When two factories declare the same type, the first one is kept and each
                        // later one is only logged.
                        if (!_blockViewFactoryMap.ContainsKey(blockViewFactory.blockViewType))
                        {
                            _blockViewFactoryMap.Add(blockViewFactory.blockViewType, blockViewFactory);
                        }
                        else
                        {
                            Debug.LogError(String.Format("duplicate in BlockViewFactory.blockViewType | factory.go.name:{0}  factory.blockViewType:{1}", blockViewFactory.gameObject.name, blockViewFactory.blockViewType));
                        }
                    }
                }
                return _blockViewFactoryMap;
            } 
        }

        public BlockView createBlockView(string blockViewType)
        {
            BlockView res = null;
            BlockViewFactory factory;
            // An unknown type gives null instead of throwing, but a null type name makes the
            // dictionary lookup throw ArgumentNullException.
            if (!blockViewFactoryMap.TryGetValue(blockViewType, out factory))
            {
                return null;
            }
            res = factory.createBlockView();
            return res;
        }
    }
}
