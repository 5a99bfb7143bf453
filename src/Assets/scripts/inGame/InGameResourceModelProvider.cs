/*
 * Exposes an InGameResourceModel, held in a public field, as the provider's BaseModel. Assigning
 * Model stores the value returned by ConvertModel, and reading Model returns that field.
 */
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using Vexe.Runtime.Types;

namespace Assets.scripts.inGame
{
    public class InGameResourceModelProvider : MonoBehavioursModelProvider
    {
        public InGameResourceModel _cellModel;

        [Vexe.Runtime.Types.Hide]
        public override BaseModel Model
        {
            get
            {
                return _cellModel;
            }
            protected set
            {
                _cellModel = ConvertModel<InGameResourceModel>(value);
            }
        }
    }
}
