/*
 * Resource model whose start amount is the "gameDuration" value stored in Times. Equality and
 * hashing extend the base checks with Times.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System;

namespace Assets.scripts.inGame
{
    public class TimesInGameResourceModel : InGameResourceModel 
    {
        public TimesInGameResourceModel() : base() {}

        [ModelField("gameDuration")]
        public int Times { get; set; }
        
        /// <summary>
        /// Overrides the base default of 0, so a session starts with Times units of this resource.
        /// </summary>
        public override int StartAmount 
        {
            get
            {
                return Times;
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            TimesInGameResourceModel model = obj as TimesInGameResourceModel;
            if (model == null)
                return false;

            // Equal only when the base checks pass and both have the same Times.
            return Times == model.Times;
        }

        public override int GetHashCode()
        {
            // Example: a base hash of 12 and Times 5 give 12 ^ 5 = 9.
            return base.GetHashCode() ^ Times;
        }
    }
}
