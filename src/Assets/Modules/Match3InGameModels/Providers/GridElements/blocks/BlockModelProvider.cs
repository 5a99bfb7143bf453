using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.modules.Match3InGameModels.Providers.GridElements.blocks
{
    public class BlockModelProvider : UpdatedModelProvider
    {
        [SerializeField] private BlockModelComparsionMaskProvider maskProvider;

        [HideInInspector]
        public HashSet<BlockModel> BlockModels { get; private set; }

        [HideInInspector]
        public HashSet<int> BlockModelsId { get; private set; }

        /// <summary>
        /// Starts both sets empty so readers never see null before the first model update.
        /// </summary>
        protected override void Awake()
        {
            BlockModels = new HashSet<BlockModel>();
            BlockModelsId = new HashSet<int>(); ;
            modelBankProvider = (BlockModelBankProvider)SceneComponentProvider.GetComponent(typeof(BlockModelBankProvider));
            base.Awake();
        }

        /// <summary>
        /// Rebuilds both sets only when the base update reports new data. Without a mask provider,
        /// only the current model matches. With one, every bank model that equals it under the mask
        /// fields is included.
        /// </summary>
        protected override bool UpdateModelData()
        {
            if (base.UpdateModelData())
            {
                BlockModel l_model = (BlockModel)GetModel(typeof(BlockModel));
                BlockModelBank l_bmBank = (BlockModelBank)modelBankProvider.modelBank;
                if (maskProvider == null)
                {
                    BlockModels = new HashSet<BlockModel>() { l_model };
                }
                else
                {
                    BlockModels = new HashSet<BlockModel>(l_bmBank.GetBlockModelsFromBank(l_model, (BlockModelComparsionMask)maskProvider.GetModel(typeof(BlockModelComparsionMask))));
                }
                // Replaced rather than cleared, so ids from an earlier model never linger.
                BlockModelsId = new HashSet<int>();
                foreach (BlockModel model in BlockModels)
                {
                    BlockModelsId.Add(model.Id);
                }
                return true;
            }
            return false;
        }
    }
}
