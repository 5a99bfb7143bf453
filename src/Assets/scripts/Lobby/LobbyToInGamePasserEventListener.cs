/*
 * Caches the end-of-game results it receives so they can be read later. The constructor starts a
 * coroutine on CoroutineRunner that waits until a GameEventManager can be found. It then
 * subscribes to the win, lose and premature-exit events and stops. Events raised before that
 * subscription are not seen. OnNext keeps a tagged copy of each matching event,
 * LastInGameResultEventArgs returns the newest one, and ResetCache empties the list.
 */
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby
{
    /// <summary>
    /// класс-слушатель, который кеширует события завершения InGame (победа, поражение, досрочный выход). 
    /// Использовался в лобби-сцене проброса сообщений из InGame, когда во 
    /// время скачивания ресурсов пришли события InGame, и нужно передать их
    /// в сессию, когда InGame будет готова. Используется в сценариях разработки лобби.
    /// </summary>
    public class LobbyToInGamePasserEventListener : IGameEventObserver
    {
        /// <summary>
        /// Entries are kept in arrival order and the list grows until ResetCache is called.
        /// </summary>
        public List<GameEventsArgs> cachedInGameResultEventArgs;

        public LobbyToInGamePasserEventListener()
        {
            this.cachedInGameResultEventArgs = new List<GameEventsArgs>();
            CoroutineRunner.ImmortalInstance.StartCoroutine(WaitAndSubscribe());
        }

        /// <summary>
        /// Returns null when nothing has been cached. After a win followed by a lose, it returns
        /// the lose entry.
        /// </summary>
        public GameEventsArgs LastInGameResultEventArgs
        {
            get
            {
                if(this.cachedInGameResultEventArgs.Count == 0)
                {
                    return null;
                }
                return this.cachedInGameResultEventArgs[this.cachedInGameResultEventArgs.Count - 1];
            }
        }

        /// <summary>
        /// Runs once per frame until the manager appears, subscribes a single time and then ends.
        /// If the manager never appears, it keeps polling.
        /// </summary>
        System.Collections.IEnumerator WaitAndSubscribe()
        {
            while (true)
            {
                var eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
                if (eventManager == null)
                {
                    yield return null;
                    continue;
                }
                eventManager.Subscribe(this, "WinScenario.win");
                eventManager.Subscribe(this, "LoseScenario.lose");
                eventManager.Subscribe(this, "LoseScenario.prematureExit");
                break;
            }
        }

        /// <summary>
        /// Сброс кеша обработанных событий
        /// </summary>
        public void ResetCache()
        {
            this.cachedInGameResultEventArgs.Clear();
        }

        public void OnCompleted(string eventId)
        {
            
        }

        public void OnError(GameEventsArgs gameEventArgs)
        {
            
        }

        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            // Only these three ids are cached, matching the three subscriptions.
            if (eventId == "LoseScenario.prematureExit" || eventId == "LoseScenario.lose" || eventId == "WinScenario.win")
            {
                // A new args object is built from the incoming one and tagged with "eventId", so
                // the cached entry records which outcome it stands for.
                var resultEventArgs = new GameEventsArgs(gameEventArgs);
                resultEventArgs.SetArg("eventId", eventId);
                cachedInGameResultEventArgs.Add(resultEventArgs);
            }
        }
    }
}
