/*
 * Abstract bonus definition that names its popup and creates its per-user data in the base
 * constructor, which runs before any subclass constructor body.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Bonuses
{
    public abstract class BonusModel
    {
        public readonly BonusUserData userData;

        public abstract string Name { get; }
        public abstract string PopupName { get; }

        protected abstract BonusUserData CreateBonusUserData();

        public BonusModel()
        {
            userData = CreateBonusUserData();
        }
    }
}
