/*
 * Asks the quest notification panel to hide, after the delay in parameter 0, which defaults to 0.
 * Start and the fast-forward override both go through Hide, and fast-forward uses a zero delay.
 * Hide ends the command as soon as the request is made, without waiting for the delay.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// HideQuestNotification(delay)
    /// </summary>
    public class SequencerCommandHideQuestNotification : ExtendedSequencerCommand
    {
        private Coroutine currentCoroutine;

        public SequencerCommandHideQuestNotification()
        {
        }

        public void Start()
        {
            var delay = GetParameterAsFloat(0, 0);
            Hide(delay);
        }

        /// <summary>
        /// Called on fast-forward; it skips the delay so the panel is asked to hide at once.
        /// </summary>
        protected override void MakeFastForward()
        {
            Hide(0f);
        }

        private void Hide(float delay)
        {
            var questPanel = ComponentProvider.GetProviderComponent(typeof(QuestNotificationPanel)) as QuestNotificationPanel;
            questPanel.RequestHide(delay);
            // Stop follows the request directly, so the sequence moves on while the panel may
            // still be waiting out its delay.
            this.Stop();
        }
    }
}
