/*
 * A touch-driven boost that puts one block, built from the model bank's copy of its configured
 * model, on the touched cell position. The bank lookup is done on the first touch and reused
 * afterwards. onUsing and onActionComplete are then called.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using System.Collections.Generic;
using UnityEngine;

public class SetConcreteBlockBoost : LocalBoost {
    [SerializeField]
    private BlockModelProvider concreteBlockModel;
    [SerializeField]
    private BlockFactoryController blockFactory;
    [SerializeField]
    private AbstractBlockSetter blockSetter;

    private BlockModel originalConcreteBlockModel = null;

    private ModelBankProvider blockModelBank {
        get{
           return (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
        }
    }

    protected override void OnTouchUp(CellPosition cellPos) {
        base.OnTouchUp(cellPos);

        if (originalConcreteBlockModel == null) {
            // Looks up the bank's model matching the provided model, so created blocks use the
            // bank's instance.
            originalConcreteBlockModel = blockModelBank.modelBank.getModelFromBank(concreteBlockModel.GetModel(typeof(BlockModel)) as BlockModel) as BlockModel;
        }
            
        blockSetter.setBlocks(new List<Block>() { blockFactory.createBlock(originalConcreteBlockModel)}, cellPos);
        onUsing();
        onActionComplete();
    }
}
