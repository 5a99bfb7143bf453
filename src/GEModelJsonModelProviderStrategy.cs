/*
 * Adapts the reflection-based JSON strategy to GEModel types. It rejects types not derived from
 * GEModel, passes the JSON id and name as the two constructor arguments, and marks each parsed
 * model as Actual.
 */
using System;
using UnityEngine;
using Assets.modules.utils.Json;

public class GEModelJsonModelProviderStrategy : ReflectionJsonModelProviderStrategy
{

	/// <summary>
	/// These public static field names apply to every instance of this strategy and of its
	/// subclasses.
	/// </summary>
	public static string geModelIdFieldName = "id";
	public static string geModelNameFieldName = "name";


	public GEModelJsonModelProviderStrategy()
	{
	}

	protected override bool ValidateRequiredModelType(Type requiredModelType)
	{
		if (!base.ValidateRequiredModelType(requiredModelType))
			return false;

		if (!typeof(GEModel).IsAssignableFrom(requiredModelType))
		{
			Debug.LogError("" + requiredModelType.Name + " is not GEModel!");
			return false;
		}

		return true;
	}

	protected override bool ParseJson(JSONNode modelJson, Type modelType, object arg, out object model)
	{
		// The status is set to Actual only when the base parse succeeds.
		if (base.ParseJson(modelJson, modelType, arg, out model))
		{
			((GEModel)model).status = GEModel.GEMStatus.Actual;
			return true;
		}

		return false;
	}

	protected override bool GetCreateInstanceParams(JSONNode modelJson, out object[] createInstanceParams)
	{
		createInstanceParams = null;

		int id = modelJson[geModelIdFieldName].AsInt;
		string name = null;
		if (!JSON.IsNull(modelJson, geModelNameFieldName))
		{
			name = (string)modelJson[geModelNameFieldName];
		}
		else
		{
			// A missing or null name gets a fresh GUID string, so every model still receives a
			// distinct name.
			name = System.Guid.NewGuid().ToString();
		}

		// The order matches constructors taking (int id, string name), as the link models declare.
		createInstanceParams = new object[] { id, name };
		return true;
	}
}
