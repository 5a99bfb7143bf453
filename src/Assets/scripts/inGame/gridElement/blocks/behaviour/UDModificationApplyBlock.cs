/*
 * Turns a block model's id list into UDModification objects when the model is set, and applies
 * them through the user-data manager when the block is destroyed. setBlockModel must run before
 * destruction, because mods is assigned only there.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.grid;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour
{
    internal class UDModificationApplyBlock : Block
    {
        [NotNull]
        public IEnumerable<UDModification> mods { get; private set; }

        /// <summary>
        /// Looked up through ComponentProvider on every access, unlike mManager, which is cached
        /// after its first lookup.
        /// </summary>
        private AbstractGEUserDataManager udManager
        {
            get
            {
                return ((AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager))).getUserDataManager();
            }
        }
        
        private AbstractGEModelManager _mManager;
        private AbstractGEModelManager mManager
        {
            get
            {
                if(_mManager == null)
                    _mManager = ((AbstractGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager))).getModelManager();
                return _mManager;
            }
        }

        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
            var model = (UdModificationApplyBlockModel) blockModel;

            var modifications = new List<UDModification>();

            // Ids that resolve to null or to something other than a UDModification are skipped.
            // For example, ids [3, 7] with 7 unresolved give a single mod, so mods can be shorter
            // than the id list.
            for (int i = 0; i < model.UdModifications.Count; i++)
            {
                var mod = mManager.getModelById(typeof (UDModification), model.UdModifications[i]) as UDModification;
                if(mod != null)
                    modifications.Add(mod);
            }
            
            mods = modifications;
        }

        protected override void onDestroy(bool isSilent = false)
        {
            // A separate list is handed to the manager, and the mods are applied before the base
            // destruction runs.
            var modsCopy = new List<UDModification>(mods);
            udManager.applayUDModifications(modsCopy, true, false, false); 
            base.onDestroy(isSilent);
        }
    }
}
