/*
 * While the debug menu is open, grid input is locked with this list as the lock owner, and the
 * boost controller is locked. Closing the menu or using a tool releases both.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class IngameDebugToolsList : DebugToolsList
    {
        protected static BaseInGameCycleController ingameCycleController
        {
            get { return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController; }
        }

        public override void ShowMenu()
        {
            base.ShowMenu();

            // The list itself is the lock key, so the ReleaseLock(this) calls below undo exactly
            // this lock.
            ingameCycleController.GridInputController.AddLock(this);
            ingameCycleController.BoostController.isLock = true;
        }

        public override void Close()
        {
            base.Close();

            ingameCycleController.GridInputController.ReleaseLock(this);
            ingameCycleController.BoostController.isLock = false;
        }

        public override void OnToolUsed()
        {
            base.OnToolUsed();

            // Using a tool releases the same locks as Close does, so grid input and boosts work
            // again once a tool is picked.
            ingameCycleController.GridInputController.ReleaseLock(this);
            ingameCycleController.BoostController.isLock = false;
        }
    }
}
