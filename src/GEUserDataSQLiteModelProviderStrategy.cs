/*
 * Loads and saves GEUserData through a SQLite table with one row per model, keyed by the name
 * column, and for each field a value column plus a d_-prefixed companion column. Loading either
 * runs one full-table query or one filtered query per model, then writes each row into the model's
 * existing UserData. Saving does not touch the database; it returns one INSERT or REPLACE
 * statement per model for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GEUserDataSQLiteModelProviderStrategy : GEUserDataModelProviderStrategy<SQLiteModelProviderStrategyInputData>
{
	/// <summary>
	/// With 10 or fewer models, one filtered query runs per model. With 11 or more, a single SELECT
	/// reads the whole table.
	/// </summary>
	private const int USE_SINGLE_QUERY_PER_MODEL_UP_TO = 10;

	protected override List<object> DeserializeModel(SQLiteModelProviderStrategyInputData data, Dictionary<string, GEModel> geModelsByName, string geModelIdFieldName, string geModelNameFieldName)
	{
		List<object> list = base.DeserializeModel(data, geModelsByName, geModelIdFieldName, geModelNameFieldName);
		if (geModelsByName.Count > USE_SINGLE_QUERY_PER_MODEL_UP_TO)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("SELECT * FROM ");
			stringBuilder.Append(data.tableName);
			DataTable dataTable = null;
			try
			{
				dataTable = data.db.ExecuteQuery(stringBuilder.ToString());
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					DataRow row = dataTable.Rows[i];
					// Rows that lack the name column, carry a name no model has, or fail to parse
					// are skipped instead of failing the load. If a name appears in several rows,
					// each row is parsed into the same UserData object, and that object is added
					// once per row.
					if (!row.ContainsKey(geModelNameFieldName))
					{
						continue;
					}
					string id = Convert.ToString(row[geModelNameFieldName]);
					if (!geModelsByName.ContainsKey(id))
					{
						continue;
					}
					GEModel geModel = geModelsByName[id];
					GEUserData gEUserData = parseSQLiteRow(row, geModel);
					if (gEUserData == null)
					{
						continue;
					}
					list.Add(gEUserData);
				}
			}
			catch (UniversalSqliteException exception)
			{
				Debug.LogException(exception);
				return null;
			}
		}
		else
		{
			foreach (GEModel geModel in geModelsByName.Values)
			{
				StringBuilder stringBuilder2 = new StringBuilder();
				stringBuilder2.Append("SELECT * FROM ");
				stringBuilder2.Append(data.tableName);
				stringBuilder2.Append(" WHERE ");
				stringBuilder2.Append(geModelNameFieldName);
				stringBuilder2.Append("='");
				// Single quotes are doubled, so the name a'b is sent as 'a''b'. A null name
				// matches the empty string.
				stringBuilder2.Append((geModel.Name ?? string.Empty).Replace("'", "''"));
				stringBuilder2.Append("'");
				DataTable dataTable2 = null;
				try
				{
					dataTable2 = data.db.ExecuteQuery(stringBuilder2.ToString());
				}
				catch (UniversalSqliteException exception2)
				{
					Debug.LogException(exception2);
					return null;
				}
				if (dataTable2 == null)
				{
					Debug.LogError("answer == null!");
					return null;
				}
				// A model with no row is skipped. If it has several rows, only the first is used.
				if (dataTable2.Rows.Count <= 0)
				{
					continue;
				}
				GEUserData gEUserData2 = parseSQLiteRow(dataTable2.Rows[0], geModel);
				if (gEUserData2 == null)
				{
					// Unlike the single-query path, one unparsable row here makes the whole load
					// return null.
					return null;
				}
				list.Add(gEUserData2);
			}
		}
		return list;
	}

	protected override List<object> SerializeModel(SQLiteModelProviderStrategyInputData dataPointer, string geModelIdFieldName, string geModelNameFieldName, IEnumerable<object> models)
	{
		List<object> list = base.SerializeModel(dataPointer, geModelIdFieldName, geModelNameFieldName, models);
		foreach (object model in models)
		{
			GEUserData geUserData = (GEUserData)model;
			if (geUserData == null)
			{
				Debug.LogError("model is not GEUserData!");
				return null;
			}
			string query;
			if (!getModelQuery(geUserData, dataPointer.tableName, geModelIdFieldName, geModelNameFieldName, out query))
			{
				return null;
			}
			// The statements are only collected here, not executed.
			list.Add(query);
		}
		return list;
	}

	protected virtual GEUserData parseSQLiteRow(DataRow row, GEModel geModel)
	{
		GEUserData uD = geModel.UserData;
		if (uD == null)
		{
			Debug.LogError($"can not find UserData! udType:{"todo"} modelId:{geModel.Id}");
			return null;
		}
		foreach (GEUDField field in uD.Fields)
		{
			object value = row[field.Name];
			// Both the value column and its d_ companion must be non-null, or the whole model is
			// rejected. The d_ value is checked but not applied.
			if (value == null)
			{
				Debug.LogError("can not find value for " + field.Name + "!");
				return null;
			}
			if (field is GEUDFieldNumeric)
			{
				object dValue = row["d_" + field.Name];
				if (dValue == null)
				{
					Debug.LogError("can not find dValue!");
					return null;
				}
				// The SetValue branch unboxes with (int), so the column must hold a boxed int. The
				// Init branch accepts anything Convert.ToInt32 handles.
				if (IsInitGEUDFieldOnLoad)
				{
					((GEUDFieldNumeric)field).Init(Convert.ToInt32(value));
				}
				else
				{
					((GEUDFieldNumeric)field).SetValue((int)value);
				}
			}
			else if (field is GEUDFieldString)
			{
				object lastModificationTime = row["d_" + field.Name];
				if (lastModificationTime == null)
				{
					Debug.LogError("can not find lastModification time!");
					return null;
				}
				if (IsInitGEUDFieldOnLoad)
				{
					((GEUDFieldString)field).Init(Convert.ToString(value));
				}
				else
				{
					((GEUDFieldString)field).SetValue(Convert.ToString(value));
				}
			}
			else
			{
				// An unknown field type is logged, and the remaining fields are still processed.
				Debug.LogError("Unknown field type");
			}
		}
		return uD;
	}

	/// <summary>
	/// Example with the name column called name: model m with numeric coins = 5 and string nick = x
	/// last modified at 100 gives INSERT or REPLACE into tbl (name,coins,d_coins,nick,d_nick)
	/// VALUES ('m',5,0,'x',100). Numeric d_ columns are always written as 0.
	/// </summary>
	protected bool getModelQuery(GEUserData geUserData, string tblName, string geModelIdFieldName, string geModelNameFieldName, out string query)
	{
		query = null;
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("INSERT or REPLACE into ");
		stringBuilder.Append(tblName);
		StringBuilder columnsBuilder = new StringBuilder();
		columnsBuilder.Append(geModelNameFieldName);
		StringBuilder valuesBuilder = new StringBuilder();
		valuesBuilder.Append("'");
		valuesBuilder.Append((geUserData.Model.Name ?? string.Empty).Replace("'", "''"));
		valuesBuilder.Append("'");
		foreach (GEUDField field in geUserData.Fields)
		{
			if (field is GEUDFieldNumeric)
			{
				columnsBuilder.Append(",");
				valuesBuilder.Append(",");
				columnsBuilder.Append(field.Name);
				valuesBuilder.Append(((GEUDFieldNumeric)field).Value);
				columnsBuilder.Append(",");
				valuesBuilder.Append(",");
				columnsBuilder.Append("d_" + field.Name);
				valuesBuilder.Append(0);
			}
			else if (field is GEUDFieldString)
			{
				columnsBuilder.Append(",");
				valuesBuilder.Append(",");
				columnsBuilder.Append(field.Name);
				if (((GEUDFieldString)field).Value != null)
				{
					string text = ((GEUDFieldString)field).Value;
					// As when loading JSON, one pair of enclosing single quotes is stripped, and
					// then the remaining quotes are doubled.
					if (text.Length > 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
					{
						text = text.Substring(1, text.Length - 2);
					}
					valuesBuilder.Append("'" + text.Replace("'", "''") + "'");
				}
				else
				{
					valuesBuilder.Append("\"\"");
				}
				columnsBuilder.Append(",");
				valuesBuilder.Append(",");
				columnsBuilder.Append("d_" + field.Name);
				valuesBuilder.Append(((GEUDFieldString)field).LastModificationTime);
			}
			else
			{
				Debug.LogError("Unknown type of GEUDField");
			}
		}
		stringBuilder.Append(" (");
		stringBuilder.Append(columnsBuilder.ToString());
		stringBuilder.Append(") VALUES ");
		stringBuilder.Append("(");
		stringBuilder.Append(valuesBuilder.ToString());
		stringBuilder.Append(")");
		query = stringBuilder.ToString();
		return true;
	}
}
