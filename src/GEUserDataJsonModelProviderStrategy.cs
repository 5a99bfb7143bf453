/*
 * Reads and writes GEUserData through a JSON array with one element per model, matching elements
 * to preloaded GEModel instances by the value under the name key. Loading fills each model's
 * existing UserData field by field, through Init when IsInitGEUDFieldOnLoad is on and through
 * SetValue otherwise. Saving builds one JSONClass per model and hands it both to the supplied
 * array and to the returned list.
 */
using Assets.modules.utils.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GEUserDataJsonModelProviderStrategy : GEUserDataModelProviderStrategy<JSONArray>
{
	protected override JSONArray CastData(object data)
	{
		// A single node that is not an array is wrapped in a new one-element array, so
		// DeserializeModel can always iterate.
		JSONNode jSONNode = (JSONNode)data;
		JSONArray jSONArray = jSONNode as JSONArray;
		if (jSONArray == null)
		{
			jSONArray = new JSONArray();
			jSONArray.Add(jSONNode);
		}
		return jSONArray;
	}

	protected override List<object> DeserializeModel(JSONArray data, Dictionary<string, GEModel> geModelsByName, string geModelIdFieldName, string geModelNameFieldName)
	{
		List<object> list = base.DeserializeModel(data, geModelsByName, geModelIdFieldName, geModelNameFieldName);
		for (int i = 0; i < data.Count; i++)
		{
			GEUserData ud = null;
			// The result of parseJson is not checked, so the list gets one entry per element. That
			// entry is null when the element's name is absent or unknown, or when its model has no
			// UserData.
			parseJson(data[i], geModelIdFieldName, geModelNameFieldName, out ud, geModelsByName);
			list.Add(ud);
		}
		return list;
	}

	protected override List<object> SerializeModel(JSONArray dataPointer, string geModelIdFieldName, string geModelNameFieldName, IEnumerable<object> models)
	{
		List<object> list = base.SerializeModel(dataPointer, geModelIdFieldName, geModelNameFieldName, models);
		// A model that is not GEUserData, or that fails getModelJson, makes the whole call return
		// null. Models handled before it have already been passed to dataPointer.
		foreach (object model in models)
		{
			GEUserData geUserData = model as GEUserData;
			if (geUserData == null)
			{
				UnityEngine.Debug.LogError("model is not GEUserData!");
				return null;
			}
			JSONClass json;
			if (!getModelJson(geUserData, geModelIdFieldName, geModelNameFieldName, out json))
			{
				return null;
			}
			dataPointer.include(json);
			list.Add(json);
		}
		return list;
	}

	protected virtual bool parseJson(JSONNode udJson, string geModelIdFieldName, string geModelNameFieldName, out GEUserData ud, Dictionary<string, GEModel> geModelsByName)
	{
		ud = null;
		GEModel gEModel = null;
		// Only the name key drives the lookup; geModelIdFieldName appears only in the log text.
		if (!JSON.IsNull(udJson, geModelNameFieldName))
		{
			if (!geModelsByName.TryGetValue((string)udJson[geModelNameFieldName], out gEModel))
			{
				return false;
			}
		}
		else
		{
			DebugConsole.Log($"udJson has not {geModelIdFieldName} and {geModelNameFieldName} fields! udType:{string.Empty}");
			return false;
		}
		// ud is the model's own UserData instance, so the fields are written in place on the
		// object the model already holds.
		ud = gEModel.UserData;
		if (ud == null)
		{
			UnityEngine.Debug.LogError($"can not find UserData! udType:{string.Empty} modelId:{gEModel.Id} modelName:{gEModel.Name}");
			return false;
		}
		foreach (GEUDField field in ud.Fields)
		{
			if (!ParseUserDataField(ud, field, udJson))
			{
				return false;
			}
		}
		return true;
	}

	protected virtual bool ParseUserDataField(GEUserData ud, GEUDField field, JSONNode udJson)
	{
		// A missing field, or in init mode a missing d_ companion, is logged and skipped, and
		// parsing goes on. This method returns true in every branch.
		if (JSON.IsNull(udJson, field.Name) || (IsInitGEUDFieldOnLoad && JSON.IsNull(udJson, "d_" + field.Name)))
		{
			DebugConsole.Log($"udJson has not {field.Name} field! udType:{ud.GetType().Name}");
		}
		else if (IsInitGEUDFieldOnLoad)
		{
			if (field is GEUDFieldNumeric)
			{
				int asInt = udJson[field.Name].AsInt;
				int num = udJson["d_" + field.Name].AsInt;
				((GEUDFieldNumeric)field).Init(Convert.ToInt32(asInt));
			}
			else
			{
				JSONNode jSONNode = udJson[field.Name];
				int num2 = udJson["d_" + field.Name].AsInt;
				((GEUDFieldString)field).Init((string)jSONNode);
			}
		}
		else if (field is GEUDFieldNumeric)
		{
			(field as GEUDFieldNumeric).SetValue(udJson[field.Name].AsInt);
		}
		else if (field is GEUDFieldString)
		{
			string text = udJson[field.Name].Value;
			// Strips one pair of enclosing single quotes: 'abc' becomes abc, while '' (length 2)
			// is kept as it is.
			if (text.Length > 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
			{
				text = text.Substring(1, text.Length - 2);
			}
			(field as GEUDFieldString).SetValue(text);
		}
		else
		{
			DebugConsole.Log("Wat? unknown type: " + field.GetType(), LogType.Error, true);
		}
		return true;
	}

	protected bool getModelJson(GEUserData geUserData, string geModelIdFieldName, string geModelNameFieldName, out JSONClass json)
	{
		json = new JSONClass();
		// Output per model: the name key holds the model name, and each field becomes an object
		// with value. String fields also get lastModification.
		json[geModelNameFieldName] = geUserData.Model.Name;
		foreach (GEUDField field in geUserData.Fields)
		{
			json[field.Name] = new JSONClass();
			if (field is GEUDFieldNumeric)
			{
				json[field.Name]["value"].AsInt = ((GEUDFieldNumeric)field).Value;
			}
			else if (field is GEUDFieldString)
			{
				json[field.Name]["value"] = ((GEUDFieldString)field).Value;
				json[field.Name]["lastModification"].AsInt = ((GEUDFieldString)field).LastModificationTime;
			}
		}
		return true;
	}
}
