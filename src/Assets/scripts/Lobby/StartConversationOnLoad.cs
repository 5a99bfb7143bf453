/*
 * Scenario item that, while the named quest can still be done, starts a Dialogue System
 * conversation after a delay in seconds.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class StartConversationOnLoad : AbstractScenarioItem
    {
        public string questName;
        public string specialConversationTitle;
        public float delay;

        public override bool CheckCondition()
        {
            return AbstractScenarioItem.CanQuestBeDone(questName);
        }

        public override void Execute()
        {
            StartCoroutine(WaitAndStartConversation(specialConversationTitle, delay));
        }

        /// <summary>
        /// Static, so it uses only its arguments; the coroutine runs on the calling component and
        /// stops if that component is destroyed.
        /// </summary>
        protected static IEnumerator WaitAndStartConversation(string conversationTitle, float delay)
        {
            yield return new WaitForSeconds(delay);
            DialogueManager.StartConversation(conversationTitle);
        }
    }
}
