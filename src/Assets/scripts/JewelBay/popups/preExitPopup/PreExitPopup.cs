using Assets.Modules.PopupManager;
using UnityEngine;

namespace Assets.scripts.JewelBay
{
    /// <summary>
    /// Asked before the player leaves a level: go on playing or leave. When the level has really
    /// been started, leaving costs a life, which the popup says. Closing it any other way than
    /// with the exit button goes on playing.
    /// </summary>
    public class PreExitPopup : BaseNGUIPopup
    {
        [SerializeField]
        private GameObject lifeLossRoot;

        private bool exitRequested;

        public bool IsContinueRequest
        {
            get { return !exitRequested; }
        }

        /// <summary>
        /// objects[0]: whether the player has started playing the level.
        /// </summary>
        public override void ObjectiveInit(params object[] objects)
        {
            base.ObjectiveInit(objects);
            bool startedPlaying = objects != null && objects.Length > 0 && objects[0] is bool && (bool)objects[0];
            if (lifeLossRoot != null)
            {
                lifeLossRoot.SetActive(startedPlaying);
            }
        }

        public void onContinueButton()
        {
            exitRequested = false;
            onCloseButton();
        }

        public void onExitButton()
        {
            exitRequested = true;
            onCloseButton();
        }
    }
}
