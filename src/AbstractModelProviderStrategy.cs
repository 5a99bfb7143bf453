using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Assets.modules.utils.Json;
using GEM;
using Assets.Modules.utils.singletone;

/// <summary>
/// Represents strategy for loading, parsing and preparing some model's data from inputData (e. g. "convert json data into the list of models").
/// </summary>
public abstract class AbstractModelProviderStrategy
{
	/// <summary>
	/// Subclasses supply LoadModels and PrepareModels; instances are created through the factory
	/// provider.
	/// </summary>
	protected AbstractModelProviderStrategy()
	{
		
	}

	/// <summary>
	/// Loads and parses models from inputData.
	/// </summary>
	/// <param name="modelType">required model type.</param>
	/// <param name="inputData">input data from what models should be loaded.</param>
	/// <param name="arg">additional argument.</param>
	/// <returns>list of loaded and parsed models.</returns>
	public abstract List<object> LoadModels(Type modelType, object inputData, object arg = null);

	/// <summary>
	/// Prepares the models. It can includes additional steps: 
	///	replace link id's to link objects, calculates final models, etc.
	/// </summary>
	/// <param name="modelType">Required model Type.</param>
	/// <param name="models">list of models requiring to be prepared.</param>
	/// <param name="dataPointer">Pointer to data, that could be useful in model preparing.</param>
	/// <param name="isDeletion">Represents if model is deleted</param>
	/// <returns> list of prepared models.</returns>
	public abstract List<object> PrepareModels(Type modelType, List<object> models, object dataPointer, bool isDeletion = false);
		
	public ModelFactoryProvider ModelFactoryProvider
	{
		get
		{
			// Resolved on each access, so null until a ModelFactoryProvider is registered.
			return ComponentProvider.GetProviderComponent(typeof(ModelFactoryProvider)) as ModelFactoryProvider;
		}
	}
}
