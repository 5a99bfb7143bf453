/*
 * Starts a configured idle item on the scene's idle manager when a stored user flag matches this
 * step's requirement. Subclasses add further checks on the last game result or on session history,
 * and they reuse Execute.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;
using Lobby;

namespace Assets.Scripts.Lobby
{
    public class IdleScenarioItem : AbstractScenarioItem
    {
        public IdleItem idleItem;
        public bool varRequired = true;
        public string varName = string.Empty;

        protected IsoIdleManager IdleManager
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;
            }
        }

        public enum sign
        {
            more,
            lessOrEqual,
            equal
        }

        public override bool CheckCondition()
        {
            // The flag key is varName plus "_set", read with -1 as the fallback. Required steps
            // need a value above 0 and the others need one below 0, so 0 satisfies neither.
            if (varRequired && UserDataBinder.Instance.GetInt(varName + "_set", -1) > 0)
            {
                return true;
            }
            else if (!varRequired && UserDataBinder.Instance.GetInt(varName + "_set", -1) < 0)
            {
                return true;
            }

            return false;
        }

        public override void Execute()
        {
            IdleManager.StartIdleExternal(idleItem);
        }
    }
}
