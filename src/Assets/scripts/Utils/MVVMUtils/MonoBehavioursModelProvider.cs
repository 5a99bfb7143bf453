/*
 * Holds a BaseModel for a behaviour. Init stores the model through the Model setter, then runs the
 * UpdateModel hook. OnValidate reruns the hook whenever a model is present.
 */
using System;
using Vexe.Runtime.Types;

namespace Assets.Scripts.Utils.MVVMUtils
{
    public class MonoBehavioursModelProvider : BetterBehaviour, IMonoBehavioursModelProvider
    {
        public BaseModel _baseModel;

        public MonoBehavioursModelProvider() { }

        public virtual BaseModel Model
        {
            get { return _baseModel; }
            protected set
            {
                // ConvertModel throws on null, so this setter never stores null; only the public
                // field can hold it.
                _baseModel = ConvertModel<BaseModel>(value);
            }
        }

        public virtual void Init(BaseModel model)
        {
            Model = model;
            UpdateModel();
        }

        protected RealModelT ConvertModel<RealModelT>(BaseModel model) where RealModelT : BaseModel
        {
            if (model == null)
                throw new ArgumentNullException("model");
            else
            {
                var realModel = (RealModelT)model;
                return realModel;
            }
        }

        /// <summary>
        /// The Type argument is ignored; the current Model is always returned.
        /// </summary>
        public object GetModel(Type T)
        {
            return Model;
        }

        protected virtual void OnValidate()
        {
            if (Model != null)
                UpdateModel();
        }

        protected virtual void UpdateModel() { }
    }
}
