/*
 * Carries loaded models grouped by type plus the id of the request they answer, and offers typed
 * access to one group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelProvider_ModelsLoadingEventArgs : EventArgs
{
	public ModelProvider_ModelsLoadingEventArgs(Dictionary<Type, List<object>> models, object requestId)
	{
		this.models = models;
		this.requestId = requestId;
	}


	public List<T> getModels<T>() {
		return getModels<T>(typeof(T));
	}

	/// <summary>
	/// Returns a new typed list, or null with a warning when the dictionary is missing, the type
	/// has no entry, or any element is not a T; one stray element voids the whole group.
	/// </summary>
	public List<T> getModels<T>(Type modelType) {
		if (models == null) {
			Debug.LogWarning("models == null!");
			return null;
		}

		List<object> typeModels;
		if (!models.TryGetValue(modelType, out typeModels)) {
			Debug.LogWarning(string.Format("can not find {0} models!", modelType.Name));
			return null;
		}


		List<T> list = new List<T>();
		foreach(object a in typeModels) {
			if (!(a is T)) {
				Debug.LogWarning(string.Format("{0} is not {1}!", a.GetType().Name, typeof(T).Name));
				return null;
			}
			list.Add((T)a);
		}

		return list;
	}

	public Dictionary<Type, List<object>> models { get; set; }
	public object requestId { get; set; }

}
