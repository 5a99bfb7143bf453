using System;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Delegate type for when a watched Lua expression changes.
    /// </summary>
    public delegate void LuaChangedDelegate(LuaWatchItem luaWatchItem, Lua.Result newValue);
}
