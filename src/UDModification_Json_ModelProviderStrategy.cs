/*
 * Reads and writes UDModification records on top of the GEModel parse. model_id is kept as an int
 * when it parses as one and as a name string otherwise. Each record carries either field_value or
 * field_delta, and field_value wins when both are present. A record with no model_id, or with
 * neither value field, fails to parse; writing back makes the same choices in reverse.
 */
using System;
using UnityEngine;
using Assets.modules.utils.Json;

public class UDModification_Json_ModelProviderStrategy : GEModelJsonModelProviderStrategy
{
	public UDModification_Json_ModelProviderStrategy()
	{
		
	}

	protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
	{
		if (base.ParseJson(modelJson, modelType, arg, out model))
		{
			UDModification udModification = (UDModification)model;
			// && short-circuits, so the value fields are not read when model_id is missing.
			if (ParseModelIdField(modelJson, udModification) && ParseFieldValueAndDeltaFields(modelJson, udModification))
			{
				udModification.status = GEModel.GEMStatus.Actual;
				return true;
			}

			return false;
		}

		return false;
	}

	private bool ParseModelIdField(JSONNode modelJson, UDModification model)
	{
		if (JSON.IsNull(modelJson, "model_id"))
		{
			Debug.LogWarning("model json doesn't has model_id field") ;
			return false;
		}

		// For example, "15" sets model_id to 15 and clears model_name_id, while "coins" throws
		// FormatException and is kept as model_name_id with model_id cleared.
		string modelIdString = modelJson["model_id"];
		try
		{
			model.model_id = int.Parse(modelIdString);
			model.model_name_id = null;
		}
		catch(FormatException)
		{
			model.model_name_id = modelIdString;
			model.model_id = null;
		}

		return true;
	}

	private bool ParseFieldValueAndDeltaFields(JSONNode modelJson, UDModification model)
	{
		// When both are present only field_value is read, and field_delta stays unset.
		if(!JSON.IsNull(modelJson, "field_value"))
		{
			model.field_value = modelJson["field_value"].AsInt;
			return true;
		}
		else
		if(!JSON.IsNull(modelJson, "field_delta"))
		{
			model.field_delta = modelJson["field_delta"].AsInt;
			return true;
		}

		Debug.LogWarning("model json doesn't has field_value and field_delta fields");
		return false; 
	}

	protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
	{
		if (base.ConvertModelInJson(model, modelType, out jsonModel))
		{
			UDModification udModification = (UDModification)model;

			// set model_id field
			if(udModification.model_id.HasValue)
			{
				// Uses the same int-first preference as parsing, so a name id written here reads
				// back as a name unless it looks like an integer.
				jsonModel["model_id"].AsInt = udModification.model_id.Value;
			}
			else
			if(!string.IsNullOrEmpty(udModification.model_name_id))
			{
				jsonModel["model_id"] = udModification.model_name_id;
			}
			else
			{
				Debug.LogWarning("udModification.model_id == null && udModification.model_name_id == null");
				return false;
			}

			// set field_value or field_delta field
			if(udModification.field_value.HasValue)
			{
				// Only one of the two fields is written, and field_value takes precedence.
				jsonModel["field_value"].AsInt = udModification.field_value.Value;
			}
			else
			if(udModification.field_delta.HasValue)
			{
				jsonModel["field_delta"].AsInt = udModification.field_delta.Value;
			}
			else
			{
				Debug.LogWarning("udModification.field_value == null && udModification.field_delta == null");
				return false;
			}

			return true;
		}

		return false;
	}
}
