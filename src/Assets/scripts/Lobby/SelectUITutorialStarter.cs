/*
 * A lobby scenario item that starts the select UI tutorial when all of these hold: the named quest
 * exists in the database and can be done, no conversation is running, the tutorial reports it can
 * be shown, and UserStars equals 1.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby {
    public class SelectUITutorialStarter : AbstractScenarioItem {
        public string questName;
        public SelectUIChangeTutorial selectUIChangeTutorial;

        public override bool CheckCondition() {
            var quest = DialogueManager.MasterDatabase.GetItem(questName);
            if (quest == null || QuestLog.GetQuestState(questName) != QuestState.CanBeDone) {
                return false;
            }
            if (DialogueManager.IsConversationActive) {
                return false;
            }
            return selectUIChangeTutorial.CanBeShown == true && AbstractScenarioItem.UserStars == 1;
        }

        public override void Execute() {
            selectUIChangeTutorial.StartTutorial();
        }
    }
}
