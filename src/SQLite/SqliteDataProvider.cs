/*
 * Maps plain objects to SQLite rows by reflection. Public properties are matched to columns by
 * lower-cased name, their values become quoted SQL literals, and the resulting UPDATE or INSERT OR
 * REPLACE text goes to the named database either through the Begin method or synchronously.
 * Loading runs SELECT * and builds one object per row through a parameterless constructor. A
 * property marked with ModelDataIdAttribute supplies the key that updates use to pick their row.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.modules.utils;
using Assets.modules.utils.ReflectionUtils;
using UnityEngine;

namespace SQLite
{
    /// <summary>
    /// Marks the property whose value selects the row in UpdateData.
    /// </summary>
    public class ModelDataIdAttribute : Attribute
    {
        public ModelDataIdAttribute()
        {

        }
    }

    public class ModelDataAttribute : Attribute
    {
        public string FieldName { get; private set; }

        public ModelDataAttribute(string fieldName)
        {
            FieldName = fieldName;
        }
    }

    public static class SqliteDataProvider
    {
        /// <summary>
        /// Builds an UPDATE that sets every property except the key: for example Name "it's", Count
        /// 3 and key Id 7 give UPDATE t SET Name='it''s', Count='3' WHERE id='7'. With no marked
        /// property no WHERE is added, so the statement applies to every row. With async true the
        /// method returns true once the work is queued.
        /// </summary>
        public static bool UpdateData(string dbName, string tableName, object dataObject, bool async = true)
        {
            if (IsInvalidData(dbName, tableName, dataObject))
            {
                return false;
            }
            Dictionary<string, PropertyInfo> objectPropertiesInfoModel = GetObjectPropertiesInformation(dataObject.GetType());
            PropertyInfo idPropertyInfo = GetIdPropertyInfo(objectPropertiesInfoModel.Values);
            var idPropertyName = idPropertyInfo == null ? string.Empty : idPropertyInfo.Name.ToLower();
            string idWithValue = idPropertyInfo == null ? string.Empty : "WHERE " + idPropertyName + "='" + Convert.ToString(idPropertyInfo.GetValue(dataObject, null)).Replace("'", "''") + "'";
            if (idPropertyInfo != null)
            {
                // Dictionary keys are lower-cased names, so the key property is removed using the
                // same lower-casing.
                objectPropertiesInfoModel.Remove(idPropertyInfo.Name.ToLower());
            }
            ISqliteDatabase dbase = SqliteDatabaseManager.Instance.GetDatabase(dbName);
            string updateParameters = GetParametersString(dataObject, objectPropertiesInfoModel);
			// updateParameters ends with a space, which separates it from WHERE.
			string query = "UPDATE " + tableName + " SET " + updateParameters + idWithValue;

            return ExecuteQuery(dbase, query, async);
        }

        /// <summary>
        /// Writes every property with a non-null value, the key included; names and values come
        /// from one loop, so the two lists stay aligned.
        /// </summary>
        public static bool InsertOrReplaceData(string dbName, string tableName, object dataObject, bool async = true)
        {
            if (IsInvalidData(dbName, tableName, dataObject))
            {
                return false;
            }
            Dictionary<string, PropertyInfo> objectPropertiesInfoModel = GetObjectPropertiesInformation(dataObject.GetType());
            ISqliteDatabase dbase = SqliteDatabaseManager.Instance.GetDatabase(dbName);
            string names;
            string values;
            GetUpdateParameters(dataObject, objectPropertiesInfoModel, out names, out values);
            string query = string.Format("INSERT or REPLACE INTO {0} ({1}) VALUES ({2})", tableName, names, values);
            DebugConsole.Log("SALE SQLITE : " + query);
            return ExecuteQuery(dbase, query, async);
        }

        /// <summary>
        /// Runs the SELECT synchronously and calls callBack before returning; callBack is not
        /// called when the arguments are invalid.
        /// </summary>
        public static void LoadData(string dbName, string tableName, Type dataObject, Action<List<object>> callBack)
        {
            if (callBack == null)
            {
                Debug.LogError("Empty call back function");
                return;
            }
            if (IsInvalidData(dbName, tableName, dataObject))
            {
                return;
            }
            var dbase = SqliteDatabaseManager.Instance.GetDatabase(dbName);
            var data = dbase.ExecuteQuery(string.Format("SELECT * FROM {0};", tableName));
            callBack(CreateModels(dataObject, data));
        }

        /// <summary>
        /// Two properties whose names differ only in case make Add throw ArgumentException, since
        /// both lower-case to the same key.
        /// </summary>
        public static Dictionary<string, PropertyInfo> GetObjectPropertiesInformation(Type objectType)
        {
            Dictionary<string, PropertyInfo> objectPropertiesInfoModel = new Dictionary<string, PropertyInfo>();
            for (int i = 0; i < objectType.GetProperties().Length; i++)
            {
                PropertyInfo currentPropertyInfo = objectType.GetProperties()[i];
                objectPropertiesInfoModel.Add(currentPropertyInfo.Name.ToLower(), currentPropertyInfo);
            }
            return objectPropertiesInfoModel;
        }

        /// <summary>
        /// For each row, creates a model and sets only the properties whose lower-cased name
        /// matches a column, ignoring other columns. A row that raises InvalidCastException is
        /// logged and left out, while any other exception propagates.
        /// </summary>
        private static List<object> CreateModels(Type modelType, DataTable dataTable)
        {
            var modelPropertiesInfo = GetObjectPropertiesInformation(modelType);
            List<object> modelsList = new List<object>();
            foreach (DataRow column in dataTable.Rows)
            {
                try
                {
                    object model = Activator.CreateInstance(modelType);
                    foreach (var columnName in dataTable.Columns)
                    {
                        var columnNameLower = columnName.ToLower();
                        if (!modelPropertiesInfo.ContainsKey(columnNameLower))
                        {
                            continue;
                        }
                        var currentPropertyInfo = modelPropertiesInfo[columnNameLower];
                        ReflectionHelper.SetPropertyValueFromString(model, currentPropertyInfo, column[columnName]);
                    }
                    modelsList.Add(model);
                }
                catch (InvalidCastException)
                {
                    DebugConsole.Log("Unable to create model from database row");
                }
            }
            return modelsList;
        }

        /// <summary>
        /// Returns the first property carrying ModelDataIdAttribute, inherited attributes included,
        /// or null when there is none.
        /// </summary>
        private static PropertyInfo GetIdPropertyInfo(IEnumerable<PropertyInfo> propertiesInfos)
        {
            foreach (PropertyInfo propertyInfo in propertiesInfos)
            {
                if (Attribute.GetCustomAttribute(propertyInfo, typeof(ModelDataIdAttribute), true) != null)
                {
                    return propertyInfo;
                }
            }
            return null;
        }

        private static bool IsInvalidData(string dbName, string tableName, object dataObject)
        {
            return string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(tableName) || dataObject == null;
        }

        /// <summary>
        /// The async path returns true without waiting; the real outcome arrives through the
        /// database's ExecuteNonQueryCompleteEventHandler.
        /// </summary>
        private static bool ExecuteQuery(ISqliteDatabase db, string query, bool async)
        {
            if (async)
            {
                db.BeginExecuteNonQuery(query);
            }
            else
            {
                return db.ExecuteNonQuery(query);
            }
            return true;
        }

		/// <summary>
		/// Produces name='value' pairs for a SET clause, skipping properties whose string value is
		/// null; when nothing is left it returns just the space.
		/// </summary>
		private static string GetParametersString(object dataObject, Dictionary<string, PropertyInfo> objectPropertiesInfoModel)
		{
			string tempParameters = string.Empty;
			foreach (KeyValuePair<string, PropertyInfo> propertiesInfo in objectPropertiesInfoModel)
			{
				if (propertiesInfo.Value == null)
				{
					continue;
				}
				var propertyValue = ReflectionHelper.GetPropertyValueAsString(dataObject, propertiesInfo.Value);
				if (propertyValue == null)
				{
					continue;
				}
				// The separator is written before every entry except the first one that is written.
				tempParameters += (tempParameters.Length == 0 ? string.Empty : ", ") + propertiesInfo.Value.Name + "='" + propertyValue.Replace("'", "''") + "'";
			}
			return tempParameters + " ";
		}

		/// <summary>
		/// Fills names and values as comma-separated, single-quoted lists, for example
		/// 'Name','Count' and 'it''s','3'; quotes are doubled only in the values.
		/// </summary>
		private static void GetUpdateParameters(object dataObject, Dictionary<string, PropertyInfo> objectPropertiesInfoModel, out string names, out string values)
		{
			names = string.Empty;
			values = string.Empty;
			foreach (KeyValuePair<string, PropertyInfo> propertiesInfo in objectPropertiesInfoModel)
			{
				if (propertiesInfo.Value == null)
				{
					continue;
				}
				var propertyValue = ReflectionHelper.GetPropertyValueAsString(dataObject, propertiesInfo.Value);
				if (propertyValue == null)
				{
					continue;
				}
				// The separator is written before every entry except the first one that is written.
				values += (values.Length == 0 ? string.Empty : ",") + "'" + propertyValue.Replace("'", "''") + "'";
				names += (names.Length == 0 ? string.Empty : ",") + "'" + propertiesInfo.Value.Name + "'";
			}
		}
    }
}
