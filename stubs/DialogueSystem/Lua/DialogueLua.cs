// Stand-in for the Dialogue System: DialogueLua, the database's tables in the Lua state (Actor,
// Item with its alias Quest, Location, Variable, Conversation) and access to their fields, with the
// quest functions and the game's "iso" module registered in that state.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Assets.Scripts.Lobby;
using Language.Lua;
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        public const string ActorTable = "Actor";
        public const string ItemTable = "Item";
        public const string QuestTable = "Quest";
        public const string LocationTable = "Location";
        public const string VariableTable = "Variable";
        public const string ConversationTable = "Conversation";

        private static readonly Regex nonIndexCharacters = new Regex(@"[^\p{L}\p{Nd}_]");

        /// <summary>
        /// Raised with the variable's name and new value after SetVariable.
        /// </summary>
        public static event Action<string, object> OnVariableValueChanged;

        /// <summary>
        /// Turns a name into the key it has in a Lua table: "Required Level" becomes
        /// "Required_Level".
        /// </summary>
        public static string StringToTableIndex(string s)
        {
            return string.IsNullOrEmpty(s) ? string.Empty : nonIndexCharacters.Replace(s, "_");
        }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(LuaInterpreter.ToLuaValue(GetTable(VariableTable).Get(StringToTableIndex(variable))));
        }

        public static void SetVariable(string variable, object value)
        {
            GetTable(VariableTable).Set(StringToTableIndex(variable), LuaInterpreter.ToDynValue(value));
            if (OnVariableValueChanged != null) OnVariableValueChanged(variable, value);
        }

        public static Lua.Result GetTableField(string table, string element, string field)
        {
            var elementTable = GetTable(table).Get(StringToTableIndex(element));
            if (elementTable.Type != DataType.Table) return new Lua.Result(LuaNil.Nil);
            return new Lua.Result(LuaInterpreter.ToLuaValue(elementTable.Table.Get(StringToTableIndex(field))));
        }

        public static void SetTableField(string table, string element, string field, object value)
        {
            var elementKey = StringToTableIndex(element);
            var elementTable = GetTable(table).Get(elementKey);
            if (elementTable.Type != DataType.Table)
            {
                elementTable = DynValue.NewTable(new Table(LuaInterpreter.Script));
                GetTable(table).Set(elementKey, elementTable);
            }
            elementTable.Table.Set(StringToTableIndex(field), LuaInterpreter.ToDynValue(value));
        }

        /// <summary>
        /// Rebuilds the tables from the database's initial values.
        /// </summary>
        internal static void InitializeFromDatabase(DialogueDatabase database)
        {
            foreach (var name in new[] { ActorTable, ItemTable, LocationTable, VariableTable, ConversationTable })
            {
                Lua.Globals.Set(name, DynValue.NewTable(new Table(LuaInterpreter.Script)));
            }
            Lua.Globals.Set(QuestTable, Lua.Globals.Get(ItemTable));
            Lua.RegisterFunction("CurrentQuestState", null, SymbolExtensions.GetMethodInfo(() => CurrentQuestState(string.Empty)));
            Lua.RegisterFunction("SetQuestState", null, SymbolExtensions.GetMethodInfo(() => SetQuestState(string.Empty, string.Empty)));
            // This stub adds the game's own iso module to the Lua state; the real Dialogue System
            // registers no such module.
            IsoLuaFunctions.RegisterModule(new LuaTable(Lua.Globals));
            AddToTables(database);
        }

        /// <summary>
        /// Lua's CurrentQuestState("name"), e.g. "active".
        /// </summary>
        private static string CurrentQuestState(string questName)
        {
            return QuestLog.StateToString(QuestLog.GetQuestState(questName));
        }

        /// <summary>
        /// Lua's SetQuestState("name", "success"): goes through the quest log, so the game hears of
        /// the change.
        /// </summary>
        private static void SetQuestState(string questName, string state)
        {
            QuestLog.SetQuestState(questName, QuestLog.StringToState(state));
        }

        /// <summary>
        /// Adds the database's assets that the tables do not hold yet; values already in the
        /// tables stay.
        /// </summary>
        internal static void AddToTables(DialogueDatabase database)
        {
            if (database == null) return;
            foreach (var actor in database.actors) AddAsset(ActorTable, actor.Name, actor);
            foreach (var item in database.items)
            {
                AddAsset(ItemTable, item.Name, item);
                if (!item.IsItem && GetTableField(ItemTable, item.Name, "State").IsNull)
                {
                    SetTableField(ItemTable, item.Name, "State", QuestLog.StateToString(QuestState.Unassigned));
                }
            }
            foreach (var location in database.locations) AddAsset(LocationTable, location.Name, location);
            var variables = GetTable(VariableTable);
            foreach (var variable in database.variables)
            {
                var key = StringToTableIndex(variable.Name);
                if (variables.Get(key).IsNil()) variables.Set(key, FieldValue(Field.Lookup(variable.fields, "Initial Value")));
            }
            var conversations = GetTable(ConversationTable);
            foreach (var conversation in database.conversations)
            {
                if (!conversations.Get(conversation.id).IsNil()) continue;
                var table = new Table(LuaInterpreter.Script);
                foreach (var field in conversation.fields) table.Set(StringToTableIndex(field.title), FieldValue(field));
                conversations.Set(conversation.id, DynValue.NewTable(table));
            }
        }

        private static void AddAsset(string tableName, string name, Asset asset)
        {
            var key = StringToTableIndex(name);
            if (string.IsNullOrEmpty(key) || !GetTable(tableName).Get(key).IsNil()) return;
            var table = new Table(LuaInterpreter.Script);
            foreach (var field in asset.fields) table.Set(StringToTableIndex(field.title), FieldValue(field));
            GetTable(tableName).Set(key, DynValue.NewTable(table));
        }

        private static DynValue FieldValue(Field field)
        {
            if (field == null || field.value == null) return DynValue.NewString(string.Empty);
            switch (field.type)
            {
                case FieldType.Number:
                case FieldType.Actor:
                case FieldType.Item:
                case FieldType.Location:
                    double number;
                    return double.TryParse(field.value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? DynValue.NewNumber(number) : DynValue.NewNumber(0);
                case FieldType.Boolean:
                    return DynValue.NewBoolean(string.Equals(field.value, "true", StringComparison.OrdinalIgnoreCase));
                default:
                    return DynValue.NewString(field.value);
            }
        }

        internal static Table GetTable(string name)
        {
            var value = Lua.Globals.Get(name);
            if (value.Type != DataType.Table)
            {
                value = DynValue.NewTable(new Table(LuaInterpreter.Script));
                Lua.Globals.Set(name, value);
                if (name == ItemTable) Lua.Globals.Set(QuestTable, value);
            }
            return value.Table;
        }
    }
}
