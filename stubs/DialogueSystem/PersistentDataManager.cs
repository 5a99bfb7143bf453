// Stand-in for the Dialogue System: PersistentDataManager, the Lua state's tables saved as Lua
// code and applied back over the database's initial values.
using System.Globalization;
using System.Text;
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class PersistentDataManager
    {
        private static readonly string[] SavedTables =
        {
            DialogueLua.ActorTable, DialogueLua.ItemTable, DialogueLua.LocationTable, DialogueLua.VariableTable
        };

        /// <summary>
        /// Lua code that sets every element of the Actor, Item (Quest), Location and Variable
        /// tables to its present value, e.g. Item["q1"]={Name="q1", State="active"}.
        /// </summary>
        public static string GetSaveData()
        {
            var sb = new StringBuilder();
            foreach (var tableName in SavedTables)
            {
                foreach (var pair in DialogueLua.GetTable(tableName).Pairs)
                {
                    sb.Append(tableName).Append('[');
                    AppendValue(sb, pair.Key);
                    sb.Append("]=");
                    AppendValue(sb, pair.Value);
                    sb.Append("; ");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Resets the databases with the given option, then runs the saved code over them.
        /// </summary>
        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions)
        {
            if (DialogueManager.HasInstance && DialogueManager.Instance.DatabaseManager != null)
            {
                DialogueManager.Instance.DatabaseManager.Reset(databaseResetOptions);
            }
            if (!string.IsNullOrEmpty(saveData)) Lua.Run(saveData);
        }

        /// <summary>
        /// Sets the Lua state back to the default database's initial values.
        /// </summary>
        public static void Reset()
        {
            if (DialogueManager.HasInstance && DialogueManager.Instance.DatabaseManager != null)
            {
                DialogueManager.Instance.DatabaseManager.Reset(DatabaseResetOptions.RevertToDefault);
            }
        }

        private static void AppendValue(StringBuilder sb, DynValue value)
        {
            switch (value.Type)
            {
                case DataType.Boolean:
                    sb.Append(value.Boolean ? "true" : "false");
                    break;
                case DataType.Number:
                    sb.Append(value.Number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case DataType.String:
                    AppendString(sb, value.String);
                    break;
                case DataType.Table:
                    sb.Append('{');
                    foreach (var pair in value.Table.Pairs)
                    {
                        sb.Append('[');
                        AppendValue(sb, pair.Key);
                        sb.Append("]=");
                        AppendValue(sb, pair.Value);
                        sb.Append(", ");
                    }
                    sb.Append('}');
                    break;
                default:
                    sb.Append("nil");
                    break;
            }
        }

        private static void AppendString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            sb.Append('"');
        }
    }
}
