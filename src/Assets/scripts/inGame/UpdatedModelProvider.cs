/*
 * Keeps a provider's model in step with a model bank. UpdateModelData runs on Awake, on every
 * Model assignment, and whenever the bank provider reports a bank change. It looks the model up in
 * the bank and copies the stored Id back, and for TNT blocks it also copies the step count. The
 * bank-change subscription made in Awake is removed in OnDestroy.
 */
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using System;

namespace Assets.scripts.inGame
{
    public class UpdatedModelProvider : MonoBehavioursModelProvider
    {
        [SerializeField]
        protected ModelBankProvider modelBankProvider;
        public override BaseModel Model
        {
            get { return base.Model; }
            // The bank lookup runs right after every assignment, so a subclass override of
            // UpdateModelData also runs at that point.
            protected set { base.Model = value; UpdateModelData(); }
        }

        /// <summary>
        /// Logic and init code
        /// </summary>
        protected virtual void Awake()
        {
            UpdateModelData();
            if (modelBankProvider != null)
            {
                modelBankProvider.modelBankChangedEvent += OnModelBankChanged;
            }
        }

        private void OnDestroy()
        {
            if (modelBankProvider != null)
            {
                modelBankProvider.modelBankChangedEvent -= OnModelBankChanged;
            }
        }

        private void OnModelBankChanged(ModelBankProvider sender, ModelBank prevModelBank)
        {
            UpdateModelData();
        }

        protected virtual bool UpdateModelData()
        {
            TntBlockModel asTnt = null;

            try
            {
                asTnt = Model as TntBlockModel;
            }
            catch (InvalidCastException ex)
            {
                DebugConsole.Log(ex);
            }

            if (modelBankProvider != null && modelBankProvider.modelBank != null && Model != null)
            {
                BaseModel modelAtBank = null;
                // TNT models are matched against bank block models by partial block data, while
                // every other model goes through getModelFromBank.
                modelAtBank = asTnt == null ? modelBankProvider.modelBank.getModelFromBank(Model) as BaseModel
                    :  modelBankProvider.modelBank.GetBlockModelByPartialData(Model as BlockModel);

                if (modelAtBank != null)
                {
                    Model.Id = modelAtBank.Id;
                    if(asTnt != null)
                    {
                        // The step count is taken from the bank entry, so the local TNT model
                        // follows the bank's value.
                        asTnt.StepCount = (modelAtBank as TntBlockModel).StepCount;
                    }
                    return true;
                }
            }

            // Returns false when there is no bank provider, no bank, no model, or no match, and
            // leaves the model unchanged.
            return false;
        }
    }
}
