/*
 * Abandons the quest named by parameter 0 through the shared quest controller and ends within the
 * same Start call.
 */
using Assets.Modules.utils.singletone;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands to abandon quest.
    /// 
    /// Parameters:
    /// 
    /// 0 - quest name.
    /// </summary>
    public class SequencerCommandAbandonQuest : SequencerCommand {

        public SequencerCommandAbandonQuest() {
        }

        public void Start() {
            string questName = GetParameter(0);

            var questController = (BaseQuestController)ComponentProvider.GetProviderComponent(typeof(BaseQuestController));
            questController.AbandonQuest(questName);

            // Stop runs right after the request, so the sequencer never waits on this command.
            Stop();
        }
    }
}
