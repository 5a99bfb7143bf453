/*
 * Shows the lobby screenplay button with parameter 0 and keeps the command running until the
 * button calls back. If no button instance exists, it logs and ends at once.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Scripts.Lobby;

    public class SequencerCommandShowLobbyScreenplayButton : SequencerCommand
    {
        public SequencerCommandShowLobbyScreenplayButton()
        {
        }

        private void Start()
        {
            var button = LobbyScreenplayButton.Instance;
            if (button == null)
            {
                SendErrorLog("Failed to get LobbyScreenplayButton");
                Stop();
                return;
            }

            button.ShowButton(GetParameter(0), OnCompleted);
        }

        /// <summary>
        /// Passed to ShowButton as the completion callback; it is the only way the success path
        /// ends.
        /// </summary>
        private void OnCompleted()
        {
            Stop();
        }
    }
}
