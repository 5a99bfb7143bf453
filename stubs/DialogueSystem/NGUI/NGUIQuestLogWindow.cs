// Stand-in for the Dialogue System: the NGUI quest log (NGUIQuestLogWindow) and its quest row
// template (NGUIQuestTemplate).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    public class NGUIQuestTemplate : MonoBehaviour
    {
        public UILabel heading;
        public UIButton abandonButton;

        [NonSerialized]
        public string questName;

        public virtual bool ArePropertiesAssigned
        {
            get { return heading != null && abandonButton != null; }
        }

        public void HideAbandonButton()
        {
            if (abandonButton != null) NGUITools.SetActive(abandonButton.gameObject, false);
        }
    }

    public class NGUIQuestLogWindow : QuestLogWindow
    {
        public GameObject mainPanel;
        public UITable questTable;

        /// <summary>
        /// The (inactive) row copied for each quest.
        /// </summary>
        public NGUIQuestTemplate questTemplate;

        public UIButton activeQuestsButton;
        public UIButton completedQuestsButton;

        protected List<NGUIQuestTemplate> questObjects = new List<NGUIQuestTemplate>();

        public override void OpenWindow(Action openedWindowHandler)
        {
            if (mainPanel != null) NGUITools.SetActive(mainPanel, true);
            base.OpenWindow(openedWindowHandler);
        }

        public override void CloseWindow(Action closedWindowHandler)
        {
            if (mainPanel != null) NGUITools.SetActive(mainPanel, false);
            base.CloseWindow(closedWindowHandler);
        }

        public override void OnQuestListUpdated()
        {
            ClearQuestTable();
            AddQuestsToTable();
            if (questTable != null) questTable.Reposition();
        }

        protected void ClearQuestTable()
        {
            foreach (var questObject in questObjects)
            {
                if (questObject == null) continue;
                NGUITools.SetActive(questObject.gameObject, false);
                Destroy(questObject.gameObject);
            }
            questObjects.Clear();
        }

        protected void AddQuestsToTable()
        {
            foreach (var questInfo in Quests) AddQuestToTable(questInfo);
        }

        protected virtual void AddQuestToTable(CustomQuestInfo questInfo)
        {
            if (questTable == null || questTemplate == null) return;
            var questObject = NGUITools.AddChild(questTable.gameObject, questTemplate.gameObject).GetComponent<NGUIQuestTemplate>();
            if (questObject == null || !questObject.ArePropertiesAssigned) return;
            NGUITools.SetActive(questObject.gameObject, true);
            questObject.heading.text = questInfo.description.text;
            questObject.questName = questInfo.title;
            var questTitle = questObject.abandonButton.GetComponent<NGUIQuestTitle>() ?? questObject.abandonButton.gameObject.AddComponent<NGUIQuestTitle>();
            questTitle.questTitle = questInfo.title;
            UIEventListener.Get(questObject.abandonButton.gameObject).onClick += OnAbandonButtonClicked;
            questObjects.Add(questObject);
        }

        /// <summary>
        /// The clicked button's NGUIQuestTitle names the quest to abandon.
        /// </summary>
        public virtual void OnAbandonButtonClicked(GameObject button)
        {
            var questTitle = (button != null) ? button.GetComponent<NGUIQuestTitle>() : null;
            if (questTitle == null) return;
            SelectedQuest = questTitle.questTitle;
            ConfirmAbandonQuest(SelectedQuest, OnConfirmAbandonQuest);
        }
    }
}
