/*
 * Exposes three grid queries to Lua scripts under a table named iso: the distance between two
 * named field objects, the distance from a named object to a tile, and whether every named
 * character is enabled. RegisterModule builds the table and RegisterFunctions fills it, so
 * RegisterModule must run on a script environment before its scripts can call iso.distance and the
 * others. Each function looks objects up by name through IsoFieldController.Instance and logs
 * problems to DebugConsole. On bad input it returns 0 or false instead of throwing.
 */
using Language.Lua;
using UnityEngine;

namespace Assets.Scripts.Lobby {
    public static class IsoLuaFunctions {

        public static void RegisterModule(LuaTable enviroment) {
            LuaTable module = new LuaTable();
            IsoLuaFunctions.RegisterFunctions(module);
            // Binding under "iso" means scripts call the functions as fields, for example
            // iso.distance("a", "b").
            enviroment.SetNameValue("iso", module);
        }

        public static void RegisterFunctions(LuaTable module) {
            module.Register("distance", new LuaFunc(IsoLuaFunctions.IsoDistanceBetween));
            module.Register("distanceToTile", new LuaFunc(IsoLuaFunctions.IsoDistanceToTile));
            module.Register("areCharactersEnabled", new LuaFunc(IsoLuaFunctions.AreCharactersEnabled));
        }

        /// <summary>
        /// Takes exactly two object names. A script gets 0 both for any error and for two objects
        /// on the same tile.
        /// </summary>
        public static LuaValue IsoDistanceBetween(LuaValue[] values) {
            if (values.Length != 2) {
                DebugConsole.Log("Bad amount args for IsoDistanceBetween: " + values.Length, LogType.Error, false);
                return new LuaNumber(0);
            }
            LuaString nameA = values[0] as LuaString;
            LuaString nameB = values[1] as LuaString;
            if (nameA == null || nameB == null) {
                DebugConsole.Log("Wrong args for IsoDistanceBetween: " + values[0].GetTypeCode() + ", " + values[1].GetTypeCode(), LogType.Error, false);
                return new LuaNumber(0);
            }
            IsoFieldObject ifoA = IsoFieldController.Instance.GetIsoFieldObjectByName(nameA.Text);
            if (ifoA == null) {
                DebugConsole.Log("Cant find isoFieldObject " + nameA.Text, LogType.Error, false);
                return new LuaNumber(0);
            }
            IsoFieldObject ifoB = IsoFieldController.Instance.GetIsoFieldObjectByName(nameB.Text);
            if (ifoB == null) {
                DebugConsole.Log("Cant find isoFieldObject " + nameB.Text, LogType.Error, false);
                return new LuaNumber(0);
            }
            // Grid distance from the isoObject positions as the sum of axis differences: objects
            // at (2, 5) and (4, 1) give |2 - 4| + |5 - 1| = 6.
            return new LuaNumber(Mathf.Abs(ifoA.isoObject.positionX - ifoB.isoObject.positionX) + Mathf.Abs(ifoA.isoObject.positionY - ifoB.isoObject.positionY));
        }

        /// <summary>
        /// Expects a name followed by x and y as Lua numbers. The doubles are narrowed to float
        /// before the same sum of axis differences is taken.
        /// </summary>
        public static LuaValue IsoDistanceToTile(LuaValue[] values) {
            if (values.Length != 3) {
                DebugConsole.Log("Bad amount args for IsoDistanceToTile: " + values.Length, LogType.Error, false);
                return new LuaNumber(0);
            }
            LuaString name = values[0] as LuaString;
            LuaNumber x = values[1] as LuaNumber, y = values[2] as LuaNumber;
            if (name == null || x == null || y == null ) {
                DebugConsole.Log("Wrong args for IsoDistanceBetween: " + values[0].GetTypeCode() + ", " + values[1].GetTypeCode() + ", " + values[2].GetTypeCode(), LogType.Error, false);
                return new LuaNumber(0);
            }
            IsoFieldObject ifoA = IsoFieldController.Instance.GetIsoFieldObjectByName(name.Text);
            if (ifoA == null) {
                DebugConsole.Log("Cant find isoFieldObject " + name.Text, LogType.Error, false);
                return new LuaNumber(0);
            }
            return new LuaNumber(Mathf.Abs(ifoA.isoObject.positionX - (float)x.Number) + Mathf.Abs(ifoA.isoObject.positionY - (float)y.Number));
        }

        /// <summary>
        /// Takes any number of names and returns true only when every one is an IsoAlive with
        /// IsCharacterEnabled set. It stops at the first name that fails, and a call with no names
        /// returns false.
        /// </summary>
        public static LuaValue AreCharactersEnabled(LuaValue[] values) {
            if (values.Length == 0) {
                DebugConsole.Log("Zero args for IsCharactersEnabled", LogType.Error, false);
                return LuaBoolean.False;
            }
            for (int i = 0; i < values.Length; i++) {
                // A name that resolves to a field object that is not an IsoAlive gives null here
                // and counts as a failure.
                IsoAlive iso = IsoFieldController.Instance.GetIsoFieldObjectByName((values[i] as LuaString).Text) as IsoAlive;
                if (iso == null) {
                    DebugConsole.Log("There is no IsoAlive " + (values[i] as LuaString).Text, LogType.Error, false);
                    return LuaBoolean.False;
                }
                if (!iso.IsCharacterEnabled) {
                    return LuaBoolean.False;
                }
            }
            return LuaBoolean.True;
        }
    }
}
