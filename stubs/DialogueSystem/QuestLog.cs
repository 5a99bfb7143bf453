// Stand-in for the Dialogue System: QuestLog, quest states kept in the Lua state's Quest table
// (Quest["name"].State), with the game's "QuestStateEvent" sent on each change.
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using MoonSharp.Interpreter;
using UnityUtils.GameEventModule;

namespace PixelCrushers.DialogueSystem
{
    public static class QuestLog
    {
        private const string StateField = "State";
        private const string QuestStateEventName = "QuestStateEvent";

        private static readonly QuestState[] States = (QuestState[])Enum.GetValues(typeof(QuestState));

        /// <summary>
        /// The state's name in lower case, e.g. "canbedone"; this is the value Quest[...].State
        /// holds.
        /// </summary>
        public static string StateToString(QuestState state)
        {
            return state.ToString().ToLowerInvariant();
        }

        public static QuestState StringToState(string s)
        {
            foreach (var state in States)
            {
                if (string.Equals(StateToString(state), s, StringComparison.OrdinalIgnoreCase)) return state;
            }
            return QuestState.Unassigned;
        }

        public static QuestState GetQuestState(string questName)
        {
            return StringToState(DialogueLua.GetTableField(DialogueLua.QuestTable, questName, StateField).AsString);
        }

        public static void SetQuestState(string questName, QuestState state)
        {
            SetQuestState(questName, state, false);
        }

        /// <summary>
        /// Sets the state in the Lua state. Unless silent, the game's "QuestStateEvent" (questName,
        /// questState, prevQuestState, parentQuest) follows, which is how other parts save and react
        /// to the change.
        /// </summary>
        public static void SetQuestState(string questName, QuestState state, bool silent)
        {
            // Besides the optional game event, nothing else is told of the change here; the
            // Dialogue System's own QuestLog.SetQuestState also informs the Dialogue Manager's
            // listeners (OnQuestStateChange) and updates the quest tracker.
            var prevState = GetQuestState(questName);
            DialogueLua.SetTableField(DialogueLua.QuestTable, questName, StateField, StateToString(state));
            if (!silent) SendQuestStateEvent(questName, state, prevState);
        }

        public static bool IsQuestInStateMask(string questName, QuestState stateMask)
        {
            return (GetQuestState(questName) & stateMask) != 0;
        }

        public static bool IsQuestActive(string questName)
        {
            return GetQuestState(questName) == QuestState.Active;
        }

        public static bool IsQuestUnassigned(string questName)
        {
            return GetQuestState(questName) == QuestState.Unassigned;
        }

        public static string GetQuestDescription(string questName)
        {
            return GetLocalizedQuestField(questName, "Description");
        }

        public static string GetQuestAbandonSequence(string questName)
        {
            return GetLocalizedQuestField(questName, "Abandon Sequence");
        }

        /// <summary>
        /// The names of the quests (not plain items) whose state is in the mask.
        /// </summary>
        public static string[] GetAllQuests(QuestState flags, bool sortByName = true)
        {
            var names = new List<string>();
            foreach (var pair in DialogueLua.GetTable(DialogueLua.QuestTable).Pairs)
            {
                if (pair.Value.Type != DataType.Table) continue;
                var quest = pair.Value.Table;
                var state = quest.Get(StateField);
                var isItem = quest.Get("Is_Item");
                if (state.Type != DataType.String || (isItem.Type == DataType.Boolean && isItem.Boolean)) continue;
                if ((StringToState(state.String) & flags) == 0) continue;
                var name = quest.Get("Name");
                names.Add(name.Type == DataType.String ? name.String : pair.Key.ToPrintString());
            }
            if (sortByName) names.Sort();
            return names.ToArray();
        }

        private static string GetLocalizedQuestField(string questName, string field)
        {
            if (!DialogueLocalization.IsDefaultLanguage)
            {
                var localized = DialogueLua.GetTableField(DialogueLua.QuestTable, questName, field + "-" + DialogueLocalization.Language);
                if (!localized.IsNull && !string.IsNullOrEmpty(localized.AsString)) return localized.AsString;
            }
            var result = DialogueLua.GetTableField(DialogueLua.QuestTable, questName, field);
            return result.IsNull ? string.Empty : result.AsString;
        }

        private static void SendQuestStateEvent(string questName, QuestState state, QuestState prevState)
        {
            var gameEventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            if (gameEventManager == null) return;
            var args = new GameEventsArgs();
            args.SetArg("Type", QuestStateEventName);
            args.SetArg("questName", questName);
            args.SetArg("questState", state);
            args.SetArg("prevQuestState", prevState);
            var quest = DialogueManager.HasInstance && DialogueManager.MasterDatabase != null ? DialogueManager.MasterDatabase.GetQuest(questName) : null;
            if (quest != null && !string.IsNullOrEmpty(quest.parentQuestName)) args.SetArg("parentQuest", quest.parentQuestName);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent(QuestStateEventName), args);
        }
    }
}
