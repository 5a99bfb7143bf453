/*
 * Registers a method on a target object with Lua under the name "NWScript".
 */
using Language.Lua;
using System.Reflection;

namespace PixelCrushers.DialogueSystem
{
    public static class NWNTools
    {
        public static void RegisterNWScriptFunction(object target, MethodInfo function)
        {
            Lua.RegisterFunction("NWScript", target, function);
        }
    }
}
