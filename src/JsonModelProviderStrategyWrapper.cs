/*
 * Maps each model type to a dot-separated path inside one JSON document, plus a flag for whether
 * the node at that path is an array. The maps are built on first use from the parallel inspector
 * arrays. On load, beginPreProcessData parses the text and getDataPointers records the root and
 * finds each type's node. On save, getEmptyDataPointers copies the last stored root and creates
 * any missing path nodes. postProcessData then drops stored array entries that saved models
 * replace and returns the whole root as text. The root travels in the pointer dictionary under the
 * RootJsonDataPointerKey type.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

public class JsonModelProviderStrategyWrapper : BaseModelProviderStrategyWrapper {
    public string[] startJsonPathes;
    public bool[] startJsonIsArray;

    /// <summary>
    /// Null until the matching property is first read; after that the maps are not rebuilt.
    /// </summary>
    private Dictionary<Type, string[]> _jsonPathesMap = null;
    private Dictionary<Type, bool> _jsonIsArrayMap = null;
    // The document last read or written: a save starts from it, so the models a save does not hold stay.
    private JSONClass storedRoot = null;

    protected Dictionary<Type, string[]> jsonPathesMap {
        get {
            if (_jsonPathesMap == null) {
                _jsonPathesMap = new Dictionary<Type, string[]>();
                // When the lengths differ, only the shared prefix is used. For example, with three
                // type names and two paths, the third type gets no path.
                if (startModelTypeNames.Length != startJsonPathes.Length) {
                    DebugConsole.Log("startModelTypeNames.Length != startJsonPathes.Length!", LogType.Warning);
                }
                for (int i = 0; i < Mathf.Min(startModelTypeNames.Length, startJsonPathes.Length); i++) {
                    // A name that does not resolve is skipped. A type listed twice makes
                    // Dictionary.Add throw.
                    Type type = Type.GetType(startModelTypeNames[i]);
                    if (type == null) {
                        DebugConsole.Log(String.Format("System.Type.GetType({0}) return null!", startModelTypeNames[i]), LogType.Error);
                        continue;
                    }

                    // For example, "a.b" gives ["a","b"], and an empty string gives [""], which
                    // the lookups treat as the root.
                    _jsonPathesMap.Add(type, startJsonPathes[i].Split('.'));
                }
            }
            return _jsonPathesMap;
        }
    }

    protected Dictionary<Type, bool> jsonIsArrayMap {
        get {
            if (_jsonIsArrayMap == null) {
                _jsonIsArrayMap = new Dictionary<Type, bool>();
                if (startModelTypeNames.Length != startJsonIsArray.Length) {
                    DebugConsole.Log("startModelTypeNames.Length != startJsonIsArray.Length!", LogType.Warning);
                }
                for (int i = 0; i < Mathf.Min(startModelTypeNames.Length, startJsonIsArray.Length); i++) {
                    Type type = Type.GetType(startModelTypeNames[i]);
                    if (type == null) {
                        DebugConsole.Log(String.Format("System.Type.GetType({0}) return null!", startModelTypeNames[i]), LogType.Error);
                        continue;
                    }

                    _jsonIsArrayMap.Add(type, startJsonIsArray[i]);
                }
            }
            return _jsonIsArrayMap;
        }
    }

    /// <summary>
    /// Accepts raw text or an already parsed node; anything else, or text that fails to parse,
    /// gives null.
    /// </summary>
    protected override object beginPreProcessData(object data) {
        if (data is string) {
            try {
                JSONNode json = JSON.Parse((string)data);
                if (json == null) {
                    DebugConsole.Log("JSON.Parse() return null!", LogType.Error);
                    return null;
                }
                return json;
            }
            catch (Exception e) {
                DebugConsole.Log("Exception during JSON parse: " + e.Message, LogType.Exception);
                DebugConsole.Log(data.ToString(), LogType.Error, true);
                return null;
            }
        }
        else if (data is JSONNode) {
            return data;
        }
        else {
            DebugConsole.Log("data is not string or json!", LogType.Error);
            return null;
        }
    }

    protected override Dictionary<Type, object> getDataPointers(object data, List<Type> modelTypes) {
        if (!(data is JSONNode)) {
            DebugConsole.Log("data is not JSONNode!", LogType.Error);
            return null;
        }
        JSONNode colJson = (JSONNode)data;
        // The as cast leaves storedRoot null when the root is not a JSONClass, so the next save
        // then starts from an empty object.
        storedRoot = colJson as JSONClass;

        Dictionary<Type, object> result = new Dictionary<Type, object>();
        // The root is stored under a marker type so postProcessData can find it among the per-type
        // nodes.
        result.Add(typeof(RootJsonDataPointerKey), colJson);
        foreach (Type modelType in modelTypes) {
            JSONNode json = getJsonNode(colJson, modelType);
            // A type with no path, a missing path segment or a node of the wrong kind gets no
            // entry.
            if (json == null) {
                continue;
            }
            result.Add(modelType, json);
        }

        return result;
    }

    protected JSONNode getJsonNode(JSONNode root, Type modelType) {
        string[] path;
        if (!jsonPathesMap.TryGetValue(modelType, out path)) {
            return null;
        }
        bool isArray;
        if (!jsonIsArrayMap.TryGetValue(modelType, out isArray)) {
            DebugConsole.Log(String.Format("can not find jsonIsArray for {0}!", modelType.Name), LogType.Error);
            return null;
        }

        JSONNode result = root;
        if (path.Length == 1 && string.IsNullOrEmpty(path[0])) {
            /* just root */
        }
        else {
            for (int index = 0; index < path.Length; index++) {
                // Every segment must already exist; the first missing one ends the lookup with
                // null.
                if (JSON.IsNull(result, path[index])) {
                    DebugConsole.Log(String.Format("cRoot has not {0} field!", path[index]), LogType.Error);
                    return null;
                }
                result = result[path[index]];
            }
        }

        // XOR is true when the node's kind disagrees with the flag: an array where an object was
        // expected, or the other way round.
        if (result is JSONArray ^ isArray) {
            DebugConsole.Log("json type validation has failed!", LogType.Error);
            return null;
        }

        return result;
    }

    protected override Dictionary<Type, object> getEmptyDataPointers(List<Type> modelTypes) {
        // Writing out and parsing again gives separate nodes, so building a save does not change
        // storedRoot until postProcessData accepts the result.
        JSONClass cRoot = storedRoot == null ? new JSONClass() : (JSONClass)JSON.Parse(storedRoot.ToString());

        Dictionary<Type, object> result = new Dictionary<Type, object>();
        result.Add(typeof(RootJsonDataPointerKey), cRoot);
        foreach (Type modelType in modelTypes) {
            JSONNode json = createJsonNode(cRoot, modelType);
            if (json == null) {
                continue;
            }
            result.Add(modelType, json);
        }

        return result;
    }

    /// <summary>
    /// Unlike getJsonNode, this creates missing nodes along the path instead of failing.
    /// </summary>
    protected JSONNode createJsonNode(JSONNode root, Type modelType) {
        string[] path;
        if (!jsonPathesMap.TryGetValue(modelType, out path)) {
            DebugConsole.Log(String.Format("can not find jsonPath for {0}!", modelType.Name), LogType.Error);
            return null;
        }
        bool isArray;
        if (!jsonIsArrayMap.TryGetValue(modelType, out isArray)) {
            DebugConsole.Log(String.Format("can not find jsonIsArray for {0}!", modelType.Name), LogType.Error);
            return null;
        }

        JSONNode result = root;
        if (path.Length == 1 && string.IsNullOrEmpty(path[0])) {
            // The root here is a JSONClass, so an empty path configured as an array is rejected.
            if (isArray) {
                DebugConsole.Log("root can not to be array!", LogType.Error);
                return null;
            }
        }
        else {
            // Every segment but the last becomes an object if missing. For example, "a.b.c"
            // creates a and b as objects, then c as an array or an object, depending on the flag.
            for (int index = 0; index < path.Length - 1; index++) {
                if (JSON.IsNull(result, path[index])) {
                    result[path[index]] = new JSONClass();
                }
                result = result[path[index]];
            }

            string lastKey = path[path.Length - 1];
            if (JSON.IsNull(result, lastKey)) {
                if (isArray) {
                    result[lastKey] = new JSONArray();
                }
                else {
                    result[lastKey] = new JSONClass();
                }
            }
            else if (result[lastKey] is JSONArray ^ isArray) {
                DebugConsole.Log("json type validation has failed!", LogType.Error);
                return null;
            }
            result = result[lastKey];
        }

        return result;
    }

    protected override object postProcessData(Dictionary<Type, List<object>> preparedModels, Dictionary<Type, object> dataPointers) {
        object data;
        // getEmptyDataPointers and getDataPointers store the root under this key.
        if (!dataPointers.TryGetValue(typeof(RootJsonDataPointerKey), out data)) {
            DebugConsole.Log("can not find rootJson in dataPointers!", LogType.Error);
            return null;
        }
        if (!(data is JSONClass)) {
            DebugConsole.Log("rootJson is not JSONClass!", LogType.Error);
            return null;
        }

        // Each saved model, added at the end of its array, takes the place of the stored one of its id.
        string idField = GEModelJsonModelProviderStrategy.geModelIdFieldName;
        foreach (KeyValuePair<Type, List<object>> pair in preparedModels) {
            JSONArray array = dataPointers[pair.Key] as JSONArray;
            // Only the entries in front of the newly appended ones are scanned, from back to
            // front, so a removal never shifts an index still to be checked. For example, with 5
            // stored entries and 2 saved ones appended, Count is 7 and index runs from 4 down to
            // 0. A non-array pointer gives a start of -1, so the loop is skipped.
            for (int index = (array == null ? 0 : array.Count - pair.Value.Count) - 1; index >= 0; index--) {
                // Ids are compared as string values.
                if (pair.Value.Exists(saved => ((JSONNode)saved)[idField].Value == array[index][idField].Value)) {
                    array.Remove(index);
                }
            }
        }
        // The accepted root becomes the base that the next save copies.
        storedRoot = (JSONClass)data;

        return data.ToString();
    }

    /// <summary>
    /// Used only as a dictionary key for the root node.
    /// </summary>
    protected class RootJsonDataPointerKey {}
}
