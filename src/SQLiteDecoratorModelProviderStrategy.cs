/*
 * Stores each model as JSON text in one column of an SQLite table and lets decoratedJsonStrategy
 * convert between JSON and models. LoadModels selects the data column of the table named in the
 * input data, parses each row and has the decorated strategy build one model from it.
 * PrepareModels goes the other way: each model becomes JSON and then an INSERT or REPLACE
 * statement keyed by its Id. The statements are returned, not executed.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using UnityEngine;

public class SQLiteDecoratorModelProviderStrategy : AbstractModelProviderStrategy {
    [SerializeField]
    protected AbstractModelProviderStrategy decoratedJsonStrategy;
    [SerializeField]
    protected string idFieldName = "id";
    [SerializeField]
    protected string dataFieldName = "data";

    public override List<object> LoadModels(Type modelType, object inputData, object arg = null) {
        SQLiteModelProviderStrategyInputData sqliteInputData = (SQLiteModelProviderStrategyInputData)inputData;

        string query = GetReadQuery(modelType, sqliteInputData, arg);
        DataTable data = null;
        try {
            data = sqliteInputData.db.ExecuteQuery(query);
        }
        catch (UniversalSqliteException e) {
            Debug.LogException(e);
            return null;
        }

        List<object> models = new List<object>();
        foreach (DataRow row in data.Rows) {
            // Each row's text is parsed and passed as the decorated strategy's input, and only the
            // first model it returns is kept.
            var json = decoratedJsonStrategy.LoadModels(modelType, JSON.Parse(row[dataFieldName].ToString()), arg);
            if (json != null) {
                models.Add(json[0]);
            }
            else {
                // One failed row makes the whole load return null, and models already built are
                // discarded.
                return null;
            }
        }

        return models;
    }
    public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeleting) {
        if (isDeleting) {
            throw new NotImplementedException();
        }

        SQLiteModelProviderStrategyInputData sqliteInputData = (SQLiteModelProviderStrategyInputData)dataPointer;

        List<object> result = new List<object>();
        foreach(object model in models) {
            // A fresh JSONArray for each model means data[0] is that model's own JSON.
            var data = decoratedJsonStrategy.PrepareModels(modelType, new List<object> {model}, new JSONArray(), false);
            if (data != null) {
                result.Add(GetWriteQuery(modelType, model, sqliteInputData, data[0].ToString()));
            }
            else {
                return null;
            }
        }

        return result;
    }

    protected virtual string GetReadQuery(Type modelType, SQLiteModelProviderStrategyInputData sqliteInputData, object arg) {
        return String.Format("SELECT {0} FROM {1}", dataFieldName, sqliteInputData.tableName);
    }

    protected virtual string GetWriteQuery(Type modelType, object model, SQLiteModelProviderStrategyInputData sqliteInputData, string data) {
        // The model must be a BaseModel. Its Id is written unquoted into the id column.
        int id = ((Assets.Scripts.Utils.MVVMUtils.BaseModel)model).Id;
        // Single quotes are doubled for the SQL string literal, so it's becomes it''s. Null data
        // is written as an empty string.
        string escapedData = (data ?? string.Empty).Replace("'", "''");
        return String.Format("INSERT or REPLACE into {0} ({1}, {2}) VALUES ({3}, '{4}')", sqliteInputData.tableName, idFieldName, dataFieldName, id, escapedData);

    }
}
