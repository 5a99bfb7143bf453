// Stand-in for the Dialogue System: Lua (run code, test conditions, register C# functions) on the
// MoonSharp interpreter, and LuaWatchItem.
using System;
using System.Globalization;
using System.Reflection;
using Language.Lua;
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>
        /// The value a chunk returned. A nil value reads as the string "nil".
        /// </summary>
        public struct Result
        {
            public LuaValue luaValue;

            public Result(LuaValue luaValue)
            {
                this.luaValue = luaValue;
            }

            public bool HasReturnValue { get { return luaValue != null; } }

            public bool IsNull { get { return luaValue == null || luaValue is LuaNil; } }

            public string AsString { get { return (luaValue != null) ? luaValue.ToString() : string.Empty; } }

            public bool AsBool
            {
                get
                {
                    if (luaValue is LuaBoolean) return ((LuaBoolean)luaValue).BoolValue;
                    if (luaValue is LuaString) return string.Equals(((LuaString)luaValue).Text, "true", StringComparison.OrdinalIgnoreCase);
                    return false;
                }
            }

            public float AsFloat { get { return (float)AsDouble; } }

            public int AsInt { get { return (int)AsDouble; } }

            private double AsDouble
            {
                get
                {
                    if (luaValue is LuaNumber) return ((LuaNumber)luaValue).Number;
                    double number;
                    if (luaValue is LuaString && double.TryParse(((LuaString)luaValue).Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return number;
                    return 0;
                }
            }
        }

        public static readonly Result NoResult = new Result(null);

        internal static Table Globals { get { return LuaInterpreter.Script.Globals; } }

        /// <summary>
        /// Runs a chunk of Lua code, e.g. "Variable['x'] = 1" or "return Quest['q'].State". An
        /// error is logged and gives NoResult unless allowExceptions is set.
        /// </summary>
        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCode)) return NoResult;
            if (debug) UnityEngine.Debug.Log(string.Format("{0}: Lua({1})", DialogueDebug.Prefix, luaCode));
            try
            {
                return new Result(LuaInterpreter.ToLuaValue(LuaInterpreter.Script.DoString(luaCode)));
            }
            catch (InterpreterException e)
            {
                if (allowExceptions) throw;
                if (DialogueDebug.LogWarnings) UnityEngine.Debug.LogWarning(string.Format("{0}: Lua code '{1}' threw exception '{2}'", DialogueDebug.Prefix, luaCode, e.DecoratedMessage ?? e.Message));
                return NoResult;
            }
        }

        /// <summary>
        /// A blank condition is true; otherwise the condition must evaluate to true.
        /// </summary>
        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrEmpty(luaCondition) || string.IsNullOrEmpty(luaCondition.Trim())) return true;
            var result = Run("return " + luaCondition, debug, allowExceptions);
            return result.luaValue is LuaBoolean && ((LuaBoolean)result.luaValue).BoolValue;
        }

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            Globals.Set(functionName, LuaInterpreter.ToDynValue(new LuaMethodFunction(target, method)));
        }
    }

    /// <summary>
    /// A Lua expression whose value is compared with the last one on each Check.
    /// </summary>
    public class LuaWatchItem
    {
        public string luaExpression;
        public LuaWatchFrequency frequency;
        public LuaChangedDelegate luaChangedHandler;
        private string currentValue;

        public LuaWatchItem(string luaExpression, LuaWatchFrequency frequency, LuaChangedDelegate luaChangedHandler)
        {
            this.luaExpression = luaExpression;
            this.frequency = frequency;
            this.luaChangedHandler = luaChangedHandler;
            this.currentValue = Lua.Run("return " + luaExpression).AsString;
        }

        public void Check()
        {
            var result = Lua.Run("return " + luaExpression);
            if (string.Equals(result.AsString, currentValue)) return;
            currentValue = result.AsString;
            if (luaChangedHandler != null) luaChangedHandler(this, result);
        }
    }
}
