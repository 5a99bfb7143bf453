/*
 * Adapts the model bank to block models and turns block templates, with optional comparison masks,
 * into lists of bank ids. A masked lookup scans every stored key with EqualsBlockModel and can
 * return several ids. An unmasked lookup uses the dictionary's own equality and returns at most
 * one id. Lookups by view or by predicate walk modelById and return the first BlockModel that
 * matches, or null.
 */
using System;
using System.Collections.Generic;
using Assets.modules.Match3InGameModels.Providers.GridElements;
using Assets.Modules.utils.TypeUtils;
using Assets.modules.Match3InGameModels.Providers.GridElements.blocks;

namespace Assets.scripts.inGame
{
	public class BlockModelBank : ModelBank
    {
        public BlockModelBank(IEnumerable<BlockModel> blockModelsSet) : base(blockModelsSet.CastTo()) { }

        public List<int> getBlockModelsId(BlockModel blockModel, BlockModelComparsionMask blockModelMask)
        {
            List<int> blocksId = new List<int>();

            // The bank is scanned again for the count and again for each index, and ids are
            // collected from the last match back to the first.
            for (int i = GetBlockModelsFromBank(blockModel, blockModelMask).Count - 1; i >= 0; i--)
            {
                BlockModel model = GetBlockModelsFromBank(blockModel, blockModelMask)[i];
                blocksId.Add(model.Id);
            }
                
            return blocksId;
        }

        /// <summary>
        /// Providers pair with masks by index. For example, with three block providers and one mask
        /// provider, the first block is matched by mask and the other two by exact lookup.
        /// </summary>
        public List<int> getBlockModelsId(List<BlockModelProvider> blockModelProviders, List<BlockModelComparsionMaskProvider> blockModelMaskProviders)
        {
            List<int> blocksId = new List<int>();

            for (int i = 0; i < blockModelProviders.Count; i++)
            {
                var blockModel = (BlockModel)blockModelProviders[i].GetModel(typeof(BlockModel));

                BlockModelComparsionMask blockModelMask = null;
                if (blockModelMaskProviders.Count > i)
                    blockModelMask = (BlockModelComparsionMask)blockModelMaskProviders[i].GetModel(typeof(BlockModelComparsionMask));

                // A missing mask provider, or one whose model is null, falls back to exact
                // equality through getModelId.
                if (blockModelMask != null)
                    blocksId.AddRange(getBlockModelsId(blockModel, blockModelMask));
                else
                {
                    int blockId = getModelId(blockModel);

                    // getModelId returns -1 for a block not in the bank; that block adds nothing
                    // to the list.
                    if (blockId >= 0)
                        blocksId.Add(blockId);
                }
            }

            return blocksId;
        }
		
		/// <summary>
		/// The stored model is passed as b1, so it is never null and EqualsBlockModel never throws
		/// here; a null template just matches nothing.
		/// </summary>
		public List<BlockModel> GetBlockModelsFromBank(BlockModel blockModel, BlockModelComparsionMask blockModelMask)
        {
            List<BlockModel> blockModels = new List<BlockModel>();
            List<object> blockModelModels = modelByModel.Keys.CastTo();

            for (int i = 0; i < blockModelModels.Count; i++)
            {
                var blockModelInBank = blockModelModels[i] as BlockModel;

                // Non-block models in a shared bank are skipped.
                if (blockModelInBank == null) continue;

                if (blockModelInBank.EqualsBlockModel(blockModel, blockModelMask))
                    blockModels.Add(blockModelInBank);
            }

            return blockModels;
        }

        /// <summary>
        /// Returns the first block whose View is exactly equal, or null if none matches.
        /// </summary>
        public BlockModel GetModelByView(string view)
        {
            foreach (var model in modelById.Values)
            {
                var blockModel = model as BlockModel;

                if (blockModel == null) continue;

                if (blockModel.View == view)
                    return blockModel;
            }

            return null;
        }

        public BlockModel GetModelByPredicate(Predicate<BlockModel> predicate)
        {
            foreach (var model in modelById.Values)
            {
                var blockModel = model as BlockModel;

                if (blockModel == null) continue;

                if (predicate(blockModel))
                    return blockModel;
            }

            return null;
        }
    }
}
