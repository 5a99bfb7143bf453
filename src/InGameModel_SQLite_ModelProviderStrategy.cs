/*
 * SQLite strategy that stores each in-game model's serialized data in a row keyed by its name.
 * Reads select the data column for every name carried in arg, joined with OR. Writes insert or
 * replace one row using the model's Name. init sets the decorated strategy and the three column
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.TypeUtils;
using UnityEngine;

public class InGameModel_SQLite_ModelProviderStrategy : SQLiteDecoratorModelProviderStrategy {
    [SerializeField]
    protected string nameFieldName = "name";

    override protected string GetReadQuery(
        Type modelType,
        SQLiteModelProviderStrategyInputData sqliteInputData,
        object arg
    )
    {
        List<object> modelNames = (arg as IEnumerable<object>).CastTo();
        List<string> namesConcatenated = new List<string>();

        foreach (object modelName in modelNames) {
            // Builds one condition per model, so names a and b give name = 'a' OR name = 'b'.
            namesConcatenated.Add(string.Format("{0} = '{1}'", nameFieldName, EscapeSql((modelName as GEModel).Name)));
        }

        string concatenatedNames = string.Join(" OR ", namesConcatenated.ToArray());
        
        return string.Format(
            "SELECT {0} FROM {1} WHERE {2}",
            dataFieldName, sqliteInputData.tableName, concatenatedNames
        );
    }

    override protected string GetWriteQuery(
        Type modelType,
        object model,
        SQLiteModelProviderStrategyInputData sqliteInputData,
        string data
    )
    {
        string modelName = (model as Assets.scripts.inGame.InGameModel).Name;
        return string.Format(
            "INSERT or REPLACE into {0} ({1}, {2}) VALUES ('{3}', '{4}')",
            sqliteInputData.tableName, nameFieldName, dataFieldName, EscapeSql(modelName), EscapeSql(data)
        );
    }

    private static string EscapeSql(string value)
    {
        // Doubles single quotes, so a'b becomes a''b; null stays null.
        return value == null ? null : value.Replace("'", "''");
    }

    public void init(
        AbstractModelProviderStrategy decoratedStrategy,
        string idField, string dataField, string nameField
    )
    {
        decoratedJsonStrategy = decoratedStrategy;
        idFieldName = idField;
        dataFieldName = dataField;
        nameFieldName = nameField;
    }
}
