/*
 * Moves a quest into a configured QuestLog state once all its start rules pass. TryStart returns
 * early unless the quest model and its database record exist and the model has the current focus
 * group. The quest must also still be unassigned, any named parent quest must be in CanBeDone, the
 * player must meet the required level, and each relevant parent transition must allow the next
 * quest. Only then, with the condition true and a quest name set, does it call Fire.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

[System.Serializable]
public class NotMonoBehaviourQuestTrigger : NotMonoBehaviourTrigger
{
    public string questName;
    public QuestModel questModel;
    public bool setQuestState = true;
    [QuestState]
    public QuestState questState = QuestState.Active;

    public override void TryStart()
    {
        if (questModel == null || questModel.DatabaseRecord == null)
            return;

        if (!questModel.HasFocusGroup(DialogueFactoriesController.fgID))
            return;

        if (!QuestLog.IsQuestUnassigned(questModel.Name))
            return;

        if (!string.IsNullOrEmpty(questModel.parentQuestName))
            if (QuestLog.GetQuestState(questModel.parentQuestName) != QuestState.CanBeDone)
                return;

        // A required level of 0 or less skips the player-level lookup. With 5 required and the
        // player at level 3, the refusal is logged and nothing starts.
        int reqLevel = questModel.DatabaseRecord.RequiredLevel;
        if (reqLevel > 0)
        {
            AbstractGEManager geManager = (AbstractGEManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            AbstractGEUserDataManager userDataManager = geManager.getUserDataManager();
            int currentPlayerLevel = userDataManager.GetUserLevel();

            if (currentPlayerLevel < reqLevel)
            {
                DebugConsole.Log($"NotMonoBehaviourQuestTrigger:  no required level, current {currentPlayerLevel} required {reqLevel}");
                return;
            }
        }

        // A transition with no source quest or record stops the start. A parent outside the
        // current focus group is ignored, and every other parent must report CanStartNextQuest.
        for (int i = 0; i < questModel.parentTransitions.Count; i++)
        {
            if (questModel.parentTransitions[i].SourceQuest == null || questModel.parentTransitions[i].SourceQuest.DatabaseRecord == null)
                return;
            Quest parentQuest = questModel.parentTransitions[i].SourceQuest.DatabaseRecord;
            if (!parentQuest.questModel.HasFocusGroup(DialogueFactoriesController.fgID))
                continue;
            if (!parentQuest.CanStartNextQuest)
                return;
        }

        if (tryingToStart)
        {
            DebugConsole.Log($"NotMonoBehaviourQuestTrigger: already trying to start {questName}");
            return;
        }
        tryingToStart = true;

        try
        {
            if (condition == null || condition.IsTrue(null))
            {
                if (!string.IsNullOrEmpty(questName))
                    Fire();
            }
        }
        finally
        {
            tryingToStart = false;
        }
    }

    public override void Fire()
    {
        base.Fire();

        if (DialogueDebug.LogInfo)
        {
            Debug.Log(string.Format("{0}: Setting quest '{1}' state to '{2}'", new System.Object[] { DialogueDebug.Prefix, questName, QuestLog.StateToString(questState) }));
        }
        // With setQuestState off or an empty name, only the fired flag and the tracker update take
        // effect.
        if (!string.IsNullOrEmpty(questName) && setQuestState)
            QuestLog.SetQuestState(questName, questState, false);
        DialogueManager.SendUpdateTracker();
    }
}
