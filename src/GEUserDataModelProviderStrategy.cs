/*
 * Provides the shared load and save pipeline for user-data model providers, with T as the storage
 * payload type. LoadModels and PrepareModels cast their input and read the id and name key names
 * from the GEUserDataAttribute on the model type through reflection. If either name is missing
 * they return null. The actual conversion is done by the DeserializeModel and SerializeModel
 * overrides; the base versions only return an empty list for subclasses to append to.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Declares, on a user-data type, which keys in stored data hold the model id and the model name.
/// </summary>
public class GEUserDataAttribute : Attribute
{
	public string geModelIdFieldName { get; private set; }

	public string geModelNameFieldName { get; private set; }

	public GEUserDataAttribute(string geModelIdFieldName, string geModelNameFieldName)
	{
		this.geModelIdFieldName = geModelIdFieldName;
		this.geModelNameFieldName = geModelNameFieldName;
	}
}
public class GEUserDataModelProviderStrategy<T> : AbstractModelProviderStrategy
{
	/// <summary>
	/// When true, subclasses load fields through Init instead of SetValue, so loaded values skip
	/// clamping and change tracking.
	/// </summary>
	public bool _isInitGEUDFielOnLoad = false;

	protected bool IsInitGEUDFieldOnLoad => _isInitGEUDFielOnLoad;

	public override List<object> LoadModels(Type modelType, object inputData, object arg = null)
	{
		T t = CastData(inputData);
		// arg must be an IEnumerable<GEModel>. These models are indexed by Name, and stored
		// records are matched against them.
		IEnumerable<GEModel> models = (IEnumerable<GEModel>)arg;
		Dictionary<string, GEModel> geModelsByName = PackGEModelsByName(models);
		string gEModelIdFieldName = GetGEModelIdFieldName(modelType);
		if (string.IsNullOrEmpty(gEModelIdFieldName))
		{
			Debug.LogError($"can not get geModelIdFieldName form {modelType.Name}!");
			return null;
		}
		string gEModelNameFieldName = GetGEModelNameFieldName(modelType);
		if (string.IsNullOrEmpty(gEModelNameFieldName))
		{
			Debug.LogError($"can not get geModelNameFieldName form {modelType.Name}!");
			return null;
		}
		return DeserializeModel(t, geModelsByName, gEModelIdFieldName, gEModelNameFieldName);
	}

	public override List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeleting)
	{
		if (isDeleting)
		{
			throw new NotImplementedException();
		}
		T dataPointer2 = CastDataPointer(dataPointer);
		string gEModelIdFieldName = GetGEModelIdFieldName(modelType);
		if (string.IsNullOrEmpty(gEModelIdFieldName))
		{
			Debug.LogError($"can not get geModelIdFieldName form {modelType.Name}!");
			return null;
		}
		string gEModelNameFieldName = GetGEModelNameFieldName(modelType);
		if (string.IsNullOrEmpty(gEModelNameFieldName))
		{
			Debug.LogError($"can not get geModelNameFieldName form {modelType.Name}!");
			return null;
		}
		return SerializeModel(dataPointer2, gEModelIdFieldName, gEModelNameFieldName, models);
	}

	private static GEUserDataAttribute GetGEUserDataAttribute(Type udType)
	{
		// inherit: true lets an attribute on a base class apply. If several are found, the first
		// one returned is used.
		object[] customAttributes = udType.GetCustomAttributes(typeof(GEUserDataAttribute), inherit: true);
		if (customAttributes != null && customAttributes.Length > 0)
		{
			return customAttributes[0] as GEUserDataAttribute;
		}
		Debug.LogWarning($"{udType.Name} has not GEUserDataAttribute");
		return null;
	}

	private string GetGEModelIdFieldName(Type udType)
	{
		GEUserDataAttribute gEUserDataAttribute = GetGEUserDataAttribute(udType);
		return gEUserDataAttribute?.geModelIdFieldName;
	}

	private string GetGEModelNameFieldName(Type udType)
	{
		GEUserDataAttribute gEUserDataAttribute = GetGEUserDataAttribute(udType);
		return gEUserDataAttribute?.geModelNameFieldName;
	}

	protected virtual T CastData(object data)
	{
		return (T)data;
	}

	private Dictionary<string, GEModel> PackGEModelsByName(IEnumerable<GEModel> models)
	{
		Dictionary<string, GEModel> dictionary = new Dictionary<string, GEModel>();
		foreach (GEModel model in models)
		{
			// For duplicate names the first model in the sequence is kept and later ones are
			// dropped.
			if (!dictionary.ContainsKey(model.Name))
			{
				dictionary.Add(model.Name, model);
			}
		}
		return dictionary;
	}

	protected virtual List<object> DeserializeModel(T data, Dictionary<string, GEModel> geModelsByName, string geModelIdFieldName, string geModelNameFieldName)
	{
		return new List<object>();
	}

	protected virtual T CastDataPointer(object dataPointer)
	{
		return (T)dataPointer;
	}

	protected virtual List<object> SerializeModel(T dataPointer, string geModelIdFieldName, string geModelNameFieldName, IEnumerable<object> models)
	{
		return new List<object>();
	}
}
