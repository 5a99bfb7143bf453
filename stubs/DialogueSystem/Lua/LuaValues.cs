// Stand-in for the Dialogue System: the Language.Lua value types (LuaValue, LuaNil, LuaBoolean,
// LuaString, LuaTable, LuaFunction) over the MoonSharp interpreter. LuaNumber, LuaFunc and
// LuaMethodFunction are the game's own copies in src/Language/Lua.
using System;
using System.Collections.Generic;
using System.Globalization;
using MoonSharp.Interpreter;

namespace Language.Lua
{
    /// <summary>
    /// A value of the Lua state as the C# side sees it.
    /// </summary>
    public abstract class LuaValue
    {
        public abstract object Value { get; }

        public abstract string GetTypeCode();
    }

    public class LuaNil : LuaValue
    {
        public static readonly LuaNil Nil = new LuaNil();

        private LuaNil() { }

        public override object Value { get { return null; } }

        public override string GetTypeCode() { return "nil"; }

        public override string ToString() { return "nil"; }
    }

    public class LuaBoolean : LuaValue
    {
        public static readonly LuaBoolean True = new LuaBoolean(true);
        public static readonly LuaBoolean False = new LuaBoolean(false);

        private LuaBoolean(bool value) { BoolValue = value; }

        public bool BoolValue { get; private set; }

        public override object Value { get { return BoolValue; } }

        public override string GetTypeCode() { return "boolean"; }

        public override string ToString() { return BoolValue ? "true" : "false"; }

        public static LuaBoolean From(bool value) { return value ? True : False; }
    }

    public class LuaString : LuaValue
    {
        public LuaString(string text) { Text = text; }

        public string Text { get; set; }

        public override object Value { get { return Text; } }

        public override string GetTypeCode() { return "string"; }

        public override string ToString() { return Text; }
    }

    /// <summary>
    /// A Lua table; a table made here lives in the one Lua state of the Dialogue System, so it can
    /// be stored in any other table of that state.
    /// </summary>
    public class LuaTable : LuaValue
    {
        internal readonly Table table;

        public LuaTable() : this(new Table(LuaInterpreter.Script)) { }

        internal LuaTable(Table table) { this.table = table; }

        public override object Value { get { return this; } }

        public override string GetTypeCode() { return "table"; }

        public LuaValue GetValue(string name)
        {
            return LuaInterpreter.ToLuaValue(table.Get(name));
        }

        public void SetNameValue(string name, LuaValue value)
        {
            table.Set(name, LuaInterpreter.ToDynValue(value));
        }

        /// <summary>
        /// Makes the function callable from Lua as table.name(...).
        /// </summary>
        public void Register(string name, LuaFunc function)
        {
            SetNameValue(name, new LuaFunction(function));
        }
    }

    public class LuaFunction : LuaValue
    {
        public LuaFunction(LuaFunc function) { Function = function; }

        public LuaFunc Function { get; set; }

        public override object Value { get { return Function; } }

        public override string GetTypeCode() { return "function"; }

        public LuaValue Invoke(LuaValue[] args)
        {
            return Function != null ? (Function(args) ?? LuaNil.Nil) : LuaNil.Nil;
        }
    }

    /// <summary>
    /// Conversions between C# objects and Lua values.
    /// </summary>
    public static class LuaValueExtensions
    {
        public static object LuaValueToObject(this LuaValue luaValue)
        {
            return (luaValue == null) ? null : luaValue.Value;
        }

        public static LuaValue ObjectToLuaValue(this object value)
        {
            if (value == null) return LuaNil.Nil;
            if (value is LuaValue) return (LuaValue)value;
            if (value is bool) return LuaBoolean.From((bool)value);
            if (value is string) return new LuaString((string)value);
            if (value is Enum) return new LuaString(value.ToString());
            if (value is IConvertible)
            {
                try
                {
                    return new LuaNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
                catch (FormatException) { }
                catch (InvalidCastException) { }
            }
            return new LuaString(value.ToString());
        }
    }

    /// <summary>
    /// The one MoonSharp state behind the Dialogue System's Lua, and the value conversions to it.
    /// </summary>
    internal static class LuaInterpreter
    {
        private static Script script;

        public static Script Script
        {
            get
            {
                // The Lua state is one MoonSharp script with the soft-sandbox preset, made on
                // first use; the Dialogue System's Language.Lua runs its own built-in interpreter
                // instead, so evaluation here follows MoonSharp's rules.
                if (script == null) script = new Script(CoreModules.Preset_SoftSandbox);
                return script;
            }
        }

        public static LuaValue ToLuaValue(DynValue value)
        {
            if (value == null) return LuaNil.Nil;
            switch (value.Type)
            {
                case DataType.Boolean:
                    return LuaBoolean.From(value.Boolean);
                case DataType.Number:
                    return new LuaNumber(value.Number);
                case DataType.String:
                    return new LuaString(value.String);
                case DataType.Table:
                    return new LuaTable(value.Table);
                case DataType.Tuple:
                    return (value.Tuple != null && value.Tuple.Length > 0) ? ToLuaValue(value.Tuple[0]) : LuaNil.Nil;
                case DataType.ClrFunction:
                case DataType.Function:
                    var function = value;
                    return new LuaFunction(args => ToLuaValue(Script.Call(function, ToDynValues(args))));
                default:
                    return LuaNil.Nil;
            }
        }

        public static DynValue ToDynValue(LuaValue value)
        {
            if (value == null || value is LuaNil) return DynValue.Nil;
            if (value is LuaBoolean) return DynValue.NewBoolean(((LuaBoolean)value).BoolValue);
            if (value is LuaNumber) return DynValue.NewNumber(((LuaNumber)value).Number);
            if (value is LuaString) return DynValue.NewString(((LuaString)value).Text ?? string.Empty);
            if (value is LuaTable) return DynValue.NewTable(((LuaTable)value).table);
            if (value is LuaFunction)
            {
                var function = (LuaFunction)value;
                return DynValue.NewCallback((context, args) =>
                {
                    var luaArgs = new LuaValue[args.Count];
                    for (int i = 0; i < args.Count; i++)
                    {
                        luaArgs[i] = ToLuaValue(args[i]);
                    }
                    return ToDynValue(function.Invoke(luaArgs));
                });
            }
            return DynValue.NewString(value.ToString());
        }

        public static DynValue ToDynValue(object value)
        {
            return ToDynValue(value.ObjectToLuaValue());
        }

        private static DynValue[] ToDynValues(LuaValue[] args)
        {
            var result = new List<DynValue>();
            if (args != null)
            {
                foreach (var arg in args) result.Add(ToDynValue(arg));
            }
            return result.ToArray();
        }
    }
}
