using System;

namespace Assets.Scripts.Utils.MVVMUtils
{
    /// <summary>
    /// Scene component that holds the model it shows.
    /// </summary>
    public interface IMonoBehavioursModelProvider
    {
        BaseModel Model { get; }

        void Init(BaseModel model);

        object GetModel(Type T);
    }
}
