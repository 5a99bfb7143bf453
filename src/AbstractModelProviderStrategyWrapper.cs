/*
 * Declares the abstract contract for loading, preparing and deleting sets of models grouped by
 * Type, with results delivered through events rather than return values. Loading takes a map of
 * type to filter plus input data and reports a type-to-list map. Preparing and deletion take a
 * type-to-list map and report a single prepared object. GetStrategyForType looks up a per-type
 * strategy by its type name.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Абстрактная реализация AbstractModelProviderStrategyWrapper
/// </summary>
public abstract class AbstractModelProviderStrategyWrapper {

	protected AbstractModelProviderStrategyWrapper() { }
	public abstract string[] ModelTypeNames { get; }
	public abstract event EventHandler<ModelProviderStrategyWrapper_ModelsLoadingEventArgs> modelLoadingEventHandler;
	public abstract event EventHandler<ModelProviderStrategyWrapper_ModelsSavingingEventArgs> modelPreparingEventHandler;
	/// <summary>
	/// Unlike the two EventHandler events, deletion results are reported without a sender, wrapped
	/// in ModelsDeletion.
	/// </summary>
	public abstract event Action<ModelsDeletion> OnModelsDeletionPrepared;
	public abstract void beginLoadModels(Dictionary<Type, object> modelTypesAndFilters, object data);
	public abstract void beginPrepareModels(Dictionary<Type, List<object>> models);
    public abstract void beginPrepareDeletion(Dictionary<Type, List<object>> models);
	public abstract AbstractModelProviderStrategy GetStrategyForType(string type);
}
public class ModelProviderStrategyWrapper_ModelsLoadingEventArgs : EventArgs {
	public ModelProviderStrategyWrapper_ModelsLoadingEventArgs(Dictionary<Type, List<object>> models) {
		this.models = models;
	}
	/// <summary>
	/// A null models value signals that loading failed.
	/// </summary>
	public Dictionary<Type, List<object>> models { get; set; }
}
public class ModelProviderStrategyWrapper_ModelsSavingingEventArgs : EventArgs {
	public ModelProviderStrategyWrapper_ModelsSavingingEventArgs(object preparedModels) {
		this.preparedModels = preparedModels;
	}
	public object preparedModels { get; set; } //object cause saving type may depends on storage type
}

/// <summary>
/// Holds the result of preparing models for deletion in the same loosely typed form as a save
/// result.
/// </summary>
public class ModelsDeletion
{
    public object preparedModels { get; set; }
    public ModelsDeletion(object prepared)
    {
        this.preparedModels = prepared;
    }
}
