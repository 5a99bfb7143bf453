/*
 * Generation rule that takes a list of existing blocks as args and adds at most one new block.
 * That block comes from the bank model for a listed view whose LinkBit equals a given block's
 * linkBit. A map from View to model is built in Awake and rebuilt whenever the bank changes.
 */
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.Modules.utils.singletone;
using System.Collections.Generic;

public class BlockGenerationRuleOnLinkBit : BaseBlockGenerationRule
{
    public List<int> _linkBits;
    public List<string> blockViews;
    private Dictionary<string, BlockModel> viewToBlockModel = new Dictionary<string, BlockModel>();
    
    public BlockFactoryController _bFactory
    {
        get { return (BlockFactoryController) SceneComponentProvider.GetComponent(typeof(BlockFactoryController)); }
    }

    public ModelBankProvider _blockModelBankProvider
    {
        get { return (BlockModelBankProvider) SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider)); }
    }

    public override List<Block> createBlocks(object args)
    {
        var result = base.createBlocks(args);
        
        // Args that are null, or that are not a List<Block>, yield only the base result.
        if (args == null)
            return result;
        
        List<Block> blocks = args as List<Block>;
        if (blocks == null)
            return result;

        foreach (var block in blocks)
        {
            if (block == null)
                continue;
            
            // Blocks form the outer loop and views the inner one, so the first pair that matches
            // wins. Example: blocks [A with linkBit 2, B with linkBit 4] and views ["x" with bit
            // 4, "y" with bit 2]. A fails against "x" and matches "y", so only the "y" block is
            // added.
            foreach (var view in blockViews)
            {
                // Views listed in blockViews but missing from the current bank are ignored.
                if (viewToBlockModel.ContainsKey(view) == false)
                    continue;

                BlockModel bm = viewToBlockModel[view];
                if (bm == null)
                    continue;

                if (bm.LinkBit == block.linkBit)
                {
                    result.Add(_bFactory.createBlock(bm));
                    // Returning here leaves both loops, so at most one block is added per call.
                    return result;
                }
            }
        }
        
        return result;
    }

    void Awake()
    {
        _blockModelBankProvider.modelBankChangedEvent += onBlockModelBankChangedEvent;
        updateBlockModelMap();
    }

    private void onBlockModelBankChangedEvent(   
        ModelBankProvider bankProvider, ModelBank prevModelBank
    )
    {
        updateBlockModelMap();
    }

    private void updateBlockModelMap()
    {
        var currentBlockModelBank = (BlockModelBank) _blockModelBankProvider.modelBank;
        if (currentBlockModelBank != null)
        {
            List<object> models = currentBlockModelBank.GetModels(typeof (BlockModel));

            foreach (var modelObj in models)
            {
                BlockModel bm = modelObj as BlockModel;
                if (bm == null)
                    continue;
                // When several bank models share a View, the last one enumerated overwrites the
                // earlier ones.
                viewToBlockModel[bm.View] = bm;
            }
        }
        else
        {
            // With no bank loaded, the map is emptied, so createBlocks can match nothing.
            viewToBlockModel.Clear();
        }
    }
}
