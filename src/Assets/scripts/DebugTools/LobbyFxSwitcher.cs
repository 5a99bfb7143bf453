/*
 * Debug tool whose public methods each store one lobby effect action and call ActivateTool.
 * ToolAction then runs the stored action and completes. Actions look up the scene's FX objects
 * when they run, and a missing object means no change.
 */
using System;

namespace Assets.Scripts.DebugTools
{
    public class LobbyFxSwitcher : BaseDebugTool
    {
        private Action currentAction;

        /// <summary>
        /// Each access searches the whole scene, so the actions below copy the result into a local
        /// and search once.
        /// </summary>
        private FXDisabler fxDisabler
        {
            get { return FindObjectOfType<FXDisabler>(); }
        }

        private FXController fxController
        {
            get { return FindObjectOfType<FXController>(); }
        }

        public void SwitchFxDisabler()
        {
            currentAction = SwitchAction;
            ActivateTool();
        }

        public void EnableSomeObject()
        {
            currentAction = EnableAction;
            ActivateTool();
        }

        public void DisableSomeObject()
        {
            currentAction = DisableAction;
            ActivateTool();
        }

        public void SetDay()
        {
            currentAction = DayAction;
            ActivateTool();
        }

        public void SetNight()
        {
            currentAction = NightAction;
            ActivateTool();
        }

        private void DayAction()
        {
            if (fxController != null) 
                fxController.SetDay(0f);
        }

        private void NightAction()
        {
            if (fxController != null) 
                fxController.SetNight(0f);
        }

        protected override void ToolAction()
        {
            // currentAction is whichever action the last public entry point stored.
            currentAction();
            CompleteAction();
        }

        private void SwitchAction()
        {
            var fxDisabler = this.fxDisabler;
            if (fxDisabler == null) return;

            fxDisabler.IsPaused = !fxDisabler.IsPaused;
        }

        private void EnableAction()
        {
            var fxDisabler = this.fxDisabler;
            if (fxDisabler == null) return;

            fxDisabler.EnableSingleObject();
        }

        private void DisableAction()
        {
            var fxDisabler = this.fxDisabler;
            if (fxDisabler == null) return;
            fxDisabler.DisableSingleObject();
        }
    }
}
