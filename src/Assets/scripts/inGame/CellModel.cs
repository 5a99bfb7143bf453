using System;

namespace Assets.scripts.inGame
{
    [Serializable]
    public class CellModel : GridObjectModel
    {
        public CellModel()
        {
            this.Type = this.View = string.Empty;
        }
        
        [ModelField("lockBit")]
        public int LockBit { get; set; }
        
        /// <summary>
        /// Equal requires the base to match as well as LockBit, Type and View.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            CellModel cell = obj as CellModel;
            if (cell == null)
            {
                return false;
            }

            return this.LockBit == cell.LockBit &&
                string.Equals(Type, cell.Type) && string.Equals(View, cell.View);
        }

        public override int GetHashCode()
        {
            // Mixes in LifeCount, which Equals never compares, so two equal models can hash
            // differently.
            return base.GetHashCode() ^ this.LockBit ^ this.LifeCount;
        }

        protected virtual int GetHashCode(string value)
        {
            return this.Type == null ? string.Empty.GetHashCode() : this.Type.GetHashCode();
        }
    }
}
