// Stand-in for the Dialogue System: QuestLogWindow, the quest log's base: it lists the quests in
// the chosen states (a main quest with its sub quests' progress and current sub quest), locks while
// animating, and abandons the selected quest.
using System;
using System.Collections.Generic;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public abstract class QuestLogWindow : MonoBehaviour
    {
        public class CustomQuestInfo
        {
            public string title;
            public FormattedText description;
            public QuestState questState;
            public QuestSceneManager.QuestScene questScene;
            public int requiredStars;
            public string waitTarget;
            public Texture2D questIcon;
            public float reverseTextureScale = 1;
            public CustomQuestInfo[] subQuestsInfo = new CustomQuestInfo[0];

            /// <summary>
            /// The first sub quest not yet abandoned; null when there is none.
            /// </summary>
            public CustomQuestInfo currentSubQuestInfo;

            /// <summary>
            /// Share of the sub quests abandoned (done), NaN without sub quests.
            /// </summary>
            public float subQuestsProgress = float.NaN;
        }

        public QuestState abandonQuestState = QuestState.Abandoned;

        private int lockCount;

        public bool IsOpen { get; protected set; }

        public bool isDoingSomething { get { return lockCount > 0; } }

        public List<CustomQuestInfo> Quests { get; private set; } = new List<CustomQuestInfo>();

        public string SelectedQuest { get; protected set; }

        public bool IsShowingActiveQuests { get; private set; } = true;

        protected virtual void Start()
        {
        }

        public virtual void Open()
        {
            OpenWindow(OnOpenedWindow);
        }

        public virtual void Close()
        {
            CloseWindow(OnClosedWindow);
        }

        public virtual void OpenWindow(Action openedWindowHandler)
        {
            if (openedWindowHandler != null) openedWindowHandler();
        }

        public virtual void CloseWindow(Action closedWindowHandler)
        {
            if (closedWindowHandler != null) closedWindowHandler();
        }

        protected virtual void OnOpenedWindow()
        {
            IsOpen = true;
            ShowQuests(QuestState.Active);
        }

        protected virtual void OnClosedWindow()
        {
            IsOpen = false;
        }

        public void Lock()
        {
            lockCount++;
        }

        public void UnLock()
        {
            if (lockCount > 0) lockCount--;
        }

        /// <summary>
        /// Lists the main quests whose state is in the mask, sorted by name; sub quests show
        /// through their main quest.
        /// </summary>
        public void ShowQuests(QuestState questStateMask)
        {
            IsShowingActiveQuests = (questStateMask & (QuestState.Success | QuestState.Failure | QuestState.Abandoned)) == 0;
            Quests = new List<CustomQuestInfo>();
            foreach (var questName in QuestLog.GetAllQuests(questStateMask, true))
            {
                var quest = (DialogueManager.MasterDatabase != null) ? DialogueManager.MasterDatabase.GetQuest(questName) : null;
                if (quest != null && quest.questModel != null && quest.questModel.parentQuest != null) continue;
                Quests.Add(GetQuestInfo(questName, quest));
            }
            OnQuestListUpdated();
        }

        public abstract void OnQuestListUpdated();

        public virtual void ConfirmAbandonQuest(string title, Action confirmAbandonQuestHandler)
        {
            if (confirmAbandonQuestHandler != null) confirmAbandonQuestHandler();
        }

        protected virtual void OnConfirmAbandonQuest()
        {
            // Abandoning only sets the quest's state and updates the tracker: the list is not
            // rebuilt and SelectedQuest keeps its name. The real quest log window also clears the
            // selection and shows the quests again after abandoning.
            QuestLog.SetQuestState(SelectedQuest, abandonQuestState);
            DialogueManager.SendUpdateTracker();
        }

        private CustomQuestInfo GetQuestInfo(string questName, Quest quest)
        {
            var database = DialogueManager.MasterDatabase;
            var info = new CustomQuestInfo
            {
                title = questName,
                description = FormattedText.Parse(QuestLog.GetQuestDescription(questName), (database != null) ? database.emphasisSettings : null),
                questState = QuestLog.GetQuestState(questName)
            };
            if (quest == null) return info;
            info.questScene = quest.questScene;
            info.waitTarget = quest.WaitTarget;
            info.requiredStars = (quest.questModel != null) ? quest.questModel.RequiredStars : quest.baseRequiredStars;
            if (quest.imageSourcePath != null)
            {
                info.questIcon = quest.ItemImage;
                info.reverseTextureScale = quest.reverseTextureScale;
            }
            var subQuests = (quest.questModel != null) ? quest.questModel.SubQuests : null;
            if (subQuests == null || subQuests.Length == 0) return info;
            var subQuestsInfo = new List<CustomQuestInfo>();
            int done = 0;
            foreach (var subQuestModel in subQuests)
            {
                var subQuest = subQuestModel.DatabaseRecord;
                if (subQuest == null) continue;
                var subQuestInfo = GetQuestInfo(subQuest.Name, subQuest);
                subQuestsInfo.Add(subQuestInfo);
                if (subQuestInfo.questState == QuestState.Abandoned) done++;
                else if (info.currentSubQuestInfo == null) info.currentSubQuestInfo = subQuestInfo;
            }
            info.subQuestsInfo = subQuestsInfo.ToArray();
            if (subQuestsInfo.Count > 0) info.subQuestsProgress = done / (float)subQuestsInfo.Count;
            return info;
        }
    }
}
