/*
 * After a conversation with the configured name ends, blocks input and waits for the new-quest
 * panel to pass its hidden, waiting and showing states. It then clicks the quest popup button. A
 * single blocker is held across these steps and removed on every exit path, including OnDisable.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class OpenQuestLogAfterConversation : MonoBehaviour
    {
        public string conversationName;

        private UIWidget blocker;

        private void OnEnable()
        {
            DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;
        }

        private void OnDisable()
        {
            if (DialogueManager.Instance != null)
            {
                DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
            }

            // Also destroys a blocker left by a DoCrutch run that has not finished yet.
            if (blocker != null)
            {
                Destroy(blocker.gameObject);
            }
        }

        void OnConversationEnded(ConversationController endedConversation)
        {
            if (endedConversation.ConversationModel.conversationName == conversationName)
            {
                StartCoroutine(DoCrutch());
            }
        }

        /// <summary>
        /// Both loops share one 5 second budget in unscaled time. For example, 2 seconds spent
        /// while the grid is hidden leave 3 seconds for the waiting and showing phases. After that
        /// the button is clicked regardless of grid state.
        /// </summary>
        IEnumerator DoCrutch()
        {
            // Removes a blocker from an earlier run, so only one exists when the conversation ends
            // twice in quick succession.
            if (blocker != null)
            {
                Destroy(blocker.gameObject);
            }
            blocker = CrutchesStuff.CreateBlocker();
            NewQuestGrid questSide = FindObjectOfType<NewQuestGrid>();
            if (questSide == null)
            {
                Debug.LogError("cant find NewQuestGrid");
                Destroy(blocker.gameObject);
                yield break;
            }
            float timeLeft = 5f; //мегакостыль
            while (timeLeft > 0f && questSide != null && questSide.GridState == NewQuestGrid.QuestGridState.hidden)
            {
                yield return null;
                timeLeft -= Time.unscaledDeltaTime;
            }
            while (timeLeft > 0f && questSide != null && (questSide.GridState == NewQuestGrid.QuestGridState.waiting || questSide.GridState == NewQuestGrid.QuestGridState.showing))
            {
                yield return null;
                timeLeft -= Time.unscaledDeltaTime;
            }
            QuestPopupButton questPopupButton = FindObjectOfType<QuestPopupButton>();
            if (questPopupButton == null)
            {
                Debug.LogError("cant find QuestPopupButton");
                if (blocker != null)
                {
                    Destroy(blocker.gameObject);
                }
                yield break;
            }
            // The blocker is removed before clicking, so input is freed even when Click ignores
            // the press.
            if (blocker != null)
            {
                Destroy(blocker.gameObject);
            }
            questPopupButton.Click();
        }
    }
}
