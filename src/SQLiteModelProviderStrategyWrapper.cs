/*
 * Maps model types to table names from the parallel startModelTypeNames and startTableNames
 * arrays. Each type's table is paired with a database in SQLiteModelProviderStrategyInputData. On
 * load, the database passed in is used unchanged, and each mapped type gets a pointer to its
 * table. On save, the pointers carry no database, because preparing only builds statement text.
 * postProcessData joins the statements of all types into one list for the storage driver to
 * execute.
 */
using System;
using System.Collections.Generic;
using SQLite;
using UnityEngine;

public class SQLiteModelProviderStrategyWrapper : BaseModelProviderStrategyWrapper {
    public string[] startTableNames;

    private Dictionary<Type, string> _tableNamesMap = null;

    protected Dictionary<Type, string> tableNamesMap {
        get {
            if (_tableNamesMap == null) {
                _tableNamesMap = new Dictionary<Type, string>();
                // When the lengths differ, only the shared prefix is used, and names that do not
                // resolve are skipped. A type listed twice makes Dictionary.Add throw.
                if (startModelTypeNames.Length != startTableNames.Length) {
                    Debug.LogWarning("startModelTypeNames.Length != startTableNames.Length!");
                }
                for (int i = 0; i < Mathf.Min(startModelTypeNames.Length, startTableNames.Length); i++) {
                    Type type = Type.GetType(startModelTypeNames[i]);
                    if (type == null) {
                        Debug.LogError(String.Format("System.Type.GetType({0}) return null!", startModelTypeNames[i]));
                        continue;
                    }

                    _tableNamesMap.Add(type, startTableNames[i]);
                }
            }
            return _tableNamesMap;
        }
    }

    protected override object beginPreProcessData(object data) {
        // The storage driver already supplies an open database, so nothing needs parsing.
        return data;
    }

    protected override Dictionary<Type, object> getDataPointers(object data, List<Type> modelTypes) {
        if (!(data is ISqliteDatabase)) {
            Debug.LogError("data is not SqliteDatabase!");
            return null;
        }
        ISqliteDatabase cSqliteConnection = (ISqliteDatabase)data;

        Dictionary<Type, object> result = new Dictionary<Type, object>();
        foreach (Type modelType in modelTypes) {
            string tableName;
            // An unmapped type gets no pointer, so none of its models are loaded.
            if (!tableNamesMap.TryGetValue(modelType, out tableName)) {
                Debug.LogWarning(String.Format("can not find tableName for {0}!", modelType.Name));
                continue;
            }

            result.Add(modelType, new SQLiteModelProviderStrategyInputData(cSqliteConnection, tableName));
        }

        return result;
    }

    protected override Dictionary<Type, object> getEmptyDataPointers(List<Type> modelTypes) {
        Dictionary<Type, object> result = new Dictionary<Type, object>();
        foreach(Type modelType in modelTypes) {
            string tableName;
            if (!tableNamesMap.TryGetValue(modelType, out tableName)) {
                Debug.LogWarning(String.Format("can not find tableName for {0}!", modelType.Name));
                continue;
            }

            // The connection is null because SQLiteDecoratorModelProviderStrategy.PrepareModels
            // reads only the table name when building statements.
            result.Add(modelType, new SQLiteModelProviderStrategyInputData(null, tableName));
        }

        return result;
    }

    protected override object postProcessData(Dictionary<Type, List<object>> preparedModels, Dictionary<Type, object> dataPointers) {
        List<string> result = new List<string>();
        // Statements from different types come in the dictionary's enumeration order.
        foreach(List<object> modelList in preparedModels.Values) {
            foreach (object model in modelList) {
                // A single non-string entry cancels the whole save with null.
                if (!(model is string)) {
                    Debug.LogError("preparedModel is not string!");
                    return null;
                }
                result.Add(((string)model));
            }
        }

        return result;
    }
}
