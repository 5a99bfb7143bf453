/*
 * Keeps a lobby badge showing how many top-level, unseen quests can be done. It recounts at Start
 * and again whenever a QuestStateEvent arrives. Each recount waits until the user data manager
 * exists and its server sync has finished.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby
{
    public class QuestChecker : MonoBehaviour, IGameEventObserver
    {
        [SerializeField]
        private UILabel label;
        private AbstractGEUserDataManager UDManager
        {
            get {
                var manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager))
                        as AbstractGEManager;
                return manager.getUserDataManager();
            }
        }

        private GameEventManager GameEventManager
        {
            get { return (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager)); }
        }

        protected static AbstractGEModelManager ModelManager
        {
            get
            {
                var manager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager))
                                              as AbstractGEManager;
                return manager.getModelManager();
            }
        }

        #region Interface implementation

        public void OnCompleted(string eventId)
        {
        }

        private Coroutine currentCoroutine;
        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            // Events that arrive while an update is pending are dropped, because the pending
            // update reads the latest quest state anyway.
            if (currentCoroutine != null)
                return;
            // The coroutine runs on CoroutineRunner rather than on this behaviour, so it still
            // runs after UpdateQuestCounter has deactivated this object.
            currentCoroutine = CoroutineRunner.Instance.StartCoroutine(WaitForSyncAndUpdate());
        }

        public void OnError(GameEventsArgs gameEventArgs)
        {
        }
        #endregion

        private void Start()
        {
            GameEventManager.Subscribe(this, "QuestStateEvent");
            UpdateQuestCounter();
        }

        private IEnumerator WaitForSyncAndUpdate()
        {
            yield return null;
            var manager = UDManager;
            // Waits frame by frame until the manager is available, then until any server sync
            // ends, so the count uses synced data.
            while (manager == null)
            {
                yield return null;
                manager = UDManager;
            }
            yield return new WaitWhile(() => manager.IsServerSyncInProgress);
            // Cleared before counting, so any event from here on starts a new update.
            currentCoroutine = null;
            UpdateQuestCounter();
        }

        private void UpdateQuestCounter()
        {
            // A quest with sub-quests counts only if at least one sub-quest is also CanBeDone, and
            // then only once. For example, sub-quests in the states Success and CanBeDone add one.
            var quests = QuestLog.GetAllQuests(QuestState.CanBeDone);
            int cnt = 0;
            for (int i = 0; i < quests.Length; ++i)
            {
                QuestModel model = ModelManager.getModelByName(typeof(QuestModel), quests[i]) as QuestModel;
                if (model.parentQuest != null) continue;
                if ((model.UserData as QuestModelUserData).seen > 0) continue; 
                var subs = model.SubQuests;
                if (subs == null || subs.Length == 0)
                {
                    ++cnt;
                }
                else
                {
                    for (int j = 0; j < subs.Length; ++j)
                    {
                        if (QuestLog.GetQuestState(subs[j].Name) == QuestState.CanBeDone)
                        {
                            ++cnt;
                            break;
                        }
                    }
                }
            }

            // With a count of zero, the badge object itself is hidden.
            gameObject.SetActive(cnt != 0);
            label.text = cnt.ToString();
        }

        private void OnDestroy()
        {
            var eventManager = GameEventManager;
            if (eventManager != null)
                eventManager.Unsubscribe(this, "QuestStateEvent");
        }
    }
}
