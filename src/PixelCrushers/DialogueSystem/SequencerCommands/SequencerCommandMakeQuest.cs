/*
 * Creates the quest named in parameter 0 through the BaseQuestController from ComponentProvider,
 * then ends at once. The name is passed on unchecked, so empty or missing names go straight to
 * MakeQuest.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils.singletone;
    using Lobby;
    
    /// <summary>
    /// MakeQuest(quest_name)
    /// </summary>
    public class SequencerCommandMakeQuest : SequencerCommand
    {
        /// <summary>
        /// Resolved on each access with a direct cast rather than "as".
        /// </summary>
        private BaseQuestController questController
        {
            get
            {
                return (BaseQuestController) ComponentProvider.GetProviderComponent(typeof (BaseQuestController));
            }
        }

        public SequencerCommandMakeQuest()
        {
        }

        public void Start()
        {
            var questName = GetParameter(0);
            questController.MakeQuest(questName);
            Stop();
        }
    }
}
