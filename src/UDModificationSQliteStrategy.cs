using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using SQLite;
#if UNITY_EDITOR || UNITY_STANDALONE
using Mono.Data.Sqlite;
#endif

public class UDModificationSQliteStrategy : SQLiteModelProviderStrategy
{
    //NOTE: overriding to add UD modification custom field values
    protected override string GetAdditionalColumns()
    {
        return "model_id, field_value, field_delta";
    }

    //NOTE: overriding to add UD modification custom field values
    protected override string GetAdditionalValues(object model)
    {
        UDModification mod = (UDModification)model;

        var builder = new StringBuilder();
        if (mod.model_id != null)
        {
            builder.Append("'");
            builder.Append(mod.model_id.ToString().Replace("'", "''"));
            builder.Append("'");
        } else if (mod.model_name_id != null)
        {
            builder.Append("'");
            builder.Append(mod.model_name_id.Replace("'", "''"));
            builder.Append("'");
        }  else
        {
            builder.Append("null");
        }
        builder.Append(",");
        if (mod.field_value != null)
        {
            builder.Append("'");
            builder.Append(mod.field_value.ToString().Replace("'", "''"));
            builder.Append("'");
        } else
        {
            builder.Append("null");
        }
        builder.Append(",");
        if (mod.field_delta != null)
        {
            builder.Append("'");
            builder.Append(mod.field_delta.ToString().Replace("'", "''"));
            builder.Append("'");
        } else
        {
            builder.Append("null");
        }


        return builder.ToString();
    }

    //NOTE: overriding to add UD modification custom field values
    protected override void SetAdditionalValues(DataRow row, object model)
    {
        if (row["field_value"].GetType() != typeof(DBNull))
        {
            ((UDModification) model).field_value = System.Convert.ToInt32(row["field_value"]);
        }

        if (row["field_delta"].GetType() != typeof(DBNull))
        {
            ((UDModification) model).field_delta = System.Convert.ToInt32(row["field_delta"]);
        }

        object modelIdValue = row["model_id"];

        if (modelIdValue.GetType() == typeof(DBNull))
        {
            ((UDModification) model).model_id = null;
            ((UDModification) model).model_name_id = null;
            return;
        }

        try
        {
            ((UDModification) model).model_id = System.Convert.ToInt32(modelIdValue);
            ((UDModification) model).model_name_id = null;
        } catch (FormatException)
        {
            ((UDModification) model).model_name_id = modelIdValue.ToString();
            ((UDModification) model).model_id = null; 
        }
        
    }
}
