/*
 * Shows a collect-blocks win condition. RegisterComponents gets the block model bank provider from
 * the scene. setWinConditionModel either runs Initialize at once or, if the bank is not loaded
 * yet, subscribes Initialize to the bank-changed event. Initialize spawns one view per target
 * block under blockPos, writes the target count and activates the GameObject. When the target list
 * is empty, it does none of this. SetWinCondition is the condition path and only writes the
 * remaining count.
 */
using System;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using Lobby;
using UnityEngine;

namespace Assets.scripts.lobby.popups.winConditionsViewFactory
{
    public class WinConditionViewGetSomeBlock : WinConditionView
    {
        public string key;
        public BlockViewFactoryController bvFactory;
        public Transform blockPos;

        protected ModelBankProvider _modelBankProvider;

        public override void setWinConditionModel(WinConditionModel wcModel)
        {
            base.setWinConditionModel(wcModel);

            // With no provider, Initialize is never reached and the view stays as base setup left
            // it.
            if (_modelBankProvider == null)
            {
                return;
            }

            if (_modelBankProvider.modelBank == null)
            {
                _modelBankProvider.modelBankChangedEvent += Initialize;
            }
            else
            {
                Initialize(_modelBankProvider, _modelBankProvider.modelBank);
            }
        }

        public override void SetWinCondition(WinCondition wc)
        {
            winCondition = wc;
            WinConditionGetSomeBlock blockCondition = wc as WinConditionGetSomeBlock;

            if (blockCondition == null)
            {
                return;
            }

            int targetBlockCount = blockCondition.cBlockCount;

            // Negative remaining counts show as zero, e.g. -2 becomes "0".
            if (targetBlockCount < 0)
            {
                targetBlockCount = 0;
            }

            countLabel.text = Convert.ToString(targetBlockCount);
        }

        protected void Initialize(ModelBankProvider modelBankProvider, ModelBank bank)
        {
            // Unsubscribing first means a later bank change cannot run this again and spawn
            // duplicate block views. When Initialize is called directly, the handler was never
            // added and removing it does nothing.
            _modelBankProvider.modelBankChangedEvent -= Initialize;

            // The bank is read from the provider argument; the bank parameter is not consulted.
            ModelBank currentBank = modelBankProvider.modelBank;
            base.setWinConditionModel(WinConditionModel);

            // This direct cast throws InvalidCastException if the model is not a
            // BlockWinConditionModel.
            BlockWinConditionModel blockWinCond = (BlockWinConditionModel) WinConditionModel;

            // A single target is placed at the blockPos origin, using TargetBlock rather than the
            // list entry.
            if (blockWinCond.TargetBlocks.Count == 1)
            {
                BlockModel blockModel = currentBank.getModelById(blockWinCond.TargetBlock) as BlockModel;

                if (blockModel != null && !string.IsNullOrEmpty(blockModel.View))
                {
                    BlockView blockView = bvFactory.createBlockView(blockModel.View);

                    if (blockView != null)
                    {
                        blockView.transform.parent = blockPos;
                        blockView.transform.localPosition = Vector3.zero;
                        blockView.transform.localScale = Vector3.one;
                    }
                }

                countLabel.text = blockWinCond.TargetBlockCount.ToString();

                gameObject.SetActive(true);
            }

            // Several targets are laid out in a row 30 local units apart: index 0 at x 0, index 2
            // at x 60.
            if (blockWinCond.TargetBlocks.Count > 1)
            {
                for (int i = 0; i < blockWinCond.TargetBlocks.Count; i++)
                {
                    BlockModel blockModel = currentBank.getModelById(blockWinCond.TargetBlocks[i]) as BlockModel;

                    if (blockModel != null && !string.IsNullOrEmpty(blockModel.View))
                    {
                        BlockView blockView = bvFactory.createBlockView(blockModel.View);

                        if (blockView != null)
                        {
                            blockView.transform.parent = blockPos;
                            blockView.transform.localPosition = new Vector3(i * 30, 0, 0);
                            blockView.transform.localScale = Vector3.one;
                        }
                    }
                }

                countLabel.text = blockWinCond.TargetBlockCount.ToString();

                gameObject.SetActive(true);
            }
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();

            _modelBankProvider = (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
        }
    }
}
