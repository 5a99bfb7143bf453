/*
 * Exposes a reflected .NET method to Lua: the constructor points the inherited Function delegate
 * at InvokeMethod, which returns nil when Method or args is null, otherwise converts each Lua
 * argument to an object, calls Method on Target and converts the result back.
 */
using Language.Lua;
using System.Reflection;

namespace Language.Lua
{
    public class LuaMethodFunction : LuaFunction
    {
        public LuaMethodFunction(object target,MethodInfo method) : base(null)
        {
            Function = InvokeMethod;
            this.Target = target;
            this.Method = method;
        }

        public object Target { get; set; }
        public MethodInfo Method { get; set; }


        public LuaValue InvokeMethod(LuaValue[] args)
        {
            if (Method == null == true)
                return LuaNil.Nil;
            if (args == null)
                return LuaNil.Nil;
            object[] p = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                p[i] = args[i].LuaValueToObject();
            }
            object ret = Method.Invoke(Target, p);
            return ret.ObjectToLuaValue();
        }
    }
}
