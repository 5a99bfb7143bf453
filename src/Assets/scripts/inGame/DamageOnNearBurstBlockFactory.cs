/*
 * Block factory that picks a pooled block type from the model's view name, falling back to the
 * base pool, and then finishes setting the block up. createBlock tests the view name against three
 * lookup tables and three fixed names in a set order, then takes an object from the matching pool.
 * It resets that object's local transform, attaches a view from the view factory controller, moves
 * it to the configured layer and raises blockCreatedEvent. The tables and fixed names are filled
 * once in the constructor and only read afterwards.
 */
using Assets.modules.utils.pool;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.gridElement.blocks.view;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame
{
    public class DamageOnNearBurstBlockFactory : BlockFactory
    {
        /// <summary>
        /// Each pool is optional; a null pool disables its branch in createBlock, and the view name
        /// then falls through to the later branches.
        /// </summary>
        public ObjectPoolWrapper shieldsPool;
        public ObjectPoolWrapper prisonPool;
        public ObjectPoolWrapper earthPool;
        public ObjectPoolWrapper plagueEmitterPool;
        public ObjectPoolWrapper plaguePool;

        private Dictionary<string, int> colorBoxesDictionary;
        private Dictionary<string, int> shieldsDictionary;
        private Dictionary<string, int> prisonsDictionary;

        private string earthView;
        private string plagueEmitter;
        private string plague;

        public DamageOnNearBurstBlockFactory()
        {
            // Color box view names mapped to the link bit handed to
            // ColorDamageOnNearestBurstBlock; the three variants of one colour share a bit.
            colorBoxesDictionary = new Dictionary<string, int>()
            {
                { "blue_box_1",     32 },
                { "blue_box_2",     32 },
                { "blue_box_3",     32 },
                { "green_box_1",    64 },
                { "green_box_2",    64 },
                { "green_box_3",    64 },
                { "purple_box_1",   128 },
                { "purple_box_2",   128 },
                { "purple_box_3",   128 },
                { "red_box_1",      256 },
                { "red_box_2",      256 },
                { "red_box_3",      256 },
                { "yellow_box_1",   512 },
                { "yellow_box_2",   512 },
                { "yellow_box_3",   512 },
                { "orange_box_1",   1024 },
                { "orange_box_2",   1024 },
                { "orange_box_3",   1024 }
            };

            // Shield view names with their link bits; createBlock tests this table before the
            // color box table.
            shieldsDictionary = new Dictionary<string, int>()
            {
                { "blue_shield",    32 },
                { "green_shield",   64 },
                { "purple_shield",  128 },
                { "red_shield",     256 },
                { "yellow_shield",  512 },
                { "cyan_shield",    1024 }
            };

            prisonsDictionary = new Dictionary<string, int>()
            {
                { "cats_prison1",   1},
                { "cats_prison2",   2},
                { "cats_prison3",   3},
            };

            earthView = "earthBlockView";
            plagueEmitter = "jb_plagueEmitter";
            plague = "jb_plague";
        }

        public override Block createBlock(BlockModel blockModel)
        {
            // Stays null when no branch applies, for example when every pool including _pool is
            // null, and the method then returns null without firing the event.
            Block block = null;

            if (shieldsPool != null && shieldsDictionary.ContainsKey(blockModel.View))
            {
                var colorBox = shieldsPool.getObject<ColorDamageOnNearestBurstBlock>();
                colorBox.setBlockModel(blockModel, shieldsDictionary[blockModel.View]);
                block = colorBox;
            }
            else if (shieldsPool != null && colorBoxesDictionary.ContainsKey(blockModel.View))
            {
                var colorBox = shieldsPool.getObject<ColorDamageOnNearestBurstBlock>();
                colorBox.setBlockModel(blockModel, colorBoxesDictionary[blockModel.View]);
                block = colorBox;
            }
            else if (prisonPool != null && prisonsDictionary.ContainsKey(blockModel.View))
            {
                var prison = prisonPool.getObject<PrisonBlock>();
                prison.setBlockModel(blockModel);
                block = prison;
            }
            else if (earthPool != null && blockModel.View == earthView)
            {
                var earth = earthPool.getObject<EarthBlock>();
                earth.setBlockModel(blockModel);
                block = earth;
            }
            else if (plagueEmitterPool != null && blockModel.View == plagueEmitter)
            {
                var emitter = plagueEmitterPool.getObject<PlagueEmitterBlock>();
                emitter.setBlockModel(blockModel);
                block = emitter;
            }
            else if (plaguePool != null && blockModel.View == plague)
            {
                var _plague = plaguePool.getObject<PlagueBlock>();
                _plague.setBlockModel(blockModel);
                block = _plague;
            }
            else if (_pool != null)
            {
                block = _pool.getObject<Block>();
                block.setBlockModel(blockModel);
            }

            if (block == null)
                return null;

            // Puts the block at its parent's origin with unit scale and no rotation, whatever
            // transform the pooled object last had.
            block.transform.localPosition = Vector3.zero;
            block.transform.localScale = Vector3.one;
            block.transform.localEulerAngles = Vector3.zero;

            // A view is created only for a non-empty view name with a view factory controller
            // present; a null view leaves the block without one.
            if (!string.IsNullOrEmpty(blockModel.View) && _blockViewFactoryController != null)
            {
                BlockView blockView = _blockViewFactoryController.createBlockView(blockModel.View);

                if (blockView != null)
                {
                    // Parenting comes before the reset so the view's local values are relative to
                    // the block, which centres the view on it.
                    blockView.transform.parent = block.transform;
                    blockView.transform.localPosition = Vector3.zero;
                    blockView.transform.localScale = Vector3.one;
                    blockView.transform.localEulerAngles = Vector3.zero;

                    blockView.setModel(block);
                }
            }

            // Runs after the view is attached, so the view is already under block.transform when
            // the layer move runs.
            GameObjectUtils.MoveToLayer(block.transform, LayerMask.NameToLayer(layerName));

            if (blockCreatedEvent != null)
            {
                // Listeners receive the block fully set up: pooled, positioned, given its view and
                // moved to its layer.
                blockCreatedEvent(block);
            }

            return block;
        }
    }
}
