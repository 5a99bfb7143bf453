/*
 * Generation rule that appends one block to the base rule's result. That block's model is the
 * bank's counterpart of the model configured on _blockModel. The counterpart is resolved in Awake
 * and again whenever the bank changes.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Modules.utils.singletone;
using System.Collections.Generic;

public class BlockGenerationRuleEquel : BaseBlockGenerationRule
{
    public BlockModelProvider _blockModel;
    private BlockModel blockModel;
    
    public ModelBankProvider _blockModelBankProvider
    {
        get { return (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)); }
    }

    public BlockFactoryController _bFactory
    {
        get { return (BlockFactoryController) SceneComponentProvider.GetComponent(typeof(BlockFactoryController)); }
    }

    /// <summary>
    /// blockModel is null when no bank is loaded or the bank lookup did not return a BlockModel,
    /// and it reaches the factory as null.
    /// </summary>
    public override List<Block> createBlocks(object args)
    {
        var result = base.createBlocks(args);
        
        result.Add(_bFactory.createBlock(blockModel)); 

        return result;
    }
    
    void Awake()
    {
        _blockModelBankProvider.modelBankChangedEvent += onBlockModelBankChangedEvent;
        updateBlockModel();
    }

    private void onBlockModelBankChangedEvent(   
        ModelBankProvider bankProvider, ModelBank prevModelBank
    )
    {
        updateBlockModel();
    }

    private void updateBlockModel()
    {
        // The whole configured model is handed to getModelFromBank. The "as" cast turns any result
        // that is not a BlockModel into null.
        var currentBlockModelBank = (BlockModelBank) _blockModelBankProvider.modelBank;
        if (currentBlockModelBank != null)
            blockModel = currentBlockModelBank.getModelFromBank((BlockModel)_blockModel.GetModel(typeof(BlockModel))) as BlockModel;
        else
            blockModel = null;
    }
}
