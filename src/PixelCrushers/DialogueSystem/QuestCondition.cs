using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem {
    [Serializable]
    public class QuestCondition 
    {

        /// <summary>
        /// The state is a bit mask, so a condition can accept several quest states at once.
        /// </summary>
        [QuestState, BitMask(typeof(QuestState))]
        public QuestState questState;


        /// <summary>
        /// The quest name, or blank for a condition that is always true.
        /// </summary>
        public string questName = string.Empty;

        public QuestCondition()
        { }

        public QuestCondition(QuestCondition questCondition)
        {
            questName = questCondition.questName;
            questState = questCondition.questState;
        }


       /// <summary>
       /// Gets whether the condition is true.
       /// </summary>
	   public bool IsTrue {
			get {
				return string.IsNullOrEmpty(questName) || QuestLog.IsQuestInStateMask(questName, questState);
			}
	   }
	}

}
