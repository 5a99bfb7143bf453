/*
 * Maps model objects to rows of an SQLite table by reflection. Properties marked with
 * ModelFieldAttribute become columns named by the attribute's fieldName. LoadModels runs a SELECT
 * over the whole table and turns each row into a model through the model factory. PrepareModels
 * turns models into SQL text, either one INSERT OR REPLACE per model or a single DELETE. The
 * column maps are instance state filled by GetModelPropertyInfo at the start of each load or save
 * and read by the row and statement loops, so one instance should serve one operation at a time.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Utils.MVVMUtils;

public class SQLiteModelProviderStrategy : AbstractModelProviderStrategy {

    public static string idFieldName = "id";
    public static string nameFieldName = "name";
    /// <summary>
    /// Property maps keyed by column name and rebuilt for the current model type; ParseRow depends
    /// on LoadModels having filled them first.
    /// </summary>
    Dictionary<string, System.Type> currentModelPropertyTypes;
    Dictionary<string, MethodInfo> currentModelPropertySetters;
    Dictionary<string, MethodInfo> currentModelPropertyGetters;
    /// <summary>
    /// Next id handed to a row whose id does not parse; reset to 1 on each load.
    /// </summary>
    int fallbackModelId;


    public SQLiteModelProviderStrategy() {

    }

    public override List<object> LoadModels(Type modelType, object inputData, object arg = null) {
        SQLiteModelProviderStrategyInputData sqliteInputData = inputData as SQLiteModelProviderStrategyInputData;
        if (sqliteInputData == null) {
            throw new Exception("SQLiteModelProviderStrategy fed with wrong inputData");
        }

        // The whole table is read, and the table name goes into the statement as given.
        string selectStatement = string.Concat("SELECT * FROM ", sqliteInputData.tableName);
        DataTable dataTable = null;
        try {
            dataTable = sqliteInputData.db.ExecuteQuery(selectStatement);
        } catch(Exception ex) {
            UnityEngine.Debug.LogException(ex);
            // A failed query yields null rather than an empty list, so callers have to tell the
            // two apart.
            return null;
        }

        GetModelPropertyInfo(modelType, out currentModelPropertyTypes, out currentModelPropertySetters, out currentModelPropertyGetters);
        fallbackModelId = 1;

        List<object> list = new List<object>();
        foreach (DataRow row in dataTable.Rows) {
            // A row whose model the factory cannot create is added as null, so the result keeps
            // one entry per row.
            list.Add(ParseRow(modelType, row));
        }

        return list;
    }

    private object ParseRow(Type modelType, DataRow row) {
        // The model is first constructed from the row's id and name, and the remaining columns are
        // then set through property setters.
        object model; {
            object[] constructorParameters = GetConstructorParameters(row);
            model = ModelFactoryProvider.GetModelFactory(modelType).CreateModel(modelType, constructorParameters);
            if (model == null) {
                return null;
            }
        }

        foreach (KeyValuePair<string, Type> property in currentModelPropertyTypes) {
            BaseModel baseModel = model as BaseModel;
            if (baseModel != null) {
                // The id and name columns are skipped for models that report lacking those fields.
                if (property.Key == "id" && !baseModel.HasIdField) {
                    continue;
                }
                if (property.Key == "name" && !baseModel.HasNameField) {
                    continue;
                }
            }



            if (row[property.Key] == null) {
                UnityEngine.Debug.LogWarning("No field " + property.Key);
                continue;
            }

            try {
                object value = row[property.Key];
                if (property.Value == typeof(int)) {
                    // int.TryParse sets 0 on failure, so a non-numeric or NULL cell such as "abc"
                    // stores 0, not -1.
                    int intValue = -1;

                    int.TryParse(value.ToString(), out intValue);

                    currentModelPropertySetters[property.Key].Invoke(model, new object[] { intValue });
                    continue;
                }

                if (property.Value == typeof(string)) {
                    // A NULL cell arrives as DBNull, which the as cast turns into null.
                    currentModelPropertySetters[property.Key].Invoke(model, new object[] { value as string });
                    continue;
                }

                if (property.Value == typeof(bool)) {
                    // 0 maps to false and any other number to true, so 2 becomes true; a
                    // non-numeric cell throws and is caught below.
                    int intBoolValue = Convert.ToInt32(value);
                    currentModelPropertySetters[property.Key].Invoke(model, new object[] { (intBoolValue == 0) ? false : true });
                    continue;
                }


                throw new NotImplementedException("Unable to convert to type " + property.Value.ToString());


            } catch (Exception ex) {
                // A bad cell only skips that property; the rest of the row is still applied.
                DebugConsole.Log("Failed to parse row " + ex.ToString(), UnityEngine.LogType.Warning);
            }

        }
        // Subclass values run last, so they can overwrite values set above.
        SetAdditionalValues(row, model);

        return model;
    }

    private object[] GetConstructorParameters(DataRow row) {
        int id = 0;
        {

            // An id that does not parse, including a NULL cell whose text is empty, takes the next
            // fallback number; ids "5", NULL and "x" in that order give 5, 1 and 2.
            if (row[idFieldName] != null && !int.TryParse(row[idFieldName].ToString(), out id)) {
                id = fallbackModelId;
                fallbackModelId++;
            }

        }



        string name = string.Empty;
        if (row[nameFieldName] != null && !(row[nameFieldName] is DBNull)) {
            name = row[nameFieldName].ToString();
        } else {
            // A row without a name gets a fresh GUID string, so nameless rows still get distinct
            // names.
            name = Guid.NewGuid().ToString();
        }
        return new object[] { id, name };
    }

    /// <summary>
    /// Returns SQL statement strings rather than models; an empty input gives an empty list.
    /// </summary>
    public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeletion) {
        SQLiteModelProviderStrategyInputData sqliteInputData = dataPointer as SQLiteModelProviderStrategyInputData;
        if (sqliteInputData == null) {
            throw new Exception("SQLiteModelProviderStrategy fed with wrong inputData");
        }

        BaseModel checkModel = null;
        if (models.Count > 0) {
            // The first model decides for all of them whether id and name columns are used, so the
            // list is expected to hold a single model type.
            checkModel = (BaseModel)models[0];
        } else {
            return new List<object>();
        }

        List<object> preparedModels = new List<object>();

        if (isDeletion) {
            if (!checkModel.HasIdField) {
                // Without an id field there is nothing to match on, so no DELETE is produced.
                return preparedModels;
            }

            System.Text.StringBuilder deleteStatement = new System.Text.StringBuilder();
            deleteStatement.Append("DELETE FROM ");
            deleteStatement.Append(sqliteInputData.tableName);
            deleteStatement.Append(" WHERE id IN (");

            bool firstColumn = true;
            foreach (object model in models) {
                if (!firstColumn) {
                    deleteStatement.Append(", ");
                } else {
                    firstColumn = false;
                }

                BaseModel baseModel = model as BaseModel;
                // Ids are ints, so they go in unquoted; models 3, 7 and 9 give DELETE FROM t WHERE
                // id IN (3, 7, 9).
                deleteStatement.Append(baseModel.Id.ToString());
            }
            deleteStatement.Append(")");

            preparedModels.Add(deleteStatement.ToString());
        } else {
            GetModelPropertyInfo(modelType, out currentModelPropertyTypes, out currentModelPropertySetters, out currentModelPropertyGetters);

            // The column list is built once and copied as the prefix of every model's statement.
            System.Text.StringBuilder statementBegin = new System.Text.StringBuilder();
            statementBegin.Append("INSERT OR REPLACE INTO ");
            statementBegin.Append(sqliteInputData.tableName);
            statementBegin.Append(" (");

            bool firstColumn;
            {
                firstColumn = true;
                // Columns are listed in the map's enumeration order, and the value loop below
                // walks the same map with the same skips, so each value lines up with its column.
                foreach (KeyValuePair<string, Type> property in currentModelPropertyTypes) {
                    if (property.Key == "id" && !checkModel.HasIdField) {
                        continue;
                    }
                    if (property.Key == "name" && !checkModel.HasNameField) {
                        continue;
                    }

                    if (!firstColumn) {
                        statementBegin.Append(", ");
                    } else {
                        firstColumn = false;
                    }
                    statementBegin.Append(property.Key);
                }

                // Extra subclass columns follow the property columns, and GetAdditionalValues must
                // return the same number of values in the same order.
                string additionalColumns = GetAdditionalColumns();
                if (!string.IsNullOrEmpty(additionalColumns)) {
                    if (!firstColumn) {
                        statementBegin.Append(", ");
                    } else {
                        firstColumn = false;
                    }

                    statementBegin.Append(additionalColumns);
                }

                statementBegin.Append(") VALUES");
            }

            firstColumn = true;
            foreach (object model in models) {
                System.Text.StringBuilder statement = new System.Text.StringBuilder(statementBegin.ToString());
                statement.Append(" (");
                bool firstValue = true;
                foreach (KeyValuePair<string, Type> property in currentModelPropertyTypes) {
                    if (property.Key == "id" && !checkModel.HasIdField) {
                        continue;
                    }
                    if (property.Key == "name" && !checkModel.HasNameField) {
                        continue;
                    }

                    if (!firstValue) {
                        statement.Append(", ");
                    } else {
                        firstValue = false;
                    }


                    var value = currentModelPropertyGetters[property.Key].Invoke(model, new object[] { });
                    if (property.Value == typeof(bool)) {
                        // Booleans are stored as 1 or 0 to match the integer that ParseRow reads
                        // back.
                        value = (bool)value ? 1 : 0;
                    }


                    statement.Append("'");
                    // Every value is written as a quoted string with single quotes doubled; null
                    // becomes '' and O'Neil becomes 'O''Neil'.
                    var valueAsString = value == null ? string.Empty : value.ToString();
                    valueAsString = valueAsString.Replace("'", "''");
                    statement.Append(valueAsString);
                    statement.Append("'");
                }


                string additionalValues = GetAdditionalValues(model);
                if (!string.IsNullOrEmpty(additionalValues)) {
                    if (!firstValue) {
                        statement.Append(", ");
                    } else {
                        firstValue = false;
                    }

                    statement.Append(additionalValues);
                }

                statement.Append(")");

                preparedModels.Add(statement.ToString());
            }
        }

        return preparedModels;
    }


    /// <summary>
    /// Collects public properties that carry ModelFieldAttribute, directly or inherited, and have a
    /// non-empty fieldName and both accessors. They are keyed by fieldName rather than by property
    /// name.
    /// </summary>
    protected void GetModelPropertyInfo(System.Type modelType, out Dictionary<string, Type> modelPropertyTypes, out Dictionary<string, MethodInfo> modelPropertySetters, out Dictionary<string, MethodInfo> modelPropertyGetters) {
        modelPropertyTypes = new Dictionary<string, Type>();
        modelPropertySetters = new Dictionary<string, MethodInfo>();
        modelPropertyGetters = new Dictionary<string, MethodInfo>();

        foreach (PropertyInfo pr in modelType.GetProperties()) {
            if (pr == null) {
                continue;
            }
 

            // check for ModelFieldAttribute
            Attribute attr = Attribute.GetCustomAttribute(pr, typeof(ModelFieldAttribute), true);
            if (attr == null) {
                continue;
            }

            string fieldName = (attr as ModelFieldAttribute).fieldName;
            if (string.IsNullOrEmpty(fieldName)) {
                UnityEngine.Debug.LogWarning(string.Format("filedName in GEModelFieldAttribute is null or empty! modelType:{0} prName:{1}", modelType.Name, pr.Name));
                continue;
            }

            //check if property is mutable
            if (!pr.CanWrite || !pr.CanRead) {
                continue;
            }

            try {
                // When two properties share a fieldName, Add throws on the first map, so the first
                // property keeps the column in all three maps and the later one is only logged.
                modelPropertyTypes.Add(fieldName, pr.PropertyType);
                modelPropertySetters.Add(fieldName, pr.GetSetMethod());
                modelPropertyGetters.Add(fieldName, pr.GetGetMethod());
            } catch (Exception ex) {
                UnityEngine.Debug.LogWarning(string.Format("more that one properties have one GEModelFieldAttribute::fieldName! modelType:{0} prName:{1} fieldName:{2}", modelType.Name, pr.Name, fieldName));
                UnityEngine.Debug.LogException(ex);
            }



        }

        // Having no mapped properties only produces a warning; the empty maps are still returned.
        if (modelPropertyTypes.Count <= 0) {
            UnityEngine.Debug.LogWarning(string.Format("modelPropertyTypes.Count <= 0! modelType: {0}", modelType.Name));
        }
    }

    /// <summary>
    /// Hooks for subclasses give the extra column text, the matching literal values for one model,
    /// and the reading of those columns back; the defaults add nothing.
    /// </summary>
    protected virtual string GetAdditionalColumns() {
        return string.Empty;
    }

    protected virtual string GetAdditionalValues(object model) {
        return string.Empty;
    }

    protected virtual void SetAdditionalValues(DataRow row, object model) {

    }
}
