/*
 * Abstract base for in-game resource models, with a "type" model field and a start amount that
 * defaults to 0. Equality requires base equality and the same Type; the hash combines both.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System;

namespace Assets.scripts.inGame
{
    public abstract class InGameResourceModel : BaseModel
    {
        public InGameResourceModel()
        {
            // Starts as an empty string so that GetHashCode has a string to hash before Type is
            // assigned.
            Type = String.Empty;
        }

        [ModelField("type")]
        public string Type { get; set; }
        
        public virtual int StartAmount
        {
            get
            {
                return 0;
            }
        }
        public override bool Equals(object obj)
        {
            // Base equality is checked first; only then is Type compared, by ordinal string
            // equality.
            if (!base.Equals(obj))
                return false;

            InGameResourceModel model = obj as InGameResourceModel;
            if (model == null)
                return false;

            return String.Equals(Type, model.Type);
        }

        public override int GetHashCode()
        {
            // XOR of the base hash and the Type string's hash, so models that are equal here hash
            // alike.
            return base.GetHashCode() ^ Type.GetHashCode();
        }
    }
}
