/*
 * Picks and runs one lobby idle scenario step at a time, once the lobby start scenario has
 * finished. Until then it only listens for that completion. Afterwards, every closed popup, ended
 * conversation, hidden image-select UI, loaded scene or item ready event schedules a delayed
 * attempt; application pause and resume schedule one too, whether or not the start scenario has
 * finished. An attempt runs only when no conversation, popup, image selection, scene load or lobby
 * tutorial is in progress. It then tries the items in list order and stops at the first that
 * executes.
 */
using System.Collections.Generic;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.Modules.PopupManager;
using Assets.scripts.Controllers.UserProfileControllers;
using Lobby;
using PixelCrushers.DialogueSystem;
using SceneLoader;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    public class IsoLobbyIdleScenario : MonoBehaviour
    {
        IsoLobbyStartScenario startScenario;

        /// <summary>
        /// List order is priority: an attempt stops at the first item whose TryExecute returns
        /// true, so later items wait for a following attempt.
        /// </summary>
        [SerializeField]
        List<AbstractScenarioItem> scenarioItems = new List<AbstractScenarioItem>();

        SceneLoaderManager SceneLoaderManager
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(SceneLoaderManager)) as SceneLoaderManager;
            }
        }

        /// <summary>
        /// Every condition must hold, so a missing dialogue manager, popup manager, image-select UI
        /// or scene loader also blocks the run rather than counting as idle.
        /// </summary>
        bool CanRun()
        {
            SceneLoaderManager sceneLoaderManager = SceneLoaderManager;
            return DialogueManager.HasInstance &&
            !DialogueManager.IsConversationActive &&
            Singleton<PopupManager>.Instance != null &&
            !Singleton<PopupManager>.Instance.IsPopupOpenedOrOpening &&
            ImageSelectUI.instance != null &&
            !ImageSelectUI.instance.gameObject.activeSelf &&
            sceneLoaderManager != null &&
            !sceneLoaderManager.IsLoading &&
            !AbstractLobbyTutorial.IsTutorialRunning;
        }

        void Start()
        {
            startScenario = SceneComponentProvider.GetComponent(typeof(IsoLobbyStartScenario)) as IsoLobbyStartScenario;
            startScenario.ScenarioCompleted += StartScenarioCompleted;
        }

        void ScenarioItemReadyForExecution(AbstractScenarioItem obj)
        {
            DelayedTryExecute();
        }

        /// <summary>
        /// Unsubscribes itself so this setup runs once. It then attaches all triggers and tries
        /// immediately instead of waiting for the first event.
        /// </summary>
        void StartScenarioCompleted(object obj)
        {
            startScenario.ScenarioCompleted -= StartScenarioCompleted;

            Singleton<PopupManager>.Instance.PopupClosed += OnPopupClosed;

            DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;

            ImageSelectUI.instance.SelectUIHidden += OnSelectUIHidden;

            SceneLoaderManager.SceneLoaded += OnSceneLoaded;

            for (int i = 0; i < scenarioItems.Count; i++)
            {
                scenarioItems[i].ReadyForExecutionEvent += ScenarioItemReadyForExecution;
            }
            TryExecuteScenario();
        }

        void OnSceneLoaded()
        {
            DelayedTryExecute();
        }

        void OnPopupClosed(Popup popup)
        {
            DelayedTryExecute();
        }

        void OnConversationEnded(PixelCrushers.DialogueSystem.ConversationController conversationController)
        {
            DelayedTryExecute();
        }

        void OnSelectUIHidden(ImageSelectUI selectUI)
        {
            DelayedTryExecute();
        }

        /// <summary>
        /// Each event queues its own deferred attempt through the coroutine runner, with a delay
        /// argument of 5. Several events close together queue several attempts, and each one
        /// rechecks CanRun when it fires.
        /// </summary>
        void DelayedTryExecute()
        {
            Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(() => { TryExecuteScenario(); }, 5);
        }

        void TryExecuteScenario()
        {
            if (!CanRun())
            {
                return;
            }

            for (var i = 0; i < scenarioItems.Count; i++)
            {
                if (scenarioItems[i].TryExecute())
                {
                    return;
                }
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            DelayedTryExecute();
        }

        /// <summary>
        /// Detaches from every source it subscribed to; the null checks skip sources that are gone
        /// or were never set.
        /// </summary>
        void OnDestroy()
        {
            if (startScenario != null)
            {
                startScenario.ScenarioCompleted -= StartScenarioCompleted;
            }

            if (Singleton<PopupManager>.Instance != null)
            {
                Singleton<PopupManager>.Instance.PopupClosed -= OnPopupClosed;
            }

            if (DialogueManager.Instance != null)
            {
                DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
            }

            if (ImageSelectUI.instance != null)
            {
                ImageSelectUI.instance.SelectUIHidden -= OnSelectUIHidden;
            }

            SceneLoaderManager sceneLoaderManager = SceneLoaderManager;
            if (sceneLoaderManager != null)
            {
                sceneLoaderManager.SceneLoaded -= OnSceneLoaded;
            }

            for (int i = 0; i < scenarioItems.Count; i++)
            {
                if (scenarioItems[i] != null)
                {
                    scenarioItems[i].ReadyForExecutionEvent -= ScenarioItemReadyForExecution;
                }
            }
        }
    }
}
