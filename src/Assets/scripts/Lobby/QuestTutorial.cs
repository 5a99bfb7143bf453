/*
 * Lobby tutorial that points at the quest button. One frame after starting, it places firstHint
 * over the QuestPopupButton, or finishes at once if no button exists. Blocker clicks are ignored
 * until AfterBg or AfterBgHide allows them. An allowed click while the hint is visible blocks
 * further clicks, opens the quest popup and plays the hint tween. When the popup has opened,
 * disappearTweener plays, and its finish completes the tutorial. OnHintComplete also completes it
 * directly.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Lobby {
    public class QuestTutorial : AbstractLobbyTutorial {

        [SerializeField]
        private UITweener firstHint;
        [SerializeField]
        private GameObject blob;
        [SerializeField]
        private UITweener disappearTweener;

        /// <summary>
        /// Gate for OnBlockerClicked; it starts false and only AfterBg or AfterBgHide set it.
        /// </summary>
        private bool clickAllowed = false;
        private QuestPopupButton questPopupButton;

        override protected void StartTutorial() {
            StartCoroutine(StartTutorialCour());
            
        }

        private IEnumerator StartTutorialCour() {
            yield return null;//esli сразу открыть окно - при закрытии его будет ошибка в fading controlle. 
            questPopupButton = FindObjectOfType<QuestPopupButton>();
            if(questPopupButton == null) {
                Debug.LogError("Cant find questPopupButton");
                // With no button the hint is never shown.
                CompleteTutorial();
            }
            else {
                firstHint.transform.position = questPopupButton.transform.position;
                firstHint.gameObject.SetActive(true);
            }
        }

        public void OnHintComplete() {
            CompleteTutorial();
        }

        public void OnBlockerClicked() {
            if(clickAllowed == false) {
                return;
            }
            if(firstHint.gameObject.activeSelf) {
                // Reset before opening so that repeated clicks during the opening cannot open the
                // popup twice.
                clickAllowed = false;

                // Looked up again in case the button was not found or has gone since the tutorial
                // started.
                if(questPopupButton == null) {
                    questPopupButton = FindObjectOfType<QuestPopupButton>();
                }

                questPopupButton.OpenPopupExternal(OnPopupOpened, null);
                firstHint.PlayForward();
            }
        }

        public void AfterBg() {
            clickAllowed = true;
            blob.SetActive(true);
        }

        public void AfterBgHide() {
            firstHint.gameObject.SetActive(false);
            clickAllowed = true;
        }

        private void OnPopupOpened(Popup popup) {
            // The final true makes the callback one-shot, so it is removed from onFinished after
            // its first run.
            EventDelegate.Add(disappearTweener.onFinished, OnDisappeared, true);
            disappearTweener.PlayForward();
        }

        private void OnDisappeared() {
            CompleteTutorial();
        }
    }
}
