/*
 * Persists quest state changes. Once GameEventManager can be found, it subscribes to
 * "QuestStateEvent". For each event it reads the quest name and new state, finds the quest in the
 * Dialogue System master database, and asks the quest's user-data model to build modifications for
 * that state. Those modifications are then applied through the user data manager. Completion and
 * error notifications are ignored.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Assets.Modules.utils.singletone;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby {

    public class QuestStateSaver : MonoBehaviour, IGameEventObserver {

        /// <summary>
        /// Looked up through the component provider on every access; it is never cached.
        /// </summary>
        private AbstractGEUserDataManager UDManager {
            get {
                AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                return geManager.getUserDataManager();
            }
        }

        public void OnCompleted(string eventId) { }

        public void OnError(GameEventsArgs gameEventArgs) { }

        public void OnNext(string eventId, GameEventsArgs gameEventArgs) {
            // Events must carry "questState" as a QuestState, or the cast throws; "questName"
            // becomes null if it is not a string.
            QuestState questState = (QuestState)gameEventArgs.GetArg("questState");
            SaveQuestState(gameEventArgs.GetArg("questName") as string, questState);
        }

        /// <summary>
        /// Polls once per frame until the provider returns a GameEventManager, because it may not
        /// be registered when Start runs.
        /// </summary>
        IEnumerator Start() {
            GameEventManager eManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            while(eManager == null) {
                yield return null;
                eManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            }

            eManager.Subscribe(this, "QuestStateEvent");
        }


        private void SaveQuestState(string questName, QuestState questState) {
            Quest q = DialogueManager.MasterDatabase.GetQuest(questName);

            QuestModelUserData modelUD = q.questModel.UserData as QuestModelUserData;
            List<UDModification> modifications = modelUD.CreateQuestStateModifications(questState);


            UDManager.applayUDModifications(modifications);
        }

    }

}
