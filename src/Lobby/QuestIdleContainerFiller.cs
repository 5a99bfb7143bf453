/*
 * Makes quest-dependent idles available only while their quest is in a chosen state. Init
 * subscribes to QuestStateEvent and adds every idle whose quest already has its required state.
 * After that, each event adds the idles that match the quest's new state and removes those that
 * matched its previous state. All of this goes through the container's UpdateIdleContainer.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;
using DS = PixelCrushers.DialogueSystem;

namespace Lobby
{

    public sealed class QuestIdleContainerFiller : IdleContainerFiller, IGameEventObserver
    {
        public QuestIdleItem[] idles;
        public override IdleItem[] IdleItems
        {
            get
            {
                return idles;
            }
        }

        /// <summary>
        /// Extends IdleItem with the quest name and the single state in which the idle may run.
        /// </summary>
        [System.Serializable]
        public class QuestIdleItem : IdleItem
        {
            public string questName;
            public DS.QuestState questState;
        }

        public void OnCompleted(string eventId) { }

        public void OnError(GameEventsArgs gameEventArgs) { }

        /// <summary>
        /// If any argument is missing or has the wrong type, the error is logged and the whole
        /// event is ignored, leaving groups unchanged.
        /// </summary>
        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            string questName = gameEventArgs.GetArg("questName") as string;
            if (string.IsNullOrEmpty(questName))
            {
                DebugConsole.Log("QuestStateEvent doesnt have arg: questName", LogType.Error, true);
                return;
            }

            object arg = gameEventArgs.GetArg("questState");
            if (arg == null)
            {
                DebugConsole.Log("QuestStateEvent doesnt have arg: questState", LogType.Error, true);
                return;
            }

            if (!(arg is DS.QuestState))
            {
                DebugConsole.Log("QuestStateEvent arg questState is not QuestState type " + arg.GetType(), LogType.Error, true);
                return;
            }

            DS.QuestState newState = (DS.QuestState)arg;

            arg = gameEventArgs.GetArg("prevQuestState");
            if (arg == null)
            {
                DebugConsole.Log("QuestStateEvent doesnt have arg: prevQuestState", LogType.Error, true);
                return;
            }

            if (!(arg is DS.QuestState))
            {
                DebugConsole.Log("QuestStateEvent arg prevQuestState is not QuestState type " + arg.GetType(), LogType.Error, true);
                return;
            }

            DS.QuestState prevState = (DS.QuestState)arg;

            List<IdleItem> idleAdd = null;
            List<IdleItem> idleRemove = null;

            // Example: for quest Q going from state A to state B, an idle for Q that requires B is
            // added and one that requires A is removed. Idles of other quests, and those requiring
            // any other state, are left untouched.
            for (int i = idles.Length - 1; i >= 0; i--)
            {

                if (idles[i].questName != questName) continue;

                // An idle matching the new state is only added, even when prevState equals
                // newState, and the HashSet makes a repeated add harmless.
                if (idles[i].questState == newState)
                {
                    if(idleAdd == null)
                    {
                        idleAdd = new List<IdleItem>();
                    }

                    idleAdd.Add(idles[i]);
                }
                else if(idles[i].questState == prevState)
                {
                    if (idleRemove == null)
                    {
                        idleRemove = new List<IdleItem>();
                    }

                    idleRemove.Add(idles[i]);
                }
            }

            // Either list can still be null when no idle matched, and UpdateIdleContainer skips
            // null lists.
            idleContainer.UpdateIdleContainer(idleAdd, idleRemove);
        }

        public override void Init(DynamicIdleContainer idleContainer)
        {
            // base.Init runs before subscribing, so idleContainer is set before any event can
            // reach OnNext.
            base.Init(idleContainer);

            GameEventManager eventManager = ComponentProvider.GetProviderComponent(
                typeof(UnityUtils.GameEventModule.GameEventManager)) as UnityUtils.GameEventModule.GameEventManager;
            eventManager.Subscribe(this, "QuestStateEvent");

            List<IdleItem> avaliabeIdles = new List<IdleItem>();

            for (int i = idles.Length - 1; i >= 0; i--)
            {
                // States are read straight from the quest log, so idles that are already valid at
                // start are added without waiting for an event.
                DS.QuestState state = DS.QuestLog.GetQuestState(idles[i].questName);
                

                if (state == idles[i].questState)
                {
                    avaliabeIdles.Add(idles[i]);
                }
            }

            idleContainer.UpdateIdleContainer(avaliabeIdles, null);
        }
    }
}
