/*
 * Signature for functions that take a LuaValue array and return one LuaValue.
 */
namespace Language.Lua
{
	public delegate LuaValue LuaFunc(LuaValue[] args);
}
